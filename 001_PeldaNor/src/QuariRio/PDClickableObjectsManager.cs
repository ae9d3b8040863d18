/*
 * On each left mouse press, casts a ray from the assigned camera through the cursor into the 2D
 * physics world. It clicks the first object hit if that object has a PDClickableObject.
 */
using UnityEngine;

namespace QuariRio
{
    public class PDClickableObjectsManager : MonoBehaviour
    {
        [SerializeField] private Camera _Camera;

        private void Update()
        {
            if (!Input.GetMouseButtonDown(0))
                return;

            Ray ray = _Camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit2D hit = Physics2D.GetRayIntersection(ray);

            // The hit's transform is null when the ray misses every collider.
            if (hit.transform == null)
                return;

            // Only a component on the hit transform itself counts, not one on its parents.
            PDClickableObject clickableObject = hit.transform.GetComponent<PDClickableObject>();

            if (clickableObject != null)
                clickableObject.Click();
        }
    }
}
