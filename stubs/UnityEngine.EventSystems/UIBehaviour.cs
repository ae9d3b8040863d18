// Stand-in for UnityEngine.EventSystems (UI): UIBehaviour, the base of every UI component, with overridable messages.
namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnValidate() { }
        protected virtual void OnRectTransformDimensionsChange() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}
