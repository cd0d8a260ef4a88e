using UnityEngine;

namespace CustomBezierCurve
{
    /// <summary>
    /// An anchor point of a PixelPerfectBezierCurve: its transform's position, with two handles given as offsets
    /// in the point's local space (handle1 shapes the curve coming in, handle2 the curve going out).
    /// </summary>
    public class BezierPoint : MonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [SerializeField] private Vector3 handle1;
        [SerializeField] private Vector3 handle2;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public Vector3 GlobalHandle1 => transform.TransformPoint(handle1);
        public Vector3 GlobalHandle2 => transform.TransformPoint(handle2);
    }
}
