using UnityEngine;

namespace StoryPlayer.SlidePuzzle
{
    // A simple enum to describe a cardinal direction a player can swipe.
    public enum Swipe
    {
        /// <summary>
        /// Listed first so default(Swipe) and uninitialized fields mean no swipe.
        /// </summary>
        None,
        Up,
        Down,
        Left,
        Right
    }
}
