/*
 * Player vehicle identified as GTHunter; all behaviour is inherited.
 */
using GarneLia;
using UnityEngine;
namespace GarneLia
{
	public class GTHunter : PlayerVehicle
    {
        public override VehicleType VehicleType
        {
            get {
                return VehicleType.GTHunter;
            }
        }
    }
}
