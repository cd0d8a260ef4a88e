using UnityEngine;

namespace ObveRio.Creator
{
    public static class SGMathf
    {
        //**************************************************
        // METHODS
        //**************************************************

        /// <summary>
        /// Whether the value lies between min and max; exclusive leaves the bounds out (an inclination, strictly between
        /// flat and vertical, is not a floor or a wall).
        /// </summary>
        public static bool IsInRange(float value, float min, float max, bool exclusive)
        {
            return exclusive ? value > min && value < max : value >= min && value <= max;
        }

        public static bool IsNonNegative(float value)
        {
            return value >= 0;
        }

        public static bool IsPair(int value)
        {
            return value % 2 == 0;
        }

        /// <summary>
        /// Wraps the value into [min, max] (both inclusive): max + 1 becomes min and min - 1 becomes max.
        /// </summary>
        public static int Loop(int value, int min, int max)
        {
            if (max <= min)
            {
                return min;
            }

            var rangeLength = max - min + 1;
            var offset = (value - min) % rangeLength;

            return min + (offset < 0 ? offset + rangeLength : offset);
        }

        /// <summary>
        /// Remainder of value / modulus with the sign of the modulus (never negative for a positive modulus).
        /// </summary>
        public static float Mod(float value, float modulus)
        {
            return value - modulus * Mathf.Floor(value / modulus);
        }

        public static int Sign(float value)
        {
            return value > 0 ? 1 : value < 0 ? -1 : 0;
        }
    }
}
