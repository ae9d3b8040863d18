/*
 * Pairs a vehicle type with an integer cost.
 */
namespace GarneLia
{
    public class StarUnlockFlierInfo
    {
        public VehicleType VehicleType;
        public int Cost;
    }

}
