/*
 * Hazard that wanders around its spawn point and crashes a racing vehicle whose trigger enters it,
 * once per spawn. FixedUpdate walks toward a random point on a horizontal disc of MoveRadius and
 * picks a new one on arrival. OnSpawned and OnRecycled reset the centre and the one-shot flag for
 * pooling.
 */
using UnityEngine;

namespace GarneLia
{
    public class Tornado : GameActor, ITrigger
    {
        private bool _Triggered;

        #region Tornado

        public float MoveRadius;
        public float MoveSpeed;

        private Vector3 _Waypoint;
        private Vector3 _StartPosition;

        private void Start()
        {
            _StartPosition = this.transform.position;
            _Waypoint = GetRandomPos();
        }
        private void FixedUpdate()
        {
            if (this.transform.position != _Waypoint)
            {
                this.transform.position = Vector3.MoveTowards(this.transform.position, _Waypoint, Time.fixedDeltaTime * MoveSpeed);
            }
            else
            {
                _Waypoint = GetRandomPos();
            }
        }

        private Vector3 GetRandomPos()
        {
            Vector3 pos = Random.insideUnitSphere * MoveRadius + _StartPosition;
            pos.y = _StartPosition.y;

            return pos;
        }
        #endregion

        public void Trigger(IVehicle triggerer, GameObject vObj)
        {
            Debug.LogError("Tornado");
            if (!_Triggered)
            {
                // Force points from the vehicle to a spot 10 above the tornado, scaled by 100. A
                // tornado at (0,0,100) and a vehicle at (0,0,90) give (0,1000,1000).
                Vector3 fDir = this.transform.position;
                fDir.y += 10;
                fDir -= vObj.transform.position;

                triggerer.Hit(HitForceType.AlwaysCrash, fDir * 100);
               
                _Triggered = true;
            }
           
        }

        public override void OnSpawned()
        {
            base.OnSpawned();

            _StartPosition = this.transform.position;
            _Waypoint = GetRandomPos();
        }

        public override void OnRecycled()
        {
            base.OnRecycled();

            _Triggered = false;
        }
    }
}
