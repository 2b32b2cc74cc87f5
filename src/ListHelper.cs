using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// List extensions.
/// </summary>
public static class ListHelper
{
    /// <summary>
    /// The last item, or the default value for an empty list.
    /// </summary>
    public static T GetLast<T>(this List<T> list)
    {
        return list.Count > 0 ? list[list.Count - 1] : default(T);
    }

    /// <summary>
    /// The item step places after item (before it for a negative step). Past either end, a looping
    /// list wraps around and an open one gives the default value. An item that is not in the list
    /// also gives the default value.
    /// </summary>
    public static T GetNext<T>(this List<T> list, T item, int step = 1, bool loop = false)
    {
        int index = list.IndexOf(item);
        if (index < 0)
        {
            return default(T);
        }

        return list.GetAtIndex(index + step, loop);
    }

    /// <summary>
    /// The item at index. With loop the index wraps around the list, so 4 in a list of 3 gives the
    /// second item and -1 the last; without it, an index outside the list gives the default value.
    /// </summary>
    public static T GetAtIndex<T>(this List<T> list, int index, bool loop)
    {
        if (list.Count == 0)
        {
            return default(T);
        }

        if (loop)
        {
            index = ((index % list.Count) + list.Count) % list.Count;
        }
        else if (index < 0 || index >= list.Count)
        {
            return default(T);
        }

        return list[index];
    }

    /// <summary>
    /// Adds item unless the list already holds it.
    /// </summary>
    public static void AddDistinct<T>(this List<T> list, T item)
    {
        if (!list.Contains(item))
        {
            list.Add(item);
        }
    }

    public static void AddRangeDistinct<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            list.AddDistinct(item);
        }
    }

    /// <summary>
    /// A random item, or the default value for an empty list.
    /// </summary>
    public static T GetRandom<T>(this List<T> list)
    {
        return list.Count > 0 ? list[Random.Range(0, list.Count)] : default(T);
    }
}
