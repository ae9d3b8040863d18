using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The base of a UI binding for a parameter of type T (UIDifficultyParameter).
    /// </summary>
    public class UIParameter<T> : MonoBehaviour
    {
    }
}
