// Stand-in for UnityEngine.Bounds (Unity engine): an axis-aligned box given by centre and extents.
using System;

namespace UnityEngine
{
    /// <summary>
    /// This stub has only part of Unity's Bounds: Contains, Expand, SqrDistance, IntersectRay,
    /// Encapsulate for a point and the == and != operators are absent.
    /// </summary>
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 centerValue;
        private Vector3 extentsValue;

        public Bounds(Vector3 center, Vector3 size)
        {
            centerValue = center;
            extentsValue = size * 0.5f;
        }

        public Vector3 center
        {
            get { return centerValue; }
            set { centerValue = value; }
        }

        public Vector3 extents
        {
            get { return extentsValue; }
            set { extentsValue = value; }
        }

        public Vector3 size
        {
            get { return extentsValue * 2f; }
            set { extentsValue = value * 0.5f; }
        }

        public Vector3 min
        {
            get { return centerValue - extentsValue; }
            set { SetMinMax(value, max); }
        }

        public Vector3 max
        {
            get { return centerValue + extentsValue; }
            set { SetMinMax(min, value); }
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extentsValue = (max - min) * 0.5f;
            centerValue = min + extentsValue;
        }

        // Grows the box to include the other one.
        public void Encapsulate(Bounds bounds)
        {
            Vector3 currentMin = min;
            Vector3 currentMax = max;
            Vector3 otherMin = bounds.min;
            Vector3 otherMax = bounds.max;
            SetMinMax(
                new Vector3(Math.Min(currentMin.x, otherMin.x), Math.Min(currentMin.y, otherMin.y), Math.Min(currentMin.z, otherMin.z)),
                new Vector3(Math.Max(currentMax.x, otherMax.x), Math.Max(currentMax.y, otherMax.y), Math.Max(currentMax.z, otherMax.z)));
        }

        // Touching faces count as intersecting, as in Unity.
        public bool Intersects(Bounds bounds)
        {
            Vector3 boxMin = min;
            Vector3 boxMax = max;
            Vector3 otherMin = bounds.min;
            Vector3 otherMax = bounds.max;
            return boxMin.x <= otherMax.x && boxMax.x >= otherMin.x
                && boxMin.y <= otherMax.y && boxMax.y >= otherMin.y
                && boxMin.z <= otherMax.z && boxMax.z >= otherMin.z;
        }

        // The point itself when inside, otherwise the nearest point on the box.
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 boxMin = min;
            Vector3 boxMax = max;
            return new Vector3(
                Mathf.Clamp(point.x, boxMin.x, boxMax.x),
                Mathf.Clamp(point.y, boxMin.y, boxMax.y),
                Mathf.Clamp(point.z, boxMin.z, boxMax.z));
        }

        public bool Equals(Bounds other)
        {
            return centerValue.Equals(other.centerValue) && extentsValue.Equals(other.extentsValue);
        }

        public override bool Equals(object other)
        {
            return other is Bounds bounds && Equals(bounds);
        }

        public override int GetHashCode()
        {
            return centerValue.GetHashCode() ^ (extentsValue.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return "Center: " + centerValue + ", Extents: " + extentsValue;
        }
    }
}
