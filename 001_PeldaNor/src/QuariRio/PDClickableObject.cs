/*
 * Base class for objects that react when PDClickableObjectsManager's click ray hits their
 * collider. Subclasses define what Click does.
 */
using UnityEngine;

namespace QuariRio
{
    public abstract class PDClickableObject : MonoBehaviour
    {
        public abstract void Click();
    }
}
