/*
 * Player vehicle that differs from its base only by reporting NightShifter.
 */
using GarneLia;
using UnityEngine;
namespace GarneLia
{
	public class NightShifter : PlayerVehicle
    {
        public override VehicleType VehicleType
        {
            get
            {
                return VehicleType.NightShifter;
            }
        }
    }
}
