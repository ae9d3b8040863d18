using UnityEngine;

namespace StoryPlayer.BucketGame
{
    /// <summary>
    /// The paddle the player moves along the bottom of the screen; a falling power that touches
    /// it is picked up.
    /// </summary>
    public class BucketGamePaddleRenderer : MonoBehaviour
    {
    }
}
