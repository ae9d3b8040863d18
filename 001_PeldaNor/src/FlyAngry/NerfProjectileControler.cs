/*
 * Flies a projectile toward a target. OnEnable resets it for reuse on a World-group clock. After
 * Fire it moves along its forward direction at Speed, spins and grows as it closes the z gap to
 * its target. Any flying bird it touches is punched downward.
 */
using UnityEngine;

namespace FlyAngry
{
    public class NerfProjectileControler : MonoBehaviour
    {
        Vector3 _FireDirection;
        public float Speed;
        bool _Fired;
        public Clock Clock { get; private set; }
        private Transform _Target;
        private float _Distance;

        private void OnEnable()
        {
            _Fired = false;
            if (this.Clock == null)
            {
                this.Clock = this.gameObject.AddComponent<Clock>();
            }
            this.Clock.InitalizeClock(ClockGroup.World);
            transform.localScale = Vector3.one;
        }

        void Update()
        {
            if (_Fired)
            {
                // The target point lies 10 times Speed ahead, so the projectile travels about
                // Speed units per clock second along the fire direction.
                transform.position = Vector3.MoveTowards(transform.position,
                                                         transform.position + _FireDirection * Speed * 10,
                                                         Clock.DeltaTime * Speed);
                transform.RotateAround(transform.position, transform.forward, Clock.DeltaTime*2000);
                if (_Target == null)
                {
                    return;
                }

                // The scale follows how much of the starting z gap is covered. With _Distance 100
                // and a remaining delta of 50, the scale is (100-50)/100 × 7.5 = 3.75. Past the
                // target's z, delta is not positive and the last scale stays.
                var delta = transform.position.z - _Target.position.z;
                if (delta > 0)
                {
                    var scale = ((_Distance - delta) / _Distance) * 7.5f;
                    transform.localScale = new Vector3(scale, scale, scale);
                }
            }
        }

        void OnTriggerEnter(Collider other)
        {
            var bird = other.gameObject.GetComponent<BaseFlier>();
            if (bird != null && bird.IsFlying)
            {
                // The push is scaled by the bird's punch scale and ignored while the bird is
                // invulnerable.
                bird.Punch(Vector3.down, 2000f);
            }
        }

        /// <summary>
        /// The target must be non-null, because its z is read at once to set the starting gap.
        /// </summary>
        public void Fire(float speed, Transform target)
        {
            _Target = target;
            _Distance = transform.position.z - _Target.position.z;
            Speed = speed;
            _FireDirection = transform.forward;
            _Fired       = true;
            transform.SetParent(null);
        }
    }
}
