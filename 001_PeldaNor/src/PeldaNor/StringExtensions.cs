using System.Linq;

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
    }
}
