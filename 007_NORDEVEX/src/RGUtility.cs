using System.Collections.Generic;
using NORDEVEX;
using UnityEngine;

// Global helpers shared by the whole game.
public static class RGUtility
{
    // Up to count distinct entries of list in random order; list is left as it was.
    public static List<T> RandomPick<T>(this URandom uRandom, List<T> list, int count)
    {
        var pool = new List<T>(list);
        var result = new List<T>();
        for (var i = 0; i < count && pool.Count > 0; i++)
        {
            var index = uRandom.Next(0, pool.Count);
            result.Add(pool[index]);
            pool[index] = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
        }

        return result;
    }

    public static List<T> Pick<T>(this List<T> list, int count, URandom uRandom)
    {
        return RandomPick(uRandom, list, count);
    }

    public static void ClearChildren(this Transform transform, bool immediate = false)
    {
        for (var i = transform.childCount - 1; i >= 0; i--)
        {
            var child = transform.GetChild(i).gameObject;
            if (immediate) Object.DestroyImmediate(child);
            else Object.Destroy(child);
        }
    }

    public static Vector3Int ToRounded(this Vector3 vector)
    {
        return Vector3Int.RoundToInt(vector);
    }
}
