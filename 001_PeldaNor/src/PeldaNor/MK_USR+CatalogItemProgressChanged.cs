/*
 * Describes a single change in a catalog item's progress and wraps it in a Flux event together
 * with the item ID. A change is a new state with its old and new values, a reached milestone, or
 * no change. Fields that do not apply to the kind of change stay at zero, so readers should check
 * Type before reading them.
 */
namespace PeldaNor
{
    public struct CatalogItemProgressChange
    {
        public readonly ChangeType Type;
        public readonly CatalogItemProgress.State OldState;
        public readonly CatalogItemProgress.State NewState;
        public readonly CatalogItemProgress.Milestones MilestoneReached;

        public enum ChangeType
        {
            None,
            NewStateReached,
            MilestoneReached
        }

        public CatalogItemProgressChange(
            CatalogItemProgress.State oldState,
            CatalogItemProgress.State newState)
        {
            Type = ChangeType.NewStateReached;
            OldState = oldState;
            NewState = newState;
            MilestoneReached = 0;
        }

        public CatalogItemProgressChange(
            CatalogItemProgress.Milestones milestoneReached)
        {
            Type = ChangeType.MilestoneReached;
            // The state fields are zero for a milestone change.
            OldState = NewState = 0;
            MilestoneReached = milestoneReached;
        }

        /// <summary>
        /// Used only for NoChange below.
        /// </summary>
        private CatalogItemProgressChange(
            ChangeType type)
        {
            Type = type;
            OldState = NewState = 0;
            MilestoneReached = 0;
        }

        /// <summary>
        /// Shared value for the no-change case, with Type set to None and every other field zero.
        /// </summary>
        public static readonly CatalogItemProgressChange NoChange = new CatalogItemProgressChange(ChangeType.None);
    }

    public struct CatalogItemProgressChanged : FluxUnity.IFluxEvent
    {
        public readonly string ItemId;
        public readonly CatalogItemProgressChange Change;

        public CatalogItemProgressChanged(CatalogItemProgressChange change,
                                         string itemId)
        {
            Change = change;
            ItemId = itemId;
        }
    }
}
