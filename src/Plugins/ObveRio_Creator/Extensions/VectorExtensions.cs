using System;
using UnityEngine;

namespace ObveRio.Creator.Extensions
{
    public static class VectorExtensions
    {
        //**************************************************
        // DIRECTIONS
        //**************************************************

        public enum Vector2Directions
        {
            Up,
            Down,
            Left,
            Right,
        }

        public static Vector2 GetDirection(this Vector2Directions direction)
        {
            switch (direction)
            {
                case Vector2Directions.Up:
                    return Vector2.up;
                case Vector2Directions.Down:
                    return Vector2.down;
                case Vector2Directions.Left:
                    return Vector2.left;
                case Vector2Directions.Right:
                    return Vector2.right;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        //**************************************************
        // VECTOR2
        //**************************************************

        public static Vector2 Abs(this Vector2 vector)
        {
            return new Vector2(Mathf.Abs(vector.x), Mathf.Abs(vector.y));
        }

        /// <summary>
        /// Unit vector in the same direction (zero for a zero vector).
        /// </summary>
        public static Vector2 Normalized(this Vector2 vector)
        {
            return vector.normalized;
        }

        /// <summary>
        /// Unit vector in the same direction with each component rounded to the given number of decimals.
        /// </summary>
        public static Vector2 Normalized(this Vector2 vector, int decimals)
        {
            return vector.normalized.Round(decimals);
        }

        public static Vector2 Round(this Vector2 vector, int decimals)
        {
            return new Vector2(Round(vector.x, decimals), Round(vector.y, decimals));
        }

        public static Vector2Int ToVector2Int(this Vector3 vector)
        {
            return new Vector2Int(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y));
        }

        public static Vector2 ToVector2(this Vector2Int vector)
        {
            return new Vector2(vector.x, vector.y);
        }

        //**************************************************
        // VECTOR3
        //**************************************************

        /// <summary>
        /// Unit vector in the same direction (zero for a zero vector).
        /// </summary>
        public static Vector3 Normalized(this Vector3 vector)
        {
            return vector.normalized;
        }

        /// <summary>
        /// Unit vector in the same direction with each component rounded to the given number of decimals.
        /// </summary>
        public static Vector3 Normalized(this Vector3 vector, int decimals)
        {
            var normalized = vector.normalized;
            return new Vector3(Round(normalized.x, decimals), Round(normalized.y, decimals), Round(normalized.z, decimals));
        }

        public static Vector3 ForEach(this Vector3 vector, Func<float, float> function)
        {
            return new Vector3(function(vector.x), function(vector.y), function(vector.z));
        }

        /// <summary>
        /// Component-wise remainder of the division by the modulus, never negative for a positive modulus (as SGMathf.Mod).
        /// </summary>
        public static Vector3 Module(this Vector3 vector, float modulus)
        {
            return vector.ForEach(value => SGMathf.Mod(value, modulus));
        }

        private static float Round(float value, int decimals)
        {
            return (float)Math.Round(value, decimals);
        }
    }
}
