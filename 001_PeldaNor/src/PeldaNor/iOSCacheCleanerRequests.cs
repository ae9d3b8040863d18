/*
 * MonoBehaviour with no fields or methods; it adds no behaviour of its own.
 */
using UnityEngine;

namespace PeldaNor
{
    public class iOSCacheCleanerRequests : MonoBehaviour {
    }
}
