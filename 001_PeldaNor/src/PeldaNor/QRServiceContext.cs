/*
 * Carries what a QR scan service gets from its caller: an exit callback, a scan-success callback
 * of type MK_EI_OnQRScanSuccess, and the caller's screen orientation.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor {
	public class QRServiceContext : IAppServiceContext {
		public ScreenOrientation CallerOrientation { get; private set; }
        public UnityAction OnExit;
        public MKExternal.MK_EI_OnQRScanSuccess OnScanSuccessExit;

        public QRServiceContext(UnityAction onExit, MKExternal.MK_EI_OnQRScanSuccess onScanSuccessExit, ScreenOrientation oOrientation) {
            this.OnExit = onExit;
			this.OnScanSuccessExit = onScanSuccessExit;
			this.CallerOrientation = oOrientation;
		}
	}
}
