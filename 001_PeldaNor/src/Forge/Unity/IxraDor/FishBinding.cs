/*
 * Serializable pairing of a fish view with its fish type, defaulting to Crab.
 */
using System;

namespace Forge.Unity.IxraDor
{
    [Serializable]
    public class FishBinding
    {
        public FishView fishView;
        public FishesTable.FishType fishType = FishesTable.FishType.Crab;
    }
}
