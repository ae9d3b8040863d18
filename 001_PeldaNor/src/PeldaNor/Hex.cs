using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// One cell of the bubble grid in axial coordinates (q, r; s = -q - r), with the item bound to it.
    /// ID packs q and r into one key, so equal coordinates always give the same ID.
    /// </summary>
    public class Hex
    {
        public readonly int q;
        public readonly int r;

        public int s
        {
            get { return -q - r; }
        }

        public long ID { get; private set; }

        public IBubblezorItem Item { get; set; }

        /// <summary>
        /// Axial steps to the six neighbours, in order around the cell.
        /// </summary>
        private static readonly int[,] Directions = { { 1, 0 }, { 1, -1 }, { 0, -1 }, { -1, 0 }, { -1, 1 }, { 0, 1 } };

        public Hex(int q, int r)
        {
            this.q = q;
            this.r = r;
            ID = HexToHash(q, r);
        }

        public static long HexToHash(int q, int r)
        {
            return ((long)q << 32) | (uint)r;
        }

        public static Hex HashToHex(long id)
        {
            return new Hex((int)(id >> 32), (int)(id & 0xFFFFFFFFL));
        }

        public static Hex Direction(int direction)
        {
            direction = ((direction % 6) + 6) % 6;
            return new Hex(Directions[direction, 0], Directions[direction, 1]);
        }

        public static Hex Neighbor(Hex hex, int direction)
        {
            Hex d = Direction(direction);
            return new Hex(hex.q + d.q, hex.r + d.r);
        }

        public static int Distance(Hex a, Hex b)
        {
            return (Mathf.Abs(a.q - b.q) + Mathf.Abs(a.r - b.r) + Mathf.Abs(a.s - b.s)) / 2;
        }

        public static bool AreNeighbors(int q1, int r1, int q2, int r2)
        {
            return Distance(new Hex(q1, r1), new Hex(q2, r2)) == 1;
        }

        /// <summary>
        /// Rounds fractional axial coordinates to the nearest cell, fixing the component with the
        /// largest rounding error so q + r + s stays zero.
        /// </summary>
        public static Hex Round(float fq, float fr)
        {
            float fs = -fq - fr;
            int rq = Mathf.RoundToInt(fq);
            int rr = Mathf.RoundToInt(fr);
            int rs = Mathf.RoundToInt(fs);
            float dq = Mathf.Abs(rq - fq);
            float dr = Mathf.Abs(rr - fr);
            float ds = Mathf.Abs(rs - fs);
            if (dq > dr && dq > ds)
            {
                rq = -rr - rs;
            }
            else if (dr > ds)
            {
                rr = -rq - rs;
            }
            return new Hex(rq, rr);
        }

        public List<Hex> Neighbors()
        {
            List<Hex> result = new List<Hex>();
            for (int i = 0; i < 6; i++)
            {
                result.Add(Neighbor(this, i));
            }
            return result;
        }

        public override string ToString()
        {
            return "Hex(" + q + ", " + r + ")";
        }
    }
}
