/*
 * Static wrappers over UnityEngine.Random for coin flips, float ranges and int ranges with or
 * without the upper bound.
 */
using Random = UnityEngine.Random;

namespace ObveRio.Creator
{
    public static class SGRandom
    {
        //**************************************************
        // PROPERTIES
        //**************************************************

        public static float Value => Random.value;

        //**************************************************
        // METHODS
        //**************************************************

        public static bool Bool()
        {
            // Random.value lies in [0, 1], and values below 0.5 count as true.
            return Random.value < 0.5f;
        }

        public static float Range(float min, float max)
        {
            // The float overload can return min or max.
            return Random.Range(min, max);
        }

        /// <summary>
        /// Random int in [min, max): max is excluded, as in UnityEngine.Random.Range(int, int).
        /// </summary>
        public static int Range(int min, int max)
        {
            return Random.Range(min, max);
        }

        public static int RangeIntInclusive(int min, int max)
        {
            // max + 1 makes max reachable with the int overload: RangeIntInclusive(1, 6) draws
            // from Range(1, 7), giving one to six.
            return Random.Range(min, max + 1);
        }
    }
}
