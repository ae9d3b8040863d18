namespace GarneLia
{
    /// <summary>
    /// The four lanes of a chunk, from left to right.
    /// </summary>
    [System.Serializable]
    public class ChunkPaths
    {
        public WaypointPath OuterLeftPath;
        public WaypointPath InnerLeftPath;
        public WaypointPath InnerRightPath;
        public WaypointPath OuterRightPath;

        /// <summary>
        /// The lane with the given index (0 to 3); null outside that range.
        /// </summary>
        public WaypointPath GetPath(int index)
        {
            switch (index)
            {
                case 0: return OuterLeftPath;
                case 1: return InnerLeftPath;
                case 2: return InnerRightPath;
                case 3: return OuterRightPath;
                default: return null;
            }
        }
    }
}
