using UnityEngine;

namespace PriteVik
{
    /// <summary>
    /// Turns the 3D model around its vertical axis while the child drags horizontally.
    /// </summary>
    public class MPRotationHandler : MonoBehaviour
    {
        [SerializeField] private float _Speed = 0.3f;

        private Vector3 _LastPosition;

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
                _LastPosition = Input.mousePosition;
            else if (Input.GetMouseButton(0))
            {
                Vector3 delta = Input.mousePosition - _LastPosition;
                _LastPosition = Input.mousePosition;
                transform.Rotate(0f, -delta.x * _Speed, 0f, Space.World);
            }
        }
    }
}
