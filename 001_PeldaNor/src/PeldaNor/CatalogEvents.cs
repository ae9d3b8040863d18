/*
 * Plain event types that Flux stores send to observers about catalog section changes, island
 * changes, catalog refreshes and the end of a section drag.
 */
using Flux;

namespace PeldaNor
{
    public class CatalogSectionChanged : IFluxEvent
    {
        public CatalogSection PreviousSection;
        public CatalogSection CurrentSection;
    }

    public class IslandChanged : IFluxEvent
    {
        public CatalogItem CatalogItem;
    }

    public class CatalogRefreshed : IFluxEvent { }
    public class SectionDragEnded : IFluxEvent { }
}
