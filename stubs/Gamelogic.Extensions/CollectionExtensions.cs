// Stand-in for Gamelogic.Extensions.CollectionExtensions (Gamelogic Extensions asset): the collection helpers the game calls.
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Extensions
{
    public static class CollectionExtensions
    {
        public static IEnumerable<T> ButFirst<T>(this IEnumerable<T> source)
        {
            return source.Skip(1);
        }

        public static bool IsEmpty<T>(this ICollection<T> collection)
        {
            return collection.Count == 0;
        }

        // Shuffles the list in place, drawing from UnityEngine.Random, and returns it.
        public static IList<T> Shuffle<T>(this IList<T> list)
        {
            for (int index = list.Count - 1; index > 0; index--)
            {
                int other = UnityEngine.Random.Range(0, index + 1);
                T item = list[index];
                list[index] = list[other];
                list[other] = item;
            }
            return list;
        }
    }
}
