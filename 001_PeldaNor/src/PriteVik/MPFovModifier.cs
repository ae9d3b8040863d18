/*
 * Each frame sets the attached camera's field of view to Fov. It leaves it untouched while the
 * Animator's base layer is in the state named by _LockedAnimation.
 */
using UnityEngine;

namespace PriteVik
{
    [RequireComponent(typeof(Camera))]
    [RequireComponent(typeof(Animator))]
    public class MPFovModifier : MonoBehaviour
    {
        public float Fov;
        [SerializeField] private string _LockedAnimation = "Drawing_view";

        private Camera _Camera;
        private Animator _Animator;

        private void Start()
        {
            _Camera = GetComponent<Camera>();
            _Animator = GetComponent<Animator>();
        }

        private void Update()
        {
            if (!_Animator.GetCurrentAnimatorStateInfo(0).IsName(_LockedAnimation))
            {
                _Camera.fieldOfView = Fov;
            }
        }
    }
}
