/*
 * On each left-button press, casts a ray from the camera through the mouse and calls Click on the
 * ADClickableObject of the first 2D collider hit.
 */
namespace DorraFen
{
    using UnityEngine;

    public class ADClickableObjectsManager : MonoBehaviour
    {
        [SerializeField]
        private Camera _Camera;

        private void Update()
        {
            if (!Input.GetMouseButtonDown(0))
                return;
            
            RaycastHit2D hit2D = Physics2D.GetRayIntersection(_Camera.ScreenPointToRay(Input.mousePosition));
            // A miss returns a default hit with no transform.
            if (hit2D.transform == null)
                return;

            ADClickableObject item = hit2D.transform.GetComponent<ADClickableObject>();
            if (item != null)
                item.Click();
        }
    }
}
