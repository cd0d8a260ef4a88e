// Stand-in for UnityEngine.Color (Unity engine): an RGBA value, nothing is drawn.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black
        {
            get { return new Color(0f, 0f, 0f, 1f); }
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f, 1f); }
        }

        public static Color red
        {
            get { return new Color(1f, 0f, 0f, 1f); }
        }

        public static Color cyan
        {
            get { return new Color(0f, 1f, 1f, 1f); }
        }

        public bool Equals(Color other)
        {
            // Compares with ==, so a NaN component makes a colour unequal to itself here; Unity's
            // Equals compares each component with float.Equals, where NaN equals NaN.
            return r == other.r && g == other.g && b == other.b && a == other.a;
        }

        public override bool Equals(object other)
        {
            return other is Color color && Equals(color);
        }

        public override int GetHashCode()
        {
            return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            NumberFormatInfo invariant = CultureInfo.InvariantCulture.NumberFormat;
            return "RGBA(" + r.ToString("F3", invariant) + ", " + g.ToString("F3", invariant) + ", " + b.ToString("F3", invariant) + ", " + a.ToString("F3", invariant) + ")";
        }
    }
}
