using System.Collections.Generic;

namespace Cynero.Utilities
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates), each order equally likely.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
