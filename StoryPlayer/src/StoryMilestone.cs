/*
 * Small serializable records that point at story pages by index (StoryPageRef also by id);
 * StoryPageActionsRef has no fields.
 */
using System;

namespace StoryPlayer {

  [Serializable]
  public class StoryMilestonePageRef {
    public int PageIndex;
  }

  [Serializable]
  public class StoryPageActionsRef {

  }

  [Serializable]
  public class StoryPageRef {
    public string PageId;
    public int PageIndex;
  }

  [Serializable]
  public class StoryMilestone {
    public int PageIndex;
    /// <summary>
    /// Shared sentinel with PageIndex -1, which StoryProgress returns when nothing has been
    /// reached.
    /// </summary>
    public static readonly StoryMilestone NoMilestone = new StoryMilestone { PageIndex = -1 };
  }
}
