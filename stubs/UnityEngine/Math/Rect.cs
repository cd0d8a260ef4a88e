// Stand-in for UnityEngine.Rect (Unity engine): an axis-aligned 2D rectangle.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
        {
        }

        public Vector2 size
        {
            get { return new Vector2(width, height); }
            set
            {
                width = value.x;
                height = value.y;
            }
        }

        public Vector2 center
        {
            get { return new Vector2(x + width / 2f, y + height / 2f); }
        }

        /// <summary>
        /// Read-only here; Unity's xMin, xMax, yMin, yMax and center also have setters, and setting
        /// xMin moves the left edge while keeping xMax.
        /// </summary>
        public float xMin
        {
            get { return x; }
        }

        public float xMax
        {
            get { return x + width; }
        }

        public float yMin
        {
            get { return y; }
        }

        public float yMax
        {
            get { return y + height; }
        }

        public override string ToString()
        {
            NumberFormatInfo invariant = CultureInfo.InvariantCulture.NumberFormat;
            return "(x:" + x.ToString("F2", invariant) + ", y:" + y.ToString("F2", invariant) + ", width:" + width.ToString("F2", invariant) + ", height:" + height.ToString("F2", invariant) + ")";
        }
    }
}
