using System.Collections.Generic;

namespace PeldaNor
{
    /// <summary>
    /// The cells of a board by ID, and the pattern item planned for each.
    /// </summary>
    public interface IHexMap
    {
        Dictionary<long, Hex> HexMap { get; }
        Dictionary<long, HexPanternItem> HexPatern { get; }
    }

    /// <summary>
    /// Keeps the board's cells; subclasses file each added or removed cell through OnAdd/OnRemove.
    /// </summary>
    public abstract class BaseHexMap : IHexMap
    {
        public Dictionary<long, Hex> HexMap { get; private set; }
        public Dictionary<long, HexPanternItem> HexPatern { get; private set; }

        protected BaseHexMap()
        {
            HexMap = new Dictionary<long, Hex>();
            HexPatern = new Dictionary<long, HexPanternItem>();
        }

        /// <summary>
        /// A cell already present is replaced, so a cell is never filed twice.
        /// </summary>
        public void Add(Hex hex)
        {
            Hex old;
            if (HexMap.TryGetValue(hex.ID, out old))
            {
                Remove(old);
            }
            HexMap.Add(hex.ID, hex);
            OnAdd(hex);
        }

        public bool Remove(Hex hex)
        {
            Hex stored;
            if (!HexMap.TryGetValue(hex.ID, out stored))
            {
                return false;
            }
            HexMap.Remove(hex.ID);
            OnRemove(stored);
            return true;
        }

        public Hex Get(int q, int r)
        {
            Hex hex;
            HexMap.TryGetValue(Hex.HexToHash(q, r), out hex);
            return hex;
        }

        /// <summary>
        /// Evaluates the pattern on every given cell and records the items it yields.
        /// </summary>
        public void ApplyPattern(IHexPattern pattern, IEnumerable<Hex> cells)
        {
            foreach (Hex hex in cells)
            {
                HexPanternItem? item = pattern.Evaluate(hex);
                if (item.HasValue)
                {
                    HexPatern[hex.ID] = item.Value;
                }
            }
        }

        protected virtual void OnAdd(Hex hex)
        {
        }

        protected virtual void OnRemove(Hex hex)
        {
        }

        public abstract List<Hex> GetAnchors(int backCount);
    }
}
