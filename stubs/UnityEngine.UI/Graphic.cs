// Stand-in for UnityEngine.UI: Graphic and MaskableGraphic, the drawable UI base holding colour, material and raycast target.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default"))); } }

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        public virtual Texture mainTexture { get { return null; } }
        /// <summary>
        /// This is the sibling index here; Unity gives the draw depth on the canvas, or -1 when the
        /// graphic is not drawn.
        /// </summary>
        public int depth { get { return transform.GetSiblingIndex(); } }

        public RectTransform rectTransform
        {
            get { var rt = transform as RectTransform; return rt != null ? rt : GetComponent<RectTransform>(); }
        }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public virtual void SetNativeSize() { }

        /// <summary>Nothing is drawn, so a cross fade reaches its target at once.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = color;
            c.a = alpha;
            color = c;
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Only the rect is tested here; Unity also asks the raycast filters on the object and
            // its parents.
            return isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
