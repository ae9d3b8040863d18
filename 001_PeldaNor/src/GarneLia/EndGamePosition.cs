/*
 * Exposes one inspector-assigned Transform, EndPosition, for other code to read.
 */
using UnityEngine;

namespace GarneLia
{
    public class EndGamePosition : MonoBehaviour
    {
        public Transform EndPosition;
    }
}
