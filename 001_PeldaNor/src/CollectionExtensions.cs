using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Find on any sequence: the first match, or default when none matches.
/// </summary>
public static class IEnumerableExtensions
{
    public static T Find<T>(this IEnumerable<T> source, Predicate<T> match)
    {
        foreach (var item in source)
        {
            if (match(item))
            {
                return item;
            }
        }
        return default(T);
    }

    public static IEnumerable<T> Filter<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        return source.Where(predicate);
    }

    public static IEnumerable<TResult> Map<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
    {
        return source.Select(selector);
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }

    /// <summary>
    /// Also hands the item's index to the action.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
    {
        int index = 0;
        foreach (var item in source)
        {
            action(item, index++);
        }
    }
}

public static class ListExtensions
{
    /// <summary>
    /// The element itself when the list holds it, else default.
    /// </summary>
    public static T Find<T>(this List<T> list, T item)
    {
        return list.Contains(item) ? item : default(T);
    }

    /// <summary>
    /// Folds the list from the first element; the reducer gets each element, the value so far
    /// and the element's index.
    /// </summary>
    public static TResult Reduce<T, TResult>(this List<T> list, Func<T, TResult, int, TResult> reducer, TResult initial)
    {
        TResult result = initial;
        for (int i = 0; i < list.Count; i++)
        {
            result = reducer(list[i], result, i);
        }
        return result;
    }

    /// <summary>
    /// Fisher-Yates in place, on UnityEngine.Random (so Random.InitState repeats the order).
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

public static class ArrayExtensions
{
    public static T[] WithoutNull<T>(this T[] array) where T : class
    {
        return array.Where(item => item != null).ToArray();
    }
}
