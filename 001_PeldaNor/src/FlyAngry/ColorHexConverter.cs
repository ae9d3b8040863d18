/*
 * Converts a Color32 to an "#RRGGBBAA" string and parses hex strings that may or may not start
 * with '#' and may or may not end with an alpha pair.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
    public class ColorHexConverter : MonoBehaviour
    {
        public static string ColorToHex(Color32 color)
        {
            // X2 gives two uppercase digits per channel, e.g. (255, 0, 16, 255) becomes
            // "#FF0010FF".
            string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
            return "#" + hex;
        }

        public static Color HexToColor(string hex)
        {

            int start = 0;
            if (hex[0] == '#')
            {
                start = 1;
            }

            byte r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);
            byte a = 255;

            // Alpha is read only when more than six characters follow the prefix, so "#FF0010"
            // stays fully opaque.
            if (hex.Length - start > 6)
            {
                a = byte.Parse(hex.Substring(start + 6, 2), System.Globalization.NumberStyles.HexNumber);
            }
            // Color32 converts implicitly to Color, mapping 0–255 onto 0–1.
            return new Color32(r, g, b, a);
        }
    }
}
