/*
 * Player vehicle identified as BoneSpeeder; all behaviour is inherited.
 */
using GarneLia;
using UnityEngine;

namespace GarneLia
{
	public class BoneSpeeder : PlayerVehicle
    {
        public override VehicleType VehicleType
        {
            get { return VehicleType.BoneSpeeder; }
        }
    }
}
