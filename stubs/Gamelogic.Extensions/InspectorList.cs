// Stand-in for Gamelogic.Extensions.InspectorList<T> (Gamelogic Extensions asset): a serialized list the game enumerates.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gamelogic.Extensions
{
    [Serializable]
    public class InspectorList<T> : IEnumerable<T>
    {
        [SerializeField] private List<T> values = new List<T>();

        /// <summary>
        /// This stub only enumerates; the library's class is a full list with a count, an indexer
        /// and Add.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
