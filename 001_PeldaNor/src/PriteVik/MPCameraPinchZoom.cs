/*
 * Zooms a camera with a two-finger pinch by changing its field of view, which is kept between 5
 * and 20 degrees.
 */
using UnityEngine;

namespace PriteVik
{
    public class MPCameraPinchZoom : MonoBehaviour
    {
        [SerializeField] private float _Velocity = 2f;
        [SerializeField] private Camera _Camera;

        private void Update()
        {
            if (Input.touchCount == 2)
            {
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);
                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
                float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
                // Positive when the fingers move together, so pinching in widens the view.
                // Example: a gap shrinking from 300 to 280 pixels gives 20, and 20 × 2 × 0.016 s
                // adds 0.64 degrees.
                float deltaMagDiff = prevTouchDeltaMag - touchDeltaMag;
                _Camera.fieldOfView += deltaMagDiff * _Velocity * Time.deltaTime;
                _Camera.fieldOfView = Mathf.Clamp(_Camera.fieldOfView, 5f, 20f);
            }
        }
    }
}
