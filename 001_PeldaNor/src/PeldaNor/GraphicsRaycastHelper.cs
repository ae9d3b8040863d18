using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNor
{
    public class GraphicsRaycastHelper : MonoBehaviour
    {
        [SerializeField] private GraphicRaycaster _Raycaster;
        [SerializeField] private EventSystem _EventSystem;
        [SerializeField] private Camera _Camera;

        private PointerEventData _PointerEventData;

        /// <summary>
        /// Checks whether the UI graphic under the current mouse position is target. Only the
        /// results from this raycaster are searched.
        /// </summary>
        public bool CheckIfTargetWasClicked(GameObject target, out RaycastResult result)
        {
            //Set up the new Pointer Event
            _PointerEventData = new PointerEventData(_EventSystem);
            //Set the Pointer Event Position to that of the mouse position
            _PointerEventData.position = Input.mousePosition;

            //Create a list of Raycast Results
            var results = new System.Collections.Generic.List<RaycastResult>();

            //Raycast using the Graphics Raycaster and mouse click position
            _Raycaster.Raycast(_PointerEventData, results);

            //For every result returned, output the name of the GameObject on the Canvas hit by the Ray
            foreach (RaycastResult currentResult in results)
            {
                // Logs every hit as an error, so each tap writes to the error log.
                Debug.LogError(currentResult.gameObject.name);
                if (currentResult.gameObject == target)
                {
                    result = currentResult;
                    return true;
                }
            }
            result = default(RaycastResult);
            return false;
        }

        public HubIslandRenderer CheckIfIslandWasClicked(out RaycastHit result)
        {
            Ray ray = _Camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // Only the first physics hit counts: if another collider sits in front of the island,
            // this returns null.
            if (Physics.Raycast(ray, out hit))
            {
                var res = hit.transform.gameObject.GetComponent<HubIslandRenderer>();
                if (res != null)
                {
                    result = hit;
                    return res;
                }
            }
            result = default(RaycastHit);
            return null;
        }

    }
}
