// Stand-in for UnityEngine.UI (layout): layout elements, groups, fitters and the rebuilder, placing children in their parent's rect.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public partial class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1;
        [SerializeField] float m_MinHeight = -1;
        [SerializeField] float m_PreferredWidth = -1;
        [SerializeField] float m_PreferredHeight = -1;
        [SerializeField] float m_FlexibleWidth = -1;
        [SerializeField] float m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }
    }

    public static partial class LayoutUtility
    {
        /// <summary>The highest-priority element's value that is set (not negative), as the engine picks it.</summary>
        static float Get(RectTransform rect, System.Func<ILayoutElement, float> property, float fallback)
        {
            if (rect == null) return 0;
            float result = fallback;
            int priority = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                var e = c as ILayoutElement;
                if (e == null) continue;
                var b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                float v = property(e);
                if (v < 0) continue;
                if (e.layoutPriority > priority) { priority = e.layoutPriority; result = v; }
                else if (e.layoutPriority == priority && v > result) result = v;
            }
            return result;
        }

        public static float GetMinWidth(RectTransform rect) { return Get(rect, e => e.minWidth, 0); }
        public static float GetMinHeight(RectTransform rect) { return Get(rect, e => e.minHeight, 0); }
        public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetMinWidth(rect), Get(rect, e => e.preferredWidth, 0)); }
        public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetMinHeight(rect), Get(rect, e => e.preferredHeight, 0)); }
        public static float GetFlexibleWidth(RectTransform rect) { return Get(rect, e => e.flexibleWidth, 0); }
        public static float GetFlexibleHeight(RectTransform rect) { return Get(rect, e => e.flexibleHeight, 0); }
        public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

        protected RectTransform rectTransform { get { var rt = transform as RectTransform; return rt != null ? rt : GetComponent<RectTransform>(); } }

        /// <summary>Active children that take part in the layout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                var t = transform;
                for (int i = 0; i < t.childCount; i++)
                {
                    var child = t.GetChild(i);
                    if (!child.gameObject.activeInHierarchy) continue;
                    var rt = child as RectTransform ?? child.GetComponent<RectTransform>();
                    if (rt == null) continue;
                    var ignorer = child.GetComponent<ILayoutIgnorer>();
                    if (ignorer != null && ignorer.ignoreLayout) continue;
                    list.Add(rt);
                }
                return list;
            }
        }

        public abstract Vector2 GetPreferredSize();
        public abstract void SetLayout();

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        /// <summary>
        /// This is only the padding here; Unity reports the children's summed minimum sizes plus
        /// padding.
        /// </summary>
        public virtual float minWidth { get { return padding.horizontal; } }
        public virtual float preferredWidth { get { return GetPreferredSize().x; } }
        /// <summary>
        /// This is always unset here; Unity reports the children's combined flexible size.
        /// </summary>
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return padding.vertical; } }
        public virtual float preferredHeight { get { return GetPreferredSize().y; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void SetLayoutHorizontal() { SetLayout(); }
        public virtual void SetLayoutVertical() { SetLayout(); }

        /// <summary>Places a child with its top-left corner at (x, y) from the parent's top-left, with the given size.</summary>
        protected void Place(RectTransform child, float x, float y, float w, float h)
        {
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(0f, 1f);
            child.sizeDelta = new Vector2(w, h);
            var pivot = child.pivot;
            var parentRect = rectTransform.rect;
            child.localPosition = new Vector3(parentRect.xMin + x + w * pivot.x, parentRect.yMax - y - h * (1f - pivot.y), child.localPosition.z);
        }

        /// <summary>Share of the spare room that alignment puts before the content: 0, 0.5 or 1.</summary>
        protected float AlignmentOnAxis(int axis)
        {
            int a = (int)m_ChildAlignment;
            return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
        }

        protected override void OnEnable() { base.OnEnable(); if (rectTransform != null) { Canvas.DriveRootOf(transform); SetLayout(); } }
        /// <summary>
        /// This lays out every frame; Unity lays out only after the group is marked dirty, in the
        /// canvas update before drawing.
        /// </summary>
        protected virtual void LateUpdate() { if (rectTransform != null) { Canvas.DriveRootOf(transform); SetLayout(); } }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }

        protected abstract bool isVertical { get; }

        float ChildSize(RectTransform child, int axis)
        {
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            if (!control) return axis == 0 ? child.rect.width : child.rect.height;
            return LayoutUtility.GetPreferredSize(child, axis);
        }

        public override Vector2 GetPreferredSize()
        {
            int main = isVertical ? 1 : 0;
            float along = 0, across = 0;
            var children = rectChildren;
            foreach (var c in children)
            {
                along += ChildSize(c, main);
                across = Mathf.Max(across, ChildSize(c, 1 - main));
            }
            if (children.Count > 1) along += m_Spacing * (children.Count - 1);
            along += main == 0 ? padding.horizontal : padding.vertical;
            across += main == 0 ? padding.vertical : padding.horizontal;
            return main == 0 ? new Vector2(along, across) : new Vector2(across, along);
        }

        public override void SetLayout()
        {
            int main = isVertical ? 1 : 0;
            var rect = rectTransform.rect;
            var children = rectChildren;
            float innerMain = (main == 0 ? rect.width - padding.horizontal : rect.height - padding.vertical);
            float innerCross = (main == 0 ? rect.height - padding.vertical : rect.width - padding.horizontal);
            bool expandMain = main == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            bool expandCross = main == 0 ? m_ChildForceExpandHeight : m_ChildForceExpandWidth;
            bool controlMain = main == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool controlCross = main == 0 ? m_ChildControlHeight : m_ChildControlWidth;

            var sizes = new float[children.Count];
            float total = 0;
            for (int i = 0; i < children.Count; i++) { sizes[i] = ChildSize(children[i], main); total += sizes[i]; }
            if (children.Count > 1) total += m_Spacing * (children.Count - 1);
            float spare = innerMain - total;
            float start = 0;
            if (spare > 0 && expandMain && controlMain && children.Count > 0)
            {
                // Spare room is split equally here, and children never shrink below their
                // preferred size. Unity splits spare room by flexible size, counting force expand
                // as at least one, and shrinks children toward their minimum when room is short.
                // With force expand but no size control, Unity spreads the children apart instead.
                for (int i = 0; i < sizes.Length; i++) sizes[i] += spare / children.Count;
            }
            else if (spare > 0) start = spare * AlignmentOnAxis(main);

            float pos = (main == 0 ? padding.left : padding.top) + start;
            for (int i = 0; i < children.Count; i++)
            {
                var c = children[i];
                float cross = controlCross && expandCross ? innerCross : Mathf.Min(ChildSize(c, 1 - main), controlCross ? innerCross : float.MaxValue);
                float crossPos = (main == 0 ? padding.top : padding.left) + Mathf.Max(0, innerCross - cross) * AlignmentOnAxis(1 - main);
                if (main == 0) Place(c, pos, crossPos, sizes[i], cross);
                else Place(c, crossPos, pos, cross, sizes[i]);
                pos += sizes[i] + m_Spacing;
            }
        }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool isVertical { get { return false; } }
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool isVertical { get { return true; } }
    }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

        void GridSize(int count, out int columns, out int rows)
        {
            if (m_Constraint == Constraint.FixedColumnCount) columns = Mathf.Max(1, m_ConstraintCount);
            else if (m_Constraint == Constraint.FixedRowCount) columns = Mathf.Max(1, Mathf.CeilToInt(count / (float)Mathf.Max(1, m_ConstraintCount)));
            else
            {
                float width = rectTransform.rect.width - padding.horizontal;
                // The column count comes from the width even when filling vertically; Unity takes
                // the count along the start axis, so a vertical flexible grid uses the height.
                columns = Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
            }
            if (m_Constraint == Constraint.FixedRowCount) rows = Mathf.Max(1, m_ConstraintCount);
            else rows = Mathf.Max(1, Mathf.CeilToInt(count / (float)columns));
        }

        public override Vector2 GetPreferredSize()
        {
            int columns, rows;
            // A flexible grid sizes to its current width here; Unity's preferred width uses the
            // square root of the child count rounded up, so 7 children give 3 columns.
            GridSize(rectChildren.Count, out columns, out rows);
            return new Vector2(padding.horizontal + columns * m_CellSize.x + (columns - 1) * m_Spacing.x,
                padding.vertical + rows * m_CellSize.y + (rows - 1) * m_Spacing.y);
        }

        public override void SetLayout()
        {
            var children = rectChildren;
            int columns, rows;
            GridSize(children.Count, out columns, out rows);
            var rect = rectTransform.rect;
            // Alignment here counts every column and row; Unity counts only the filled ones. With
            // room for 4 columns, 2 children and centred alignment, Unity centres the 2 cells,
            // while here they sit left of centre.
            float usedW = columns * m_CellSize.x + (columns - 1) * m_Spacing.x;
            float usedH = rows * m_CellSize.y + (rows - 1) * m_Spacing.y;
            float startX = padding.left + Mathf.Max(0, rect.width - padding.horizontal - usedW) * AlignmentOnAxis(0);
            float startY = padding.top + Mathf.Max(0, rect.height - padding.vertical - usedH) * AlignmentOnAxis(1);
            for (int i = 0; i < children.Count; i++)
            {
                int col, row;
                if (m_StartAxis == Axis.Horizontal) { col = i % columns; row = i / columns; }
                else { row = i % rows; col = i / rows; }
                if ((int)m_StartCorner % 2 == 1) col = columns - 1 - col;
                if ((int)m_StartCorner / 2 == 1) row = rows - 1 - row;
                Place(children[i], startX + col * (m_CellSize.x + m_Spacing.x), startY + row * (m_CellSize.y + m_Spacing.y), m_CellSize.x, m_CellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        RectTransform rectTransform { get { var rt = transform as RectTransform; return rt != null ? rt : GetComponent<RectTransform>(); } }

        public virtual void SetLayoutHorizontal() { Fit(0, m_HorizontalFit); }
        public virtual void SetLayoutVertical() { Fit(1, m_VerticalFit); }

        void Fit(int axis, FitMode mode)
        {
            var rt = rectTransform;
            if (rt == null || mode == FitMode.Unconstrained) return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
        }

        protected override void OnEnable() { base.OnEnable(); SetLayoutHorizontal(); SetLayoutVertical(); }
        /// <summary>
        /// This refits every frame; Unity refits only when the layout is marked dirty.
        /// </summary>
        protected virtual void LateUpdate() { SetLayoutHorizontal(); SetLayoutVertical(); }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] float m_AspectRatio = 1;

        public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; UpdateRect(); } }
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; UpdateRect(); } }

        RectTransform rectTransform { get { var rt = transform as RectTransform; return rt != null ? rt : GetComponent<RectTransform>(); } }

        void UpdateRect()
        {
            var rt = rectTransform;
            if (!IsActive() || rt == null || m_AspectRatio <= 0) return;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var parent = rt.parent as RectTransform;
                    if (parent == null) break;
                    var p = parent.rect.size;
                    bool fitWidth = (p.y * m_AspectRatio < p.x) ^ (m_AspectMode == AspectMode.FitInParent);
                    var size = fitWidth ? new Vector2(p.x, p.x / m_AspectRatio) : new Vector2(p.y * m_AspectRatio, p.y);
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = size - p;
                    break;
            }
        }

        protected override void OnEnable() { base.OnEnable(); UpdateRect(); }
        protected virtual void LateUpdate() { UpdateRect(); }
    }

    public static partial class LayoutRebuilder
    {
        /// <summary>Fits sizes from the leaves up, then lays out each group's children from the top down.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Canvas.DriveRootOf(layoutRoot);
            // Every fitter runs before any group here, so a group that later sizes a fitted child
            // overrides it; Unity runs layout controllers top-down, with a parent's group before
            // its child's fitter.
            FitSizes(layoutRoot);
            PlaceChildren(layoutRoot);
        }

        static void FitSizes(Transform t)
        {
            for (int i = 0; i < t.childCount; i++) FitSizes(t.GetChild(i));
            foreach (var fitter in t.GetComponents<ContentSizeFitter>())
                if (fitter.isActiveAndEnabled) { fitter.SetLayoutHorizontal(); fitter.SetLayoutVertical(); }
        }

        static void PlaceChildren(Transform t)
        {
            foreach (var group in t.GetComponents<LayoutGroup>())
                if (group.isActiveAndEnabled) group.SetLayout();
            for (int i = 0; i < t.childCount; i++) PlaceChildren(t.GetChild(i));
        }
    }
}
