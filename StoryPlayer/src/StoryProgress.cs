/*
 * Keeps a serializable list of reached milestones, adds to it lazily, and answers which page is
 * furthest along and whether a given page was reached.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace StoryPlayer {
  [Serializable]
  public class StoryProgress {
    public List<StoryMilestone> MilestonesReached;

    public StoryMilestone LastMilestoneReached {
      get {
        // This guard is needed because Aggregate with no seed throws on an empty sequence.
        if (MilestonesReached == null || MilestonesReached.Count == 0)
          return StoryMilestone.NoMilestone;
        // The lambda's first argument is the running best and the second is the next element, so
        // the largest PageIndex wins; with indexes [3, 7, 5] the result is 7, and on a tie the
        // later entry is kept.
        var lastMilestone = MilestonesReached.Aggregate((milestone, previousMilestone) => milestone.PageIndex > previousMilestone.PageIndex ? milestone : previousMilestone);
        return lastMilestone;
      }
    }

    public bool ReachedMilestone (int pageIndex) {
      return MilestonesReached != null && MilestonesReached.Count > 0 && MilestonesReached.Any (m => m.PageIndex == pageIndex);
    }

    /// <summary>
    /// Duplicates are not filtered, so adding the same page twice stores two entries.
    /// </summary>
    public void AddMilestone (int pageIndex) {
      if (MilestonesReached == null)
        MilestonesReached = new List<StoryMilestone> ();
      MilestonesReached.Add (new StoryMilestone { PageIndex = pageIndex });
    }

    /// <summary>
    /// A new instance is built on each read, so callers never share one list.
    /// </summary>
    public static StoryProgress Empty {
      get {
        return new StoryProgress { MilestonesReached = new List<StoryMilestone> () };
      }
    }
  }
}
