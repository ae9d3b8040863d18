using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Rotate an object by dragging the finger over it.
/// </summary>
public class ModelRotation : MonoBehaviour, IDragHandler {

    public void OnDrag(PointerEventData eventData) {

          // Only horizontal drag counts: 100 pixels rightward turns minus 25 degrees about local
          // up.
          transform.localRotation *= Quaternion.AngleAxis(-eventData.delta.x * 0.25f, Vector3.up);
   
    }
}
