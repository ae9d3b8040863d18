using UnityEngine;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// Flips one bool parameter of an animator each time Toggle is called.
    /// </summary>
    public class AnimatorBoolToggle : MonoBehaviour
    {
        [SerializeField]
        Animator _Animator;

        [SerializeField]
        string _Parameter;

        public void Toggle()
        {
            _Animator.SetBool(_Parameter, !_Animator.GetBool(_Parameter));
        }
    }
}
