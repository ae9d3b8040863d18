using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The iOS tracker slot of VisageTrackerInitializer, which only switches it off.
    /// </summary>
    public class VisageTrackeriOS : MonoBehaviour
    {
    }
}
