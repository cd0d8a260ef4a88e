// Stand-in for Gamelogic.Extensions.VectorExtensions (Gamelogic Extensions asset): component-wise vector helpers.
using UnityEngine;

namespace Gamelogic.Extensions
{
    public static class VectorExtensions
    {
        public static Vector2 HadamardDiv(this Vector2 vector, Vector2 divisor)
        {
            return new Vector2(vector.x / divisor.x, vector.y / divisor.y);
        }

        public static Vector2 HadamardMul(this Vector2 vector, Vector2 factor)
        {
            return new Vector2(vector.x * factor.x, vector.y * factor.y);
        }

        public static Vector3 HadamardMul(this Vector3 vector, Vector3 factor)
        {
            return new Vector3(vector.x * factor.x, vector.y * factor.y, vector.z * factor.z);
        }

        // Counter-clockwise quarter turn.
        public static Vector2 Rotate90(this Vector2 vector)
        {
            return new Vector2(-vector.y, vector.x);
        }

        // Clockwise quarter turn.
        public static Vector2 Rotate270(this Vector2 vector)
        {
            return new Vector2(vector.y, -vector.x);
        }

        public static Vector2 To2DXY(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }

        public static Vector3 To3DXY(this Vector2 vector)
        {
            return new Vector3(vector.x, vector.y, 0f);
        }

        public static Vector2 WithX(this Vector2 vector, float x)
        {
            return new Vector2(x, vector.y);
        }

        public static Vector3 WithX(this Vector3 vector, float x)
        {
            return new Vector3(x, vector.y, vector.z);
        }

        public static Vector2 WithY(this Vector2 vector, float y)
        {
            return new Vector2(vector.x, y);
        }

        public static Vector3 WithY(this Vector3 vector, float y)
        {
            return new Vector3(vector.x, y, vector.z);
        }

        public static Vector3 WithZ(this Vector3 vector, float z)
        {
            return new Vector3(vector.x, vector.y, z);
        }

        public static Vector2 WithIncX(this Vector2 vector, float increment)
        {
            return new Vector2(vector.x + increment, vector.y);
        }

        public static Vector3 WithIncX(this Vector3 vector, float increment)
        {
            return new Vector3(vector.x + increment, vector.y, vector.z);
        }

        public static Vector2 WithIncY(this Vector2 vector, float increment)
        {
            return new Vector2(vector.x, vector.y + increment);
        }

        public static Vector3 WithIncY(this Vector3 vector, float increment)
        {
            return new Vector3(vector.x, vector.y + increment, vector.z);
        }
    }
}
