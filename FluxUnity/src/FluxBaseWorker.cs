namespace FluxUnity
{
    /// <summary>
    /// Marker for observers that do work for a store rather than draw it.
    /// </summary>
    public interface FluxBaseWorker
    {
    }
}
