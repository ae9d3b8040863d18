/*
 * Holds serializable progress for one catalog item: a view state, a flag set of milestones, and
 * open and time counters. ChildProgress creates and stores these records keyed by ItemId.
 */
using System;
using UnityEngine;

namespace PeldaNor
{
    [Serializable]
    public class CatalogItemProgress
    {
         [Flags]
        public enum Milestones
        {
            OpenedMoreThanOnce = 1            
        }

        public enum State
        {
            NotViewed, 
            Viewed,
            StartedDownloading,
            Opened
        }

        public string ItemId;
        public State ProgressState;
        public Milestones MilestonesReached;
        
        public float ItemCompletionRate;

        public int NumberOfTimesOpened;
        public long TotalTimeSpentInSeconds;

        public bool ReachedMilestone(Milestones milestone)
        {
            // Returns true only if every bit of the argument is set, so passing several flags
            // requires all of them.
            return (MilestonesReached & milestone) == milestone;
        }

        public bool IsMilestoneUnreached(Milestones milestone)
        {
            // Exact negation of ReachedMilestone.
            return (MilestonesReached & milestone) != milestone;
        }

        public void MarkMilestoneAsReached(Milestones milestones)
        {
            // The OR keeps milestones that were already reached.
            MilestonesReached |= milestones;
        }
    }
}
