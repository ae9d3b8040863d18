/*
 * Base for objects that receive clicks routed by ADClickableObjectsManager.
 */
namespace DorraFen
{
    using UnityEngine;

    public abstract class ADClickableObject : MonoBehaviour
    {
        public abstract void Click();
    }
}
