/*
 * A serializable int range in which both bounds count: GetRandomInclusive draws a value from it
 * and ToStringList writes each value as text.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace ObveRio.Creator
{
    [Serializable]
    public class MinMaxInt
    {
        //**************************************************
        // FIELDS
        //**************************************************

        public int min;
        public int max;

        //**************************************************
        // METHODS
        //**************************************************

        public int GetRandomInclusive()
        {
            // Unity's int Range leaves out its upper bound, so max + 1 makes max reachable: min 1,
            // max 3 draws from Range(1, 4).
            return Random.Range(min, max + 1);
        }

        public List<string> ToStringList()
        {
            var values = new List<string>();

            // The list is empty when min is above max.
            for (var value = min; value <= max; value++)
            {
                values.Add(value.ToString());
            }

            return values;
        }
    }
}
