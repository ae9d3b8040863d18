/*
 * Lets the UI EventSystem hit catalog islands that have no colliders. It keeps a cached list of
 * each island's ClickPassThrough, SpriteRenderer and ObjectBounds components, and rebuilds that
 * list whenever the catalog renderer raises OnCatalogIslandRenderersUpdated. On each raycast, a
 * ray is cast from the main camera through the pointer. The ray is tested against each clickable
 * island's bounds in list order, and at most one hit is reported.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace PeldaNor
{
    public class NewHomeRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Must be assigned, because Start and OnDestroy both dereference it to subscribe to its
        /// update event.
        /// </summary>
        public NewHomeCatalogRenderer CatalogRenderer;

        /// <summary>
        /// Islands renderers info
        /// </summary>
        private struct RaycastIslandInfo
        {
            public ClickPassThrough ClickPassThrough;
            public SpriteRenderer SpriteRenderer;
            public ObjectBounds ObjectBounds;
            public GameObject GameObject;
        }

        /// <summary>
        /// Rebuilt in full on every renderer update, so it always mirrors the renderer's current
        /// IslandRenderers collection.
        /// </summary>
        private List<RaycastIslandInfo> islandRenderersInfo = new List<RaycastIslandInfo>();

        /// <summary>
        /// Every ray is cast from the scene's main camera, so the raycaster needs a camera tagged
        /// MainCamera.
        /// </summary>
        public override Camera eventCamera
        {
            get
            {
                return Camera.main;
            }
        }

        private void Start()
        {
            base.Start();

            // The listener is added first and the list is then built once, so islands created
            // before this Start are still picked up.
            this.CatalogRenderer.OnCatalogIslandRenderersUpdated.AddListener(RefreshIslandRenderers);

            RefreshIslandRenderers();
        }

        private void OnDestroy()
        {
            base.OnDestroy();

            this.CatalogRenderer.OnCatalogIslandRenderersUpdated.RemoveListener(RefreshIslandRenderers);
        }

        /// <summary>
        /// Refresh the renderer list and renders their information
        /// </summary>

        private void RefreshIslandRenderers()
        {
            // The list is cleared first so islands the renderer no longer has are dropped rather
            // than kept alongside the new ones.
            this.islandRenderersInfo.Clear();

            foreach (CatalogIslandRenderer islandRenderer in this.CatalogRenderer.IslandRenderers)
            {

                // Null entries are skipped, so a destroyed island in the collection does not get
                // an info record.
                if (islandRenderer == null)
                    continue;

                islandRenderersInfo.Add(new RaycastIslandInfo
                {
                    ClickPassThrough = islandRenderer.GetComponent<ClickPassThrough>(),
                    SpriteRenderer = islandRenderer.GetComponent<SpriteRenderer>(),
                    ObjectBounds = islandRenderer.GetComponent<ObjectBounds>(),
                    GameObject = islandRenderer.gameObject
                });
            }
        }

        // Override for 2d catalog item intersection

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var ray = eventCamera.ScreenPointToRay(eventData.position);
            var intersectionPoint = ray.origin;

            // The first island in list order whose bounds meet the ray wins because the loop
            // breaks on a hit; overlapping islands later in the list are never reported.
            for (int i = 0; i < islandRenderersInfo.Count; i++)
            {
                RaycastIslandInfo raycastIslandInfo = islandRenderersInfo[i];

                ClickPassThrough clickPassThrought = raycastIslandInfo.ClickPassThrough;

                // Islands with clicks switched off are passed over; every cached island is
                // expected to carry a ClickPassThrough component.
                if (!clickPassThrought.ClickEnabled)
                    continue;

                SpriteRenderer spriteRenderer = raycastIslandInfo.SpriteRenderer;

                // The SpriteRenderer bounds are preferred, and ObjectBounds is used only when the
                // island has no SpriteRenderer.
                if (spriteRenderer != null)
                {
                    //We just check if its boundaries intersect with the ray
                    if (spriteRenderer.bounds.IntersectRay(ray))
                    {
                        // Distance is measured from the island's transform position to the ray
                        // origin, not to a hit point, and worldPosition is the ray origin itself.
                        // index equals the count before the add, which is the result's position in
                        // the list.
                        var result = new RaycastResult
                        {
                            gameObject = raycastIslandInfo.GameObject,
                            module = this,
                            distance = Vector3.Distance(raycastIslandInfo.GameObject.transform.position, ray.origin),
                            worldPosition = intersectionPoint,
                            worldNormal = -ray.direction,
                            screenPosition = eventData.position,
                            index = resultAppendList.Count,
                            sortingLayer = 0,
                            sortingOrder = 0
                        };

                        resultAppendList.Add(result);
                        break;
                    }
                }
                else
                {

                    //We just check if its boundaries intersect with the ray
                    if (raycastIslandInfo.ObjectBounds.IntersectRay(ray))
                    {
                        var result = new RaycastResult
                        {
                            gameObject = raycastIslandInfo.GameObject,
                            module = this,
                            distance = Vector3.Distance(raycastIslandInfo.GameObject.transform.position, ray.origin),
                            worldPosition = intersectionPoint,
                            worldNormal = -ray.direction,
                            screenPosition = eventData.position,
                            index = resultAppendList.Count,
                            sortingLayer = 0,
                            sortingOrder = 0
                        };

                        resultAppendList.Add(result);
                        break;
                    }
                }

                // Reached only when this island was missed; the ray is drawn in the editor scene
                // view for debugging.
                Debug.DrawRay(ray.origin, ray.direction * 1000, Color.blue);

            }
        }

    }
}
