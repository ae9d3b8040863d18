/*
 * Runs an action over each list item while tolerating removals that the action makes, so no
 * element gets skipped.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace FluxUnity
{
    public static class FluxExtensions
    {
        public static void ForEachRemovalSafe<T>(this List<T> list, Action<T> action) where T : class
        {
            for (int i = 0; i < list.Count; i++)
            {
                int prevCount = list.Count;
                T obj = list[i];
                action(obj);
                if (i >= list.Count) break;
                // If the list shrank and slot i now holds another item, step back so the increment
                // revisits index i.
                if (list.Count < prevCount && list[i] != obj) i--;
            }
        }
    }
}
