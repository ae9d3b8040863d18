/*
 * Keeps the current drawing as this object's child and animates how it changes, reacting to
 * creator store events. A loaded drawing is instantiated directly when no child exists; otherwise
 * SwitchDrawings turns the page, using two paper sheets that show captured drawing textures while
 * the live drawing is destroyed or hidden. Entering or leaving model view slides sheet A
 * vertically instead. Each animation dispatches a prevent-switch action first and an allow-switch
 * action last, and every one reads the live drawing as child 0, so it relies on the drawing
 * instance being this object's only child.
 */
using UnityEngine;
using System.Collections;
using Flux;
using System;
using System.Collections.Generic;

namespace  PeldaNor.Creator {
	public class DrawingPageRenderer : FluxBaseMonoBehaviourRenderer {
		public	PaperSheetRenderer sheetRendererA,sheetRendererB;
		public FreeDrawingRenderer CurFDR{get; private set;}


		public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

		public AudioSource drawAudioSource ;

		/// <summary>
		/// Any child counts, so nothing but drawing instances should be parented here.
		/// </summary>
		private bool ExistsCurrentDrawing { get { return transform.childCount > 0; } }

		public override void Refresh(IFluxEvent transition) {
		
			if(transition is DrawingLoaded) {

				if (ExistsCurrentDrawing) {
					StartCoroutine(SwitchDrawings(((DrawingLoaded)transition).Navigation));
				} else {
					LoadCurrentDrawing();
				}

				
			} 
			else if (transition is CreatorStateChangelEvent) {

				// Only changes into or out of model view animate; other state changes leave the
				// page alone.
				if (CreatorStore.Instance.CreatorState == CreatorState.MODEL_VIEW ) {
					StartCoroutine(VerticalMoveUP());
				}else if(CreatorStore.Instance.PreviousState == CreatorState.MODEL_VIEW) {
					StartCoroutine(VerticalMoveDown());
				}
			} 
		}

		/// <summary>
		/// DrawingIndex is written on the prefab before Instantiate so the clone starts with that
		/// value.
		/// </summary>
		private void LoadCurrentDrawing() {
			var drawingRenderer = CreatorStore.Instance.CurrentDrawing.Prefab.GetComponentInChildren<FreeDrawingRenderer>();
			drawingRenderer.DrawingIndex = CreatorStore.Instance.CurrentDrawing.Index;

			var drawingInstance = Instantiate(CreatorStore.Instance.CurrentDrawing.Prefab).GetComponent<Transform>();
			drawingInstance.SetParent(transform, false);

			// CurFDR is read elsewhere for the drawing texture, so it must follow whichever
			// instance is live.
			CurFDR = drawingInstance.GetComponentInChildren<FreeDrawingRenderer>();
			CurFDR.drawAudioSource = this.drawAudioSource;
		}

		private void UnloadCurrentDrawing(DrawingLoaded.NavigationType navigation) {

			if (ExistsCurrentDrawing) {
				Destroy(transform.GetChild(0).gameObject);
			}
			Resources.UnloadUnusedAssets ();


		}




		private IEnumerator VerticalMoveUP(){
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_PREVENT_SWITCH_DRAWINGS));
			var firstMover = sheetRendererA ;

			var currentDrawing = transform.GetChild (0).GetComponentInChildren <FreeDrawingRenderer>();

			//Setting the Paper captured
			firstMover.gameObject.SetActive(true);
			// The sheet stays invisible while it centers and only appears once it carries the
			// captured texture.
			firstMover.transform.localScale = Vector3.zero;

			yield return StartCoroutine (firstMover.Center ());

			firstMover.CaptureDrawingTexture (currentDrawing.DrawingTexture);

			//Normal Drawing not rendered
			firstMover.transform.localScale = Vector3.one;

			// The sheet now stands in for the live drawing, which is hidden rather than destroyed
			// so VerticalMoveDown can show it again.
			transform.GetChild (0).gameObject.SetActive (false);
			yield return null;

			//Setting the main of drawing captured
			firstMover.MoveVertical (true);



			yield return new WaitForSeconds (1.7f);
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_ALLOW_SWITCH_DRAWINGS));
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// No centering step here: the sheet slides back from where VerticalMoveUP left it.
		/// </summary>
		private IEnumerator VerticalMoveDown(){
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_PREVENT_SWITCH_DRAWINGS));
			var firstMover = sheetRendererA ;

			var currentDrawing = transform.GetChild (0).GetComponentInChildren <FreeDrawingRenderer>();

			//Setting the Paper captured
			firstMover.gameObject.SetActive(true);
			firstMover.transform.localScale = Vector3.zero;
			firstMover.CaptureDrawingTexture (currentDrawing.DrawingTexture);


			//Normal Drawing not rendered
			firstMover.transform.localScale = Vector3.one;


			yield return new WaitForSeconds (0.2f);
			//Setting the main of drawing captured
			firstMover.MoveVertical (false);

			yield return new WaitForSeconds (3.7f);
			// The live drawing reappears after the sheet's return movement has had 3.7 seconds to
			// play, and only then is the sheet hidden.
			transform.GetChild (0).gameObject.SetActive (true);


			firstMover.gameObject.SetActive(false);
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_ALLOW_SWITCH_DRAWINGS));
			Resources.UnloadUnusedAssets();
		}
		private IEnumerator SwitchDrawings(DrawingLoaded.NavigationType navigation){
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_PREVENT_SWITCH_DRAWINGS));
			PaperSheetRenderer firstMover ;
			PaperSheetRenderer secondMover ;


			// Forward navigation uses sheet A for the outgoing page and B for the incoming one;
			// backward swaps them and mirrors the directions.
			if (navigation == DrawingLoaded.NavigationType.Forward) {
				firstMover = sheetRendererA ;
				secondMover = sheetRendererB;
			} else {
				firstMover = sheetRendererB ;
				secondMover = sheetRendererA;

			}

			var currentDrawing = transform.GetChild (0).GetComponentInChildren <FreeDrawingRenderer>();

			//Setting the Paper captured
			firstMover.gameObject.SetActive(true);
			firstMover.transform.localScale = Vector3.zero;

			yield return StartCoroutine (firstMover.Center ());

			firstMover.CaptureDrawingTexture (currentDrawing.DrawingTexture);

			//Normal Drawing not rendered
			firstMover.transform.localScale = Vector3.one;

			// Destroy takes effect at the end of the frame, so after the yield below the new
			// instance becomes child 0.
			Destroy (transform.GetChild (0).gameObject);

			//Setting the main of drawing captured
			if (navigation == DrawingLoaded.NavigationType.Forward) {
				firstMover.MoveLeft ();
			} else {
				firstMover.MoveRight ();
			}

			yield return null;

			//Setting the Paper not captured
			yield return StartCoroutine (secondMover.Center ());

			var drawingRenderer = CreatorStore.Instance.CurrentDrawing.Prefab.GetComponentInChildren<FreeDrawingRenderer>();

			if (CreatorStore.Instance.CurrentDrawing.IsUserFreeDrawing) {
				// User free drawings get -1 instead of the store index.
				drawingRenderer.DrawingIndex = -1;
			} else {
				drawingRenderer.DrawingIndex = CreatorStore.Instance.CurrentDrawing.Index;
			}


			//Instantiating and capturaint the Normal Drawing
			var newDrawing = Instantiate(CreatorStore.Instance.CurrentDrawing.Prefab);
			newDrawing.GetComponent<Transform>().SetParent(transform, false);
			secondMover.gameObject.SetActive(true);
			var newDrawingRenderer = newDrawing.GetComponentInChildren<FreeDrawingRenderer>();
			newDrawingRenderer.drawAudioSource = drawAudioSource;


			CurFDR = newDrawingRenderer;
			secondMover.CaptureDrawingTexture (newDrawingRenderer.DrawingTexture);
			// Hides the new instance while secondMover animates its captured copy into place.
			transform.GetChild (0).gameObject.SetActive (false);

			if (navigation == DrawingLoaded.NavigationType.Forward) {
				yield return StartCoroutine (secondMover.GoToRight ());
				secondMover.MoveLeft ();
			} else {
				yield return StartCoroutine (secondMover.GoToLeft ());
				secondMover.MoveRight ();
			}

			// Waits 3.0 × 0.4 = 1.2 seconds for both sheets to finish before restoring the live
			// drawing.
			yield return new WaitForSeconds (3.0f*0.4f);
			transform.GetChild (0).gameObject.SetActive (true);
			firstMover.gameObject.SetActive(false);
			secondMover.gameObject.SetActive(false);
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_ALLOW_SWITCH_DRAWINGS));
			Resources.UnloadUnusedAssets();
		}

	}
}
