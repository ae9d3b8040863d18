/*
 * Checks two scene components: the surprise world camera, which passes its zoom limits to a Lean
 * smooth zoom and moves to an item, and a notifier that turns the renderer's visibility messages
 * into events. Both facts run inside UnityMain.Run, so the objects are built and driven on the
 * engine's thread.
 */
using Lean.Touch;
using PeldaNor;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SurpriseWorldTests
    {
        [Fact]
        public void SurpriseWorldCameraSetsTheZoomLimitsAndFocusesAnItem()
        {
            UnityMain.Run(() =>
            {
                // As the surprise world scene holds it: the camera with its Lean zoom and the limits.
                var go = new GameObject("WorldCamera", typeof(Camera));
                go.SetActive(false);
                go.transform.position = new Vector3(0, 0, -10);
                var zoom = go.AddComponent<LeanZoomCameraSmooth>();
                var camera = go.AddComponent<SurpriseryWorldCamera>();
                camera.MinimumZoomFOV = 30;
                camera.MaximumZoomFOV = 60;
                camera.ZoomBehaviour = zoom;
                go.SetActive(true);

                // The limits are expected to have been copied into the zoom component when it was
                // activated.
                Assert.Equal(30, zoom.Minimum);
                Assert.Equal(60, zoom.Maximum);
                go.GetComponent<Camera>().fieldOfView = 45;
                // Zoom level is expected to be the field of view's place between the limits: (45 -
                // 30) / (60 - 30) = 0.5, checked to three decimals.
                Assert.Equal(0.5f, camera.ZoomLevel, 3);

                var item = new GameObject("Item");
                item.SetActive(false);
                var itemRenderer = item.AddComponent<SurpriseryWorldIslandItemRenderer>();
                item.transform.position = new Vector3(3, 4, 2);
                camera.FocusOnSurpriseItemRenderer(itemRenderer, applyDelay: false);

                // The camera takes the item's x and y but keeps its own z of -10, so the item at
                // (3, 4, 2) puts the camera at (3, 4, -10).
                Assert.Equal(new Vector3(3, 4, -10), go.transform.position);
                Assert.Equal(0f, camera.ZoomLevel, 3);
            });
        }

        [Fact]
        public void VisibilityNotifierPassesTheRendererMessagesOn()
        {
            UnityMain.Run(() =>
            {
                var notifier = new GameObject("Image").AddComponent<OnBecameVisibleNotifier>();
                var seen = new System.Collections.Generic.List<string>();
                notifier.OnBecameVisibleEvent.AddListener(() => seen.Add("visible"));
                notifier.OnBecameInvisibleEvent.AddListener(() => seen.Add("invisible"));

                // The engine sends these messages when the renderer enters or leaves a camera's view.
                notifier.SendMessage("OnBecameVisible");
                // Sent in this order, so the list must record them in the same order.
                notifier.SendMessage("OnBecameInvisible");

                Assert.Equal(new[] { "visible", "invisible" }, seen);
            });
        }
    }
}
