/*
 * Keeps per-row color tallies on top of the row bucketing of SegmentedHexMap. Each added or
 * removed hex is filed under its row key, and when it holds a ColoredBubble the counter for the
 * matching palette index in that row is raised or lowered. The palette given to the constructor
 * fixes which index each color counts under, so the tallies balance only if add and remove see the
 * same bubble color.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PeldaNor
{
    public class ColoredSegmentedHexMap : SegmentedHexMap
    {
        /// <summary>
        /// Row key to counts indexed like the palette; two red bubbles in row 3, with red at
        /// palette index 1, give SegmentColorList[3][1] == 2.
        /// </summary>
        public Dictionary<int, List<int>> SegmentColorList { get; private set; }

        private List<Color> m_ColorList;

        public ColoredSegmentedHexMap(Orientation orientation, int numSegmentsScreen, List<Color> colorList) : base(orientation, numSegmentsScreen)
        {
            SegmentColorList = new Dictionary<int, List<int>>();
            m_ColorList = colorList;
        }

        protected override void OnAdd(Hex hex)
        {
            int r;
            // The row key is r for pointy layouts and q otherwise, the same rule the base class
            // uses, so both dictionaries share keys.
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

            if (hex.Item != null && hex.Item is ColoredBubble)
            {
                ColoredBubble bubble = hex.Item as ColoredBubble;
                if (!SegmentColorList.ContainsKey(r))
                {
                    // A row's tally starts as four zero counters the first time a colored bubble
                    // lands in it.
                    SegmentColorList.Add(r, new List<int>(new int[4]));
                }

                for (int i = 0; i < m_ColorList.Count; i++)
                {
                    // A bubble whose color is not in the palette changes no counter.
                    if (m_ColorList[i].Equals(bubble.Color))
                    {
                        SegmentColorList[r][i]++;
                    }
                }
            }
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

            if (hex.Item != null && hex.Item is ColoredBubble)
            {
                // Rows with no tally entry are skipped, so removing a bubble that was never
                // counted leaves the tallies unchanged.
                if (SegmentColorList.ContainsKey(r))
                {
                    ColoredBubble bubble = hex.Item as ColoredBubble;
                    for (int i = 0; i < m_ColorList.Count; i++)
                    {
                        if (m_ColorList[i].Equals(bubble.Color))
                        {
                            SegmentColorList[r][i]--;
                        }
                    }
                }
            }
        }
    }
}
