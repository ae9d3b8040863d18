/*
 * Player vehicle that differs from its base only by reporting Dawgzilla.
 */
using GarneLia;
using UnityEngine;
namespace GarneLia
{
	public class Dawgzilla : PlayerVehicle
    {
        public override VehicleType VehicleType
        {
            get
            {
                return VehicleType.Dawgzilla;
            }
        }
    }
}
