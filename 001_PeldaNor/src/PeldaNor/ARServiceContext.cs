/*
 * Bundles what an AR service gets from its caller as an IAppServiceContext: an exit callback, the
 * caller's screen orientation, a PDF marker text asset and a tutorial sprite.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor {
	public class ARServiceContext : IAppServiceContext {
		/// <summary>
		/// Settable only inside the class, so it stays as the constructor left it.
		/// </summary>
		public ScreenOrientation CallerOrientation { get; private set; }
        public UnityAction OnExit; 
        public MKExternal.MK_EI_OnQRScanSuccess OnScanSuccessExit;
		public TextAsset PDFMarker;
		public Sprite CustomTutorialImage;

        public ARServiceContext(UnityAction onExit, TextAsset pdfMarker, Sprite tutorialImage, ScreenOrientation oOrientation) {
			this.OnExit = onExit;
			this.CallerOrientation = oOrientation;

			this.PDFMarker = pdfMarker;
			this.CustomTutorialImage = tutorialImage;
		}
	}
}
