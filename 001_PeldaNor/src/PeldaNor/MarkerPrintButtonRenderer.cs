/*
 * Shows a print button only while the ARStore holds a marker PDF. On click it writes that PDF to
 * the album storage folder and opens it with the device's native viewer. The camera is stopped for
 * the whole flow, and a parent gate must be passed first; declining restarts the camera and
 * aborts. _IsPrinting blocks repeated clicks until the flow ends.
 */
using System.Collections;
using System.IO;
using Flux;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using UFramework.Res.Prefab;
using PeldaNorLib.Utilities;
using PeldaNor.Kids3d.Common;
using UnityEngine;
using UnityEngine.UI;
using SimpleConfigLib;

namespace PeldaNor
{
	public class MarkerPrintButtonRenderer : FluxBaseMonoBehaviourRenderer
	{
		public override StoreType StoreType => StoreType.AR_STORE;

		public GameObject PrintButton;

		private bool _IsPrinting = false;

		void OnEnable()
		{
			PrintButton.SetActive(FluxBaseMonoBehaviourStore<ARStore>.Instance.MarkerPDF != null);
		}

		public override void Refresh(IFluxEvent transition)
		{
			PrintButton.SetActive(FluxBaseMonoBehaviourStore<ARStore>.Instance.MarkerPDF != null);
		}

		public void OnClick()
		{
			// _IsPrinting is cleared on every exit from StartPrint, either in the declined-gate
			// branch or in the finally block.
			if (!_IsPrinting && FluxBaseMonoBehaviourStore<ARStore>.Instance.MarkerPDF != null)
			{
				_IsPrinting = true;
				StartCoroutine(StartPrint());
			}
		}

		private IEnumerator StartPrint()
		{
			Vuforia.CameraDevice.Instance.Stop();

			//Permission gate
			Coroutine < bool > rGate = this.StartCoroutine<bool>(this.ShowGate());
			yield return rGate.coroutine;
			if (!rGate.Value) {
				Vuforia.CameraDevice.Instance.Start();
				_IsPrinting = false;
				yield break;
			}

			string basePath = Application.persistentDataPath;
			basePath = DeviceUtils.GetAlbumStoragePath("PeldaNor");

			byte[] pdfBytes = FluxBaseMonoBehaviourStore<ARStore>.Instance.MarkerPDF.bytes;
			// The file is always named marker.pdf, so each print overwrites the previous one.
			string filename = Path.Combine(basePath, "marker.pdf");
			try
			{
				File.WriteAllBytes(filename, pdfBytes);

				DeviceUtils.NativeOpenImage(filename);

				Resources.UnloadUnusedAssets();
			}
			finally
			{
				// Runs even if writing or opening throws, so the camera restarts and printing can
				// be tried again.
				_IsPrinting = false;
				Vuforia.CameraDevice.Instance.Start();
			}

		}

		/// <summary>
		/// Waits until the ParentGate instance exists, then runs its gate and yields the boolean
		/// answer last, which StartPrint reads through rGate.Value.
		/// </summary>
		IEnumerator ShowGate() {
			Coroutine<ParentGate> rp = this.StartCoroutine<ParentGate>(AssetSingleton<ParentGate>.WaitForInstance());
			yield return rp.coroutine;
			Coroutine<bool> result = this.StartCoroutine<bool>(AssetSingleton<ParentGate>.Instance.ShowGate());
			yield return result.coroutine;
			yield return result.Value;
		}


	}
}
