/*
 * Player vehicle that differs from its base only by reporting BlitzSpeeder.
 */
using GarneLia;
using UnityEngine;

namespace GarneLia
{
	public class BlitzSpeeder : PlayerVehicle
    {
        public override VehicleType VehicleType
        {
            get
            {
                return VehicleType.BlitzSpeeder;
            }
        }
	}
}
