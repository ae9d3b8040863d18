using UnityEngine;
using UnityEngine.EventSystems;

namespace FlyAngry
{
    /// <summary>
    /// Drag surface of the slingshot: a pointer drag is projected onto a plane through the chair's
    /// rest position, tilted by the plane angle and limited to the plane size, and handed to the
    /// SlingshotRenderer; releasing fires.
    /// </summary>
    public class SlingshotDrag : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        private Transform _Chair;
        private Transform _ChairPos;
        private float _PlaneAngle;
        private float _PlaneSize;
        private SlingshotRenderer _Renderer;

        public void Init(Transform chair, Transform chairPos, float planeAngle, float planeSize)
        {
            _Chair = chair;
            _ChairPos = chairPos;
            _PlaneAngle = planeAngle;
            _PlaneSize = planeSize;
            _Renderer = GetComponentInParent<SlingshotRenderer>();
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_ChairPos == null || _Renderer == null || Camera.main == null)
            {
                return;
            }

            Vector3 normal = Quaternion.AngleAxis(-_PlaneAngle, _ChairPos.right) * _ChairPos.up;
            Ray ray = Camera.main.ScreenPointToRay(eventData.position);
            float denom = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(denom) < 0.0001f)
            {
                return;
            }

            float t = Vector3.Dot(_ChairPos.position - ray.origin, normal) / denom;
            Vector3 point = ray.origin + ray.direction * t;
            Vector3 offset = Vector3.ClampMagnitude(point - _ChairPos.position, _PlaneSize);
            _Renderer.OnDrag(_ChairPos.position + offset);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_Renderer != null)
            {
                _Renderer.OnDragEnd();
            }
        }
    }
}
