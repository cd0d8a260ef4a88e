/*
 * Returns a random element of a list.
 */
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace ObveRio.Creator.Extensions
{
    public static class ListExtensions
    {
        public static T GetRandom<T>(this IList<T> list)
        {
            // Integer Range excludes its maximum, giving 0 to Count-1; needs a non-empty list.
            return list[Random.Range(0, list.Count)];
        }
    }
}
