namespace FluxUnity
{
    /// <summary>
    /// A view controller that listens to changes in the store
    /// </summary>
    public abstract class FluxBaseRenderer : UnityEngine.MonoBehaviour, IFluxRenderer
    {
        /// <summary>
        /// Gets called when the store triggers a refresh notice
        /// </summary>
        public abstract void Refresh(IFluxEvent refreshEvent);
    }
}
