/*
 * Switches a route stop marker between its completed and not-completed child objects, keeping
 * exactly one of the two active.
 */
using UnityEngine;

namespace Cynero.MK.Planet
{
    public class PlanetStopRenderer : MonoBehaviour
    {
        public int SegmentId;
        public Transform Completed;
        public Transform NotCompleted;

        public void SetCompleted(bool status)
        {
            Completed.gameObject.SetActive(status);
            NotCompleted.gameObject.SetActive(!status);
        }
    }
}
