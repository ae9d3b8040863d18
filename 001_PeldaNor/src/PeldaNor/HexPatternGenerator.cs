/*
 * Produces pattern entries that say which bubble type and color a hex should hold.
 * HexRandomPattern decides for each hex from its coordinates and random draws. HexBrushPattern
 * wraps the hex's pixel position into one brush-sized tile and yields an entry only where the
 * brush covers that point. Colors are drawn uniformly from the palette passed in, using Unity's
 * shared random generator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public struct HexPanternItem
    {
        public readonly Hex Hex;
        public readonly BubbleItemType Type;
        /// <summary>
        /// Both patterns here store the chosen Color in this field.
        /// </summary>
        public readonly object Parameters;

        public HexPanternItem(Hex hex, BubbleItemType type, object parameters)
        {
            Hex = hex;
            Type = type;
            Parameters = parameters;
        }
    }

    public class HexRandomPattern : IHexPattern
    {
        private List<Color> m_ColorList;

        public HexRandomPattern(List<Color> colorList)
        {
            m_ColorList = colorList;
        }

        /// <summary>
        /// Gives an entry for every hex. Positive q values 2, 12, 22 and so on become colored stars
        /// 4 times in 10, since Random.Range(0, 10) returns 0 to 9. All other hexes become plain
        /// colored bubbles.
        /// </summary>
        public HexPanternItem? Evaluate(Hex hex)
        {
            int randomColor = UnityEngine.Random.Range(0, m_ColorList.Count);
            Color color = m_ColorList[randomColor];

            BubbleItemType type;
            // The goal test runs first, so hex (2, 2) becomes the goal even though its q also
            // passes the star test.
            if (hex.q == hex.r && hex.r == 2)
            {
                type = BubbleItemType.GOAL;
            }
            else if (hex.q % 10 == 2 && UnityEngine.Random.Range(0, 10) < 4)
            {
                type = BubbleItemType.COLORED_STAR;
            }
            else
            {
                type = BubbleItemType.COLORED;
            }

            return new HexPanternItem(hex, type, color);
        }
    }

    public class HexBrushPattern : IHexPattern
    {
        private List<Color> m_ColorList;
        private HexBrush m_Brush;
        private HexLayout m_Layout;

        public HexBrushPattern(HexLayout layout, List<Color> colorList, HexBrush brush)
        {
            m_ColorList = colorList;
            m_Brush = brush;
            m_Layout = layout;
        }

        /// <summary>
        /// Returns null for hexes outside the brush, so callers must handle a missing entry.
        /// </summary>
        public HexPanternItem? Evaluate(Hex hex)
        {            
            Vector3 pixel = HexLayout.HexToPixel(m_Layout, hex);
            // The modulo repeats the brush shape across the map; with Size 4, a point at x = 9.5
            // is tested at 1.5.
            Vector2 pixel2 = new Vector2(pixel.x % m_Brush.Size, pixel.y % m_Brush.Size);
            if (m_Brush.Contains(pixel2))
            {
                int randomColor = UnityEngine.Random.Range(0, m_ColorList.Count);
                Color color = m_ColorList[randomColor];

                return new HexPanternItem(hex, BubbleItemType.BARRIER, color);        
            }

            return null;
        }

        /// <summary>
        /// For each hex the brush covers, this writes a COLORED_STAR entry into map.HexPatern,
        /// replacing any entry with the same ID. Entries for hexes outside the brush stay as they
        /// were.
        /// </summary>
        public List<HexPanternItem> GeneratePattern(IHexMap map)
        {
            List<HexPanternItem> result = new List<HexPanternItem>();

            foreach (var item in map.HexMap)
            {
                // The color is drawn before the brush test, so every hex uses up a random draw,
                // including the ones that are skipped.
                int randomColor = UnityEngine.Random.Range(0, m_ColorList.Count);
                Color color = m_ColorList[randomColor];

                BubbleItemType type;
                Vector3 pixel = HexLayout.HexToPixel(m_Layout, item.Value);
                Vector2 pixel2 = new Vector2(pixel.x % m_Brush.Size, pixel.y % m_Brush.Size);
                if (m_Brush.Contains(pixel2))
                {
                    type = BubbleItemType.COLORED_STAR;
                }
                else
                {
                    continue;
                }


                HexPanternItem hexPatternItem = new HexPanternItem(item.Value, type, color);
                if (map.HexPatern.ContainsKey(item.Value.ID))
                {
                    map.HexPatern[item.Value.ID] = hexPatternItem;
                }
                else
                {
                    map.HexPatern.Add(item.Value.ID, hexPatternItem);
                }

            }

            return result;
        }
    }
}
