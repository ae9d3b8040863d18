/*
 * Immutable Flux action that names a catalog item and the progress state the child reached on it;
 * the constructor sets both fields.
 */
namespace PeldaNor
{
    public struct ChildReachedCatalogItemProgress : FluxUnity.IFluxAction
    {
        public readonly string ItemId;
        public readonly CatalogItemProgress.State ProgressStateReached;

        public ChildReachedCatalogItemProgress(
            string itemId,
            CatalogItemProgress.State progressStateReached)
        {
            ItemId = itemId;
            ProgressStateReached = progressStateReached;
        }
    }
}
