/*
 * Player vehicle identified as Muscle; all behaviour is inherited.
 */
using GarneLia;
using UnityEngine;

namespace GarneLia
{
    public class MuscleCar : PlayerVehicle
    {
        public override VehicleType VehicleType
        {
            get { return VehicleType.Muscle; }
        }
    }
}
