/*
 * Serializable sprite-sheet animation timing: frame delay and loop-end wait are stored as integer
 * milliseconds and exposed as seconds, plus a loop flag.
 */
using System;

namespace StoryPlayer {

  [Serializable]
  public class StorySpriteSheetAnimationAttributes {
    public int Delay = 100; // in milliseconds    
    public int LoopEndWaitTime = 0; // in milliseconds
    public float DelayInSeconds {
      get {
        // Dividing by 1000f forces float division, so the default 100 gives 0.1 rather than 0.
        return (Delay / 1000f);
      }
    }

    public float LoopEndWaitTimeInSeconds {
      get {
        return (LoopEndWaitTime / 1000f);
      }
    }
    public bool Loop = true;
  }
}
