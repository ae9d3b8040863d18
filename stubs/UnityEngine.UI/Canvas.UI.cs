// Stand-in for UnityEngine.UI: CanvasScaler, GraphicRaycaster (hits graphics whose screen rect holds the pointer), Mask and RectMask2D.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0, 1)] [SerializeField] float m_MatchWidthOrHeight;
        [SerializeField] float m_ReferencePixelsPerUnit = 100;

        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }

        /// <summary>The scale the canvas gets for the current screen size, as the scale mode computes it.</summary>
        public float CurrentScale()
        {
            // Constant physical size also returns the plain scale factor in this stub; Unity
            // derives the scale for that mode from the screen DPI and the chosen physical unit.
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) return m_ScaleFactor;
            float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default: return Mathf.Pow(2, Mathf.Lerp(Mathf.Log(w, 2), Mathf.Log(h, 2), m_MatchWidthOrHeight));
            }
        }

        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.renderMode != RenderMode.WorldSpace)
            {
                canvas.scaleFactor = CurrentScale();
                canvas.DriveRootRect();
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : BaseRaycaster
    {
        [SerializeField] bool m_IgnoreReversedGraphics = true;

        Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override int sortOrderPriority
        {
            get { var c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; }
        }

        public override int renderOrderPriority
        {
            get { var c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.renderOrder : base.renderOrderPriority; }
        }

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                // A screen-space camera canvas with no camera set falls back to the main camera
                // here; Unity returns null in that case, as it does for overlay.
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        static bool BlocksRaycasts(Transform t)
        {
            while (t != null)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) return true;
                }
                t = t.parent;
            }
            return true;
        }

        /// <summary>Every active raycast-target graphic under this canvas whose rect holds the pointer, topmost (last drawn) first.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            c.rootCanvas.DriveRootRect();
            var cam = eventCamera;
            var graphics = GetComponentsInChildren<Graphic>();
            var hits = new List<RaycastResult>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.IsActive()) continue;
                // Back-facing graphics are kept even when m_IgnoreReversedGraphics is set; Unity
                // drops them when that flag is on.
                if (!g.Raycast(eventData.position, cam) || !BlocksRaycasts(g.transform)) continue;
                float distance = cam == null ? 0 : Vector3.Dot(cam.transform.forward, g.transform.position - cam.transform.position);
                if (cam != null && distance < 0) continue;
                hits.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = eventData.position,
                    worldPosition = g.transform.position,
                    depth = i,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.sortingOrder
                });
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (var h in hits)
            {
                var r = h;
                r.index = resultAppendList.Count;
                resultAppendList.Add(r);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Mask : UIBehaviour
    {
        /// <summary>
        /// Nothing is clipped in this stub; Unity's Mask hides children outside its graphic.
        /// </summary>
        [SerializeField] bool m_ShowMaskGraphic = true;
        public RectTransform rectTransform { get { var rt = transform as RectTransform; return rt != null ? rt : GetComponent<RectTransform>(); } }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform { get { var rt = transform as RectTransform; return rt != null ? rt : GetComponent<RectTransform>(); } }
        /// <summary>
        /// This is the local rect here; Unity gives this rect in the canvas's space.
        /// </summary>
        public Rect canvasRect { get { return rectTransform.rect; } }
    }
}
