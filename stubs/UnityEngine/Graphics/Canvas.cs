// Stand-in for UnityEngine (UI core): Canvas, CanvasGroup, RectOffset and RectTransformUtility mapping screen points to rect-local points.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        /// <summary>
        /// This is always 0 here; Unity gives the canvas's place in the render order.
        /// </summary>
        public int renderOrder { get { return 0; } }

        public bool isRootCanvas
        {
            get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                var t = transform.parent;
                while (t != null) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; t = t.parent; }
                return root;
            }
        }

        /// <summary>
        /// This is the whole screen for every render mode here, even for a canvas drawn by a camera
        /// with a smaller viewport.
        /// </summary>
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

        /// <summary>Sizes and places a root screen-space canvas over the screen (overlay) or in front of its camera, as the engine drives it.</summary>
        internal void DriveRootRect()
        {
            if (renderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            var rt = transform as RectTransform ?? GetComponent<RectTransform>();
            if (rt == null) return;
            float scale = scaleFactor > 0 ? scaleFactor : 1f;
            var size = new Vector2(Screen.width / scale, Screen.height / scale);
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            var cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            if (cam == null)
            {
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                rt.rotation = Quaternion.identity;
                rt.localScale = new Vector3(scale, scale, scale);
                return;
            }
            float halfH = cam.orthographic ? cam.orthographicSize : planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float worldScale = 2f * halfH / Mathf.Max(1f, size.y);
            rt.position = cam.transform.position + cam.transform.rotation * new Vector3(0f, 0f, planeDistance);
            rt.rotation = cam.transform.rotation;
            rt.localScale = new Vector3(worldScale, worldScale, worldScale);
        }

        /// <summary>Drives the root canvas above a UI element before its screen placement is read.</summary>
        internal static void DriveRootOf(Transform element)
        {
            if (element == null) return;
            var c = element.GetComponentInParent<Canvas>();
            if (c != null) c.rootCanvas.DriveRootRect();
        }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    [System.Serializable]
    public partial class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }

        public int left { get { return m_Left; } set { m_Left = value; } }
        public int right { get { return m_Right; } set { m_Right = value; } }
        public int top { get { return m_Top; } set { m_Top = value; } }
        public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
        public int horizontal { get { return m_Left + m_Right; } }
        public int vertical { get { return m_Top + m_Bottom; } }

        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - bottom, rect.width + horizontal, rect.height + vertical); }
        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + bottom, rect.width - horizontal, rect.height - vertical); }
        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }

    public static partial class RectTransformUtility
    {
        /// <summary>The world point on the rect's plane under a screen point: the screen point itself without a camera (overlay canvas), else along the camera ray.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            if (rect == null) return false;
            Canvas.DriveRootOf(rect);
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                return true;
            }
            var ray = cam.ScreenPointToRay(screenPoint);
            var normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float enter = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (enter < 0) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (rect == null || !ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
            return rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>The rect in its own local space, its edges rounded to whole pixels.</summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
        {
            // The canvas argument is ignored, and edges are rounded in local units; for example,
            // xMin 10.4 becomes 10. Unity snaps the edges to screen pixels through the canvas.
            if (rectTransform == null) return new Rect();
            var r = rectTransform.rect;
            return Rect.MinMaxRect(Mathf.Round(r.xMin), Mathf.Round(r.yMin), Mathf.Round(r.xMax), Mathf.Round(r.yMax));
        }
    }
}
