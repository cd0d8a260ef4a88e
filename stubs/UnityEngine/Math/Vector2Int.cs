// Stand-in for UnityEngine.Vector2Int (Unity engine): plain integer 2D vector.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        private int xValue;
        private int yValue;

        public Vector2Int(int x, int y)
        {
            xValue = x;
            yValue = y;
        }

        public int x
        {
            get { return xValue; }
            set { xValue = value; }
        }

        public int y
        {
            get { return yValue; }
            set { yValue = value; }
        }

        /// <summary>
        /// This stub's only operators are equality and the Vector2 conversion; Unity's Vector2Int
        /// also has +, - and * for adding, subtracting and scaling.
        /// </summary>
        public static implicit operator Vector2(Vector2Int v)
        {
            return new Vector2(v.x, v.y);
        }

        public static bool operator ==(Vector2Int a, Vector2Int b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2Int a, Vector2Int b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2Int other)
        {
            return this == other;
        }

        public override bool Equals(object other)
        {
            return other is Vector2Int vector && this == vector;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return "(" + x.ToString(CultureInfo.InvariantCulture) + ", " + y.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
