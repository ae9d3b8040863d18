using UnityEngine;
using System.Collections;
using Flux;
using System.IO;


namespace PeldaNor.Creator {
	public class DrawingModelRenderer : FluxBaseMonoBehaviourRenderer {

		public GameObject SpawnPoint;
		public GameObject Root;
		public DrawingPageRenderer DrawingPageRenderer;
		public Animator BAnimator;
		public Animator ButtonsAnimator;
		private DrawingModel _CurDrawinModel;
		private GameObject Model;
		private DrawingModelInfo _ModelInfo;
		private Coroutine _ToggleRoutine;

		public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

		void Start () {
			BAnimator.SetBool ("Hidden", true);
			ButtonsAnimator.SetBool ("Hidden", true);
		}

		void Update() {
			if (Input.GetKeyDown(KeyCode.Escape) && CreatorStore.Instance.CreatorState == CreatorState.MODEL_VIEW)
			{
				Close();
			}
		}

		public override void Refresh(IFluxEvent fEvent) {

			if (fEvent is CreatorStateChangelEvent) {
				
				if (CreatorStore.Instance.CreatorState == CreatorState.MODEL_VIEW) {
					_ToggleRoutine = StartCoroutine(ToggleAnimators(false, 3.3f));
					StartCoroutine(ShowModel ());
				} else {
					if (_ToggleRoutine != null) {
						StopCoroutine (_ToggleRoutine);
						_ToggleRoutine = null;
					}
					BAnimator.SetBool ("Hidden", true);
					ButtonsAnimator.SetBool ("Hidden", true);

				}

			}

		}

		IEnumerator ToggleAnimators(bool value, float delay){
			yield return new WaitForSeconds (delay);
			BAnimator.SetBool ("Hidden", value);
			ButtonsAnimator.SetBool ("Hidden", value);
		}

		public void Close() {
			
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_CLOSE_MODEL));
		}

		IEnumerator ShowModel() {
			DrawingModel curDrawing = CreatorStore.Instance.CurrentDrawing.Model;

			if (this._CurDrawinModel != curDrawing) {

				this._CurDrawinModel = curDrawing;

				if (Model != null) {
					Object.Destroy (Model);
				}

				yield return curDrawing.LoadPrefab ();

				if (curDrawing.PrefabModel != null) {
					Model = Instantiate (curDrawing.PrefabModel);
					_ModelInfo = Model.GetComponent<DrawingModelInfo> ();
					_ModelInfo.Init (SpawnPoint, DrawingPageRenderer.CurFDR.DrawingTexture);
					_ModelInfo.transform.localScale = new Vector3(_ModelInfo.CreatorScale , _ModelInfo.CreatorScale, _ModelInfo.CreatorScale);
				}

			} else {
				_ModelInfo = Model.GetComponent<DrawingModelInfo> ();
				_ModelInfo.Init (SpawnPoint, DrawingPageRenderer.CurFDR.DrawingTexture);
			}
		}

		public void Jump() {
			if (_ModelInfo != null) {
				_ModelInfo.Jump ();
			}
		}



		public void Talk() {
			if (_ModelInfo != null) {
				_ModelInfo.Talk ();
			}
		}

		public void Run() {
			if (_ModelInfo != null) {
				_ModelInfo.Run ();
			}
		}

		public void Laugh() {
			if (_ModelInfo != null) {
				_ModelInfo.Laugh ();
			}
		}


		public void PrintMarker() {

			StartCoroutine (StartPrint ());

		}


		IEnumerator StartPrint() {

			var rGate = this.StartCoroutine<bool>(ShowGate ());
			yield return rGate.coroutine;

			if (!rGate.Value) {
				yield break;
			}

			var basePath = Application.persistentDataPath;

            #if UNITY_IOS
			basePath = DeviceUtils.GetAlbumStoragePath("PeldaNor");
            #endif

			var bytes = _CurDrawinModel.MarkerPDF.bytes;
			var filename = System.IO.Path.Combine(basePath, "marker.pdf");
			System.IO.File.WriteAllBytes(filename, bytes);
            DeviceUtils.NativeOpenImage(filename);
						
			Resources.UnloadUnusedAssets ();

		}
			
		IEnumerator ShowGate () {
			var rp = this.StartCoroutine<ParentGate> (AssetSingleton<ParentGate>.WaitForInstance ());
			yield return rp.coroutine;

			Coroutine<bool> result = this.StartCoroutine<bool> (AssetSingleton<ParentGate>.Instance.ShowGate ());
			yield return result.coroutine;

			yield return result.Value;

		}

	}

}
