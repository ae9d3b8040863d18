/*
 * Files hexes under a row key so that work can be limited to a sliding window of rows. The row key
 * is r for the pointy orientation and q otherwise. OnAdd and OnRemove maintain those rows.
 * RefreshSegment moves the window so it ends at the highest non-empty row and spans m_NumSegments
 * rows below it. GetDisconnected flood-fills from the hexes in an anchor row ten rows below the
 * window start, passing only through neighbours that hold an item. It returns the hexes in the
 * scanned rows that the fill did not reach.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PeldaNor
{
    /// <summary>
    /// Because the nine fields are all readonly floats, the default Equals compares them value by
    /// value; the maps rely on this to recognise HexLayout.Pointy.
    /// </summary>
    public struct Orientation
    {
        public readonly float f0;
        public readonly float f1;
        public readonly float f2;
        public readonly float f3;
        public readonly float b0;
        public readonly float b1;
        public readonly float b2;
        public readonly float b3;
        public readonly float start_angle;

        public Orientation(float f0, float f1, float f2, float f3,
                           float b0, float b1, float b2, float b3, float start_angle)
        {
            this.f0 = f0;
            this.f1 = f1;
            this.f2 = f2;
            this.f3 = f3;
            this.b0 = b0;
            this.b1 = b1;
            this.b2 = b2;
            this.b3 = b3;
            this.start_angle = start_angle;
        }
    }

    public class SegmentedHexMap : BaseHexMap
    {
        /// <summary>
        /// The number of rows the window spans below SegmentEnd.
        /// </summary>
        int m_NumSegments;
        public Dictionary<int, List<Hex>> SegmentLineList { get; private set; }

        public int SegmentStart { get; private set; }

        public int SegmentEnd { get; private set; }

        protected Orientation m_Orientation { get; private set; }

        public SegmentedHexMap(Orientation orientation, int numSegmentsScreen)
        {
            SegmentLineList = new Dictionary<int, List<Hex>>();
            m_Orientation = orientation;
            SegmentStart = 0;
            SegmentEnd = 0;
            m_NumSegments = numSegmentsScreen;
        }

        /// <summary>
        /// Raises SegmentEnd to the largest row key, then drops empty rows from the top, stopping
        /// at the first non-empty row. Keys that are absent are passed over without lowering the
        /// end. Example with 5 screen rows and rows 11 and 12 empty: the end is 12, trimming brings
        /// it to 10, and the start becomes 5.
        /// </summary>
        public void RefreshSegment()
        {
            foreach (var item in SegmentLineList)
            {
                if (item.Key > SegmentEnd)
                {
                    SegmentEnd = item.Key;
                }

            }

            // This first start only bounds the trimming loop; it is computed again once the end
            // has moved.
            SegmentStart = SegmentEnd - m_NumSegments;
            if (SegmentStart < 0)
            {
                SegmentStart = 0;
            }

            for (int i = SegmentEnd; i >= SegmentStart; i--)
            {
                if (SegmentLineList.ContainsKey(i))
                {
                    if (SegmentLineList[i].Count == 0)
                    {
                        SegmentEnd--;
                        SegmentLineList.Remove(i);
                    }
                    else
                    {
                        break;
                    }

                }

            }

            SegmentStart = SegmentEnd - m_NumSegments;
            if (SegmentStart < 0)
            {
                SegmentStart = 0;
            }
        }

        protected override void OnAdd(Hex hex)
        {
            int r;
            if (m_Orientation.Equals(HexLayout.Pointy))
            {
                r = hex.r;
            }
            else
            {
                r = hex.q;
            }

            if (!SegmentLineList.ContainsKey(r))
            {
                SegmentLineList.Add(r, new List<Hex>());
            }

            SegmentLineList[r].Add(hex);
        }

        protected override void OnRemove(Hex hex)
        {
            int r;
            if (m_Orientation.Equals(HexLayout.Pointy))
            {
                r = hex.r;
            }
            else
            {
                r = hex.q;
            }

            if (SegmentLineList.ContainsKey(r))
            {
                SegmentLineList[r].Remove(hex);
            }
        }

        /// <summary>
        /// Returns the map's own list for the row backCount rows below the window start, clamped at
        /// 0, so changes to it change the map. A row with no entry gives a fresh empty list.
        /// </summary>
        public override List<Hex> GetAnchors(int backCount)
        {
            int segmentStart = SegmentStart - backCount;
            if (segmentStart < 0)
            {
                segmentStart = 0;
            }

            if (SegmentLineList.ContainsKey(segmentStart))
            {
                return SegmentLineList[segmentStart];
            }
            else
            {
                return new List<Hex>();
            }
        }

        public List<Hex> GetDisconnected()
        {
            int backCount = 10;
            List<Hex> anchors = GetAnchors(backCount);

            Dictionary<long, Hex> connected = new Dictionary<long, Hex>();
            for (int i = 0; i < anchors.Count; i++)
            {
                GetContected(anchors[i], connected, backCount);
            }

            // This uses the same backCount as the anchors, so the scan begins at the row where the
            // fill started.
            int segmentStart = SegmentStart - backCount;
            if (segmentStart < 0)
            {
                segmentStart = 0;
            }

            List<Hex> result = new List<Hex>();
            // Rows above SegmentEnd are not scanned, so hexes there are never reported.
            for (int i = segmentStart; i <= SegmentEnd; i++)
            {
                if (SegmentLineList.ContainsKey(i))
                {
                    List<Hex> list = SegmentLineList[i];
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (!connected.ContainsKey(list[j].ID))
                        {
                            result.Add(list[j]);
                        }
                    }

                }

            }

            return result;
        }

        /// <summary>
        /// Depth-first fill in which connected also serves as the visited set, so each hex is
        /// expanded once. The anchor itself is recorded even if it holds no item.
        /// </summary>
        private void GetContected(Hex hex, Dictionary<long, Hex> connected, int backCount)
        {
            if (!connected.ContainsKey(hex.ID))
            {
                connected.Add(hex.ID, hex);
            }
            else
            {
                return;
            }

            Dictionary<long, Hex> neighbours = GetNeighbours(hex);

            // The fill never descends below the anchor row.
            int segmentStart = SegmentStart - backCount;
            if (segmentStart < 0)
            {
                segmentStart = 0;
            }

            foreach (KeyValuePair<long, Hex> neighbour in neighbours)
            {
                // Compares the row key (r for pointy, q otherwise) against a row index, matching
                // OnAdd. Recursion depth grows with the size of the connected region.
                if (neighbour.Value.Item != null && (m_Orientation.Equals(HexLayout.Pointy) ? neighbour.Value.r : neighbour.Value.q) >= segmentStart)
                {
                    GetContected(neighbour.Value, connected, backCount);
                }
            }
        }

        /// <summary>
        /// Checks the six direction indexes with Hex.Neighbor and keeps the stored HexMap entries,
        /// so Item reflects the map. Edge hexes get fewer neighbours.
        /// </summary>
        public Dictionary<long, Hex> GetNeighbours(Hex hex)
        {
            Dictionary<long, Hex> neigbr = new Dictionary<long, Hex>();
            for (int i = 0; i < 6; i++)
            {
                Hex n = Hex.Neighbor(hex, i);
                if (HexMap.ContainsKey(n.ID))
                {
                    neigbr.Add(n.ID, HexMap[n.ID]);
                }

            }

            return neigbr;
        }
    }
}
