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
    }
}
