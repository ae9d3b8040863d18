/*
 * Picks which drawing part is under the pointer for the UI event system. On each raycast it
 * collects the renderers under DrawingContainer. It tests the pointer ray against each renderer's
 * bounds, then confirms a hit by rendering that renderer alone into a 3×3 texture from an
 * auxiliary camera and checking the alpha of the centre pixel. It registers with the creator store
 * on enable and unregisters on disable, except while the application is quitting.
 */
namespace PeldaNor.Creator {

	using UnityEngine;
    using UnityEngine.EventSystems;
    using System.Collections.Generic;
    using Flux;

    public class CreatorRaycaster : BaseRaycaster, IFluxStoreObserver, IFluxRenderer {
        public Camera auxCamera;
        private RenderTexture renderTexture;
        private Texture2D texture;
        public GameObject DrawingContainer;
        private Renderer[] drawingPartsRenderers;

        /// <summary>
        /// Set in OnApplicationQuit so that OnDisable during shutdown does not reach the dispatcher
        /// to unregister.
        /// </summary>
        private bool quittingApp;

        protected override void OnEnable() {
            base.OnEnable ();
            FluxDispatcher.Instance[StoreType].RegisterObserver(this);
        }

        public override Camera eventCamera {
			// Camera.main is looked up on every access, and Raycast stops when it is null.
			get { return Camera.main; }
		}

        protected override void OnDisable() {
            base.OnDisable ();
            if (!quittingApp) {
                IFluxStore store = FluxDispatcher.Instance[StoreType];
                if (store != null) {
                    store.UnregisterObserver(this);
                }
            }
        }

        private void OnApplicationQuit() {
            quittingApp = true;
        }

        public StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

        public void Refresh(IFluxEvent transition) {
            if (transition is DrawingLoaded) {
                RecalcDrawingPartSprites();
            }
        }

        private void RecalcDrawingPartSprites() {
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {

            // The renderers are collected again on every raycast, so parts loaded since the last
            // call are included.
            drawingPartsRenderers = DrawingContainer.GetComponentsInChildren<Renderer>();

            if (eventCamera == null || drawingPartsRenderers == null) {
				return;
			}

            Ray ray = eventCamera.ScreenPointToRay(eventData.position);
            Vector3 worldOrigin = ray.origin;
            // Only the first renderer in child order that passes both tests is reported, so each
            // call adds at most one result.
            foreach (Renderer renderer in drawingPartsRenderers) {
                // Solo chequeamos solo hit a la caja (no es 100% exacto, pero acelera mucho)
                if (renderer.bounds.IntersectRay(ray)) {
                    if (IsPixelOpaque(renderer, worldOrigin)) {
                        RaycastResult result = new RaycastResult();
                        result.gameObject = renderer.gameObject;
                        result.module = this;
                        // Distance is measured from the renderer's transform to the ray origin,
                        // not to the hit point.
                        result.distance = Vector3.Distance(renderer.transform.position, ray.origin);
                        result.worldPosition = worldOrigin;
                        result.worldNormal = -ray.direction;
                        result.screenPosition = eventData.position;
                        // The index is the result's position in the shared list, which may already
                        // hold results from other raycasters.
                        result.index = resultAppendList.Count;
                        result.sortingLayer = 0;
                        result.sortingOrder = 0;
                        resultAppendList.Add(result);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Works by side effects: it moves the aux camera, changes the renderer's layer for one
        /// render, and makes the render texture active. It puts all of these back before returning.
        /// The texture and render texture are created on first use and reused afterwards.
        /// </summary>
        private bool IsPixelOpaque(Renderer renderer, Vector3 worldPosition) {
            
            int texSize = 3;

            // An aspect of 1 matches the square 3×3 target.
            auxCamera.aspect = 1f;
            auxCamera.gameObject.SetActive(true);
            int renderLayer = renderer.gameObject.layer;
            int tempLayer = LayerMask.NameToLayer("TouchDetection");
            renderer.gameObject.layer = tempLayer;
            auxCamera.transform.position = worldPosition;
            if (renderTexture == null) {
                renderTexture = new RenderTexture(texSize, texSize, 0, RenderTextureFormat.ARGB32);
            }
            auxCamera.targetTexture = renderTexture;
            TextureFormat fmt = TextureFormat.ARGB32;
            if (texture == null) {
                texture = new Texture2D(texSize, texSize, fmt, false);
            }
            // ReadPixels copies from the active render texture, so this must be set before the
            // render and the read.
            RenderTexture.active = renderTexture;
            auxCamera.Render();
            texture.ReadPixels(new Rect(0f, 0f, texSize, texSize), 0, 0);
            auxCamera.targetTexture = null;
            RenderTexture.active = null;
            // Restores the original layer so the renderer draws normally again for the main
            // camera.
            renderer.gameObject.layer = renderLayer;
            auxCamera.gameObject.SetActive(false);
            // For a 3×3 texture the centre pixel is at (1, 1). Any alpha above zero counts as
            // opaque.
            int centerPixel = 1;
            return texture.GetPixel(centerPixel, centerPixel).a != 0f;

        }
    }
}
