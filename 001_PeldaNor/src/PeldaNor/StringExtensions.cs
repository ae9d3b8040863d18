using System.Globalization;
using System.Linq;
using UnityEngine;

namespace PeldaNor
{
    public static class StringExtensions
    {
        /// <summary>
        /// The string without any whitespace characters, e.g. "Crazy Friends" gives "CrazyFriends".
        /// </summary>
        public static string RemoveWhitespace(this string value)
        {
            return new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    
        /// <summary>
        /// The colour of a hex code "RRGGBB" or "RRGGBBAA", with or without '#'; e.g. "FF8000"
        /// gives orange. A code that does not parse gives white.
        /// </summary>
        public static Color HexToColor(this string hex)
        {
            hex = (hex ?? string.Empty).Trim().TrimStart('#');
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return Color.white;
            }
            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }
    }
}
