/*
 * Player vehicle that differs from its base only by reporting WinningFormula.
 */
using GarneLia;
using UnityEngine;
namespace GarneLia
{
	public class Formula : PlayerVehicle
    {
        public override VehicleType VehicleType
        {
            get {
                return VehicleType.WinningFormula;
            }
        }
    }
}
