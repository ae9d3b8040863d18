/*
 * AI vehicle that applies its inspector-set TruckStats when Unity starts it.
 */
namespace GarneLia
{
    public class Truck : AIVehicle
    {
        public VehicleStats TruckStats;
        private void Start()
        {
            InitializeVehicle(TruckStats);
        }
    }
}
