/*
 * Serializable slice layout: width and height of one frame, and the frame count.
 */
using System;

namespace StoryPlayer {
  [Serializable]
  public class StorySpriteSheetSliceAttributes {
    public int SingleImageWidth;
    public int SingleImageHeight;
    public int NumberOfImages;
  }
}
