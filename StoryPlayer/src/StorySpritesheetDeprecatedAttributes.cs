/*
 * Serializable record that holds the slice-layout fields and the animation-timing fields in one
 * type, with the same millisecond defaults and conversions to seconds.
 */
using System;

namespace StoryPlayer {
  [Serializable]
  public class StorySpritesheetDeprecatedAttributes {
    public int SingleImageWidth;
    public int SingleImageHeight;
    public int NumberOfImages;
    public int Delay = 100; // in milliseconds    
    public int LoopEndWaitTime = 0; // in milliseconds
    public float DelayInSeconds {
      get {
        return (Delay / 1000f);
      }
    }

    public float LoopEndWaitTimeInSeconds {
      get {
        // A LoopEndWaitTime of 0 gives 0 seconds.
        return (LoopEndWaitTime / 1000f);
      }
    }
    public bool Loop = true;
  }
}
