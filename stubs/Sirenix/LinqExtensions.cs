// Stand-in for Sirenix.Utilities.LinqExtensions (Odin Inspector): the collection extensions the game calls.
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        // Runs the action on every item at once and returns the source.
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
            return source;
        }

        public static HashSet<T> AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> range)
        {
            foreach (var item in range) hashSet.Add(item);
            return hashSet;
        }
    }
}
