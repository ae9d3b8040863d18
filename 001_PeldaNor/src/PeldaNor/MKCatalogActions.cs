using FluxUnity;

namespace PeldaNor
{
    /// <summary>
    /// Emitted by CatalogStore when it holds a new catalog.
    /// </summary>
    public class MKCatalogRefresh : IFluxEvent { }

    /// <summary>
    /// Emitted by CatalogStore when the list of unviewed items changed.
    /// </summary>
    public class MKCatalogNewContentUpdated : IFluxEvent { }

    public class MKCatalogFailedToFetchFromServer : IFluxAction { }

    /// <summary>
    /// The app came back from the background.
    /// </summary>
    public class MKAppResumedBackground : IFluxAction { }
}
