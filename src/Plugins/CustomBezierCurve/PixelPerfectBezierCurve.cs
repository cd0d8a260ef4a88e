/*
 * Evaluates a chain of cubic Bézier segments, one between each pair of neighbouring anchors, at a
 * parameter t over the whole chain, and snaps the result to the screen pixel grid. Each call
 * measures every segment again by sampling, turns t into a distance along the chain, finds the
 * segment holding that distance and evaluates it there.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace CustomBezierCurve
{
    /// <summary>
    /// A piecewise cubic Bézier curve through its anchor points. t from 0 to 1 runs over the whole curve, each
    /// segment taking a share of t proportional to its approximate length; points come out on the screen pixel grid.
    /// </summary>
    public class PixelPerfectBezierCurve : MonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private const int SegmentLengthSamples = 10;

        /// <summary>
        /// The list order is the order along the curve; GetCurvePointAt expects at least one entry.
        /// </summary>
        [SerializeField] private List<BezierPoint> anchorPoints = new List<BezierPoint>();

        //**************************************************
        // METHODS
        //**************************************************

        public List<BezierPoint> GetAnchorPoints()
        {
            return anchorPoints;
        }

        public Vector3 GetPointAt(float t)
        {
            return ToScreenPixel(GetCurvePointAt(t));
        }

        private Vector3 GetCurvePointAt(float t)
        {
            // With a single anchor there are no segments, so its position is the whole curve.
            if (anchorPoints.Count == 1 || t <= 0)
            {
                return anchorPoints[0].transform.position;
            }

            var lastIndex = anchorPoints.Count - 1;

            if (t >= 1)
            {
                return anchorPoints[lastIndex].transform.position;
            }

            // n anchors give n-1 segments.
            var segmentLengths = new float[lastIndex];
            var totalLength = 0f;

            for (var i = 0; i < lastIndex; i++)
            {
                segmentLengths[i] = ApproximateLength(anchorPoints[i], anchorPoints[i + 1]);
                totalLength += segmentLengths[i];
            }

            // All anchors and handles sit in one place, so there is no length to share out.
            if (totalLength <= 0)
            {
                return anchorPoints[0].transform.position;
            }

            // E.g. segment lengths 3 and 1 (total 4) with t = 0.9 give distance 3.6: past the
            // first segment, 0.6 into the second, so segmentT = 0.6.
            var distance = t * totalLength;

            for (var i = 0; i < lastIndex; i++)
            {
                // The last-segment test catches a distance left just above the final length by
                // float rounding; Clamp01 then holds segmentT at 1.
                if (distance <= segmentLengths[i] || i == lastIndex - 1)
                {
                    // segmentT is the Bézier parameter, which is not spread evenly along the
                    // segment's length, so equal steps of t need not move equal distances.
                    var segmentT = segmentLengths[i] > 0 ? Mathf.Clamp01(distance / segmentLengths[i]) : 1f;
                    return GetSegmentPoint(anchorPoints[i], anchorPoints[i + 1], segmentT);
                }

                distance -= segmentLengths[i];
            }

            return anchorPoints[lastIndex].transform.position;
        }

        /// <summary>
        /// Cubic Bernstein form: from's outgoing handle and to's incoming handle pull the curve; t
        /// = 0 gives start and t = 1 gives end.
        /// </summary>
        private static Vector3 GetSegmentPoint(BezierPoint from, BezierPoint to, float t)
        {
            var start = from.transform.position;
            var startHandle = from.GlobalHandle2;
            var endHandle = to.GlobalHandle1;
            var end = to.transform.position;
            var u = 1f - t;

            return u * u * u * start +
                   3f * u * u * t * startHandle +
                   3f * u * t * t * endHandle +
                   t * t * t * end;
        }

        private static float ApproximateLength(BezierPoint from, BezierPoint to)
        {
            var length = 0f;
            var previousPoint = from.transform.position;

            // Sums 10 straight chords; a chord is never longer than its arc, so the result can
            // fall short of the true length.
            for (var sample = 1; sample <= SegmentLengthSamples; sample++)
            {
                var point = GetSegmentPoint(from, to, sample / (float)SegmentLengthSamples);
                length += Vector3.Distance(previousPoint, point);
                previousPoint = point;
            }

            return length;
        }

        private static Vector3 ToScreenPixel(Vector3 position)
        {
            var pixelPosition = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(position);
            // x and y come from the pixel-perfect conversion; z keeps the curve's world depth.
            return new Vector3(pixelPosition.x, pixelPosition.y, position.z);
        }
    }
}
