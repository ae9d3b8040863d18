/*
 * Player vehicle that differs from its base only by reporting Futurismo.
 */
using GarneLia;
using UnityEngine;
namespace GarneLia
{
	public class Futurismo : PlayerVehicle
    {
        public override VehicleType VehicleType
        {
            get {
                return VehicleType.Futurismo;
            }
        }
    }
}
