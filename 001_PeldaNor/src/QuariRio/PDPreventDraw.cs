using UnityEngine;

namespace QuariRio
{
    /// <summary>
    /// Marks a collider (or the parent of colliders) on which a press starts no stroke.
    /// </summary>
    public class PDPreventDraw : MonoBehaviour
    {
    }
}
