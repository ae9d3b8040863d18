/*
 * When triggered, it makes the vehicle crash via Hit with an AlwaysCrash upward force of 1000 and
 * marks itself triggered. Recycling clears that flag.
 */
using UnityEngine;

namespace GarneLia
{
    public class Geyser : GameActor, ITrigger
    {
        private bool _Triggered;

        public void Trigger(IVehicle triggerer, GameObject vObj)
        {
            var dir = transform.position;
            dir.y += 10;
            dir -= vObj.transform.position;
            triggerer.Hit(HitForceType.AlwaysCrash, Vector3.up * 1000);
            _Triggered = true;
        }

        public override void OnRecycled()
        {
            base.OnRecycled();
            _Triggered = false;
        }
    }
}
