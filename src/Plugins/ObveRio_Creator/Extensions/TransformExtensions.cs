using UnityEngine;

namespace ObveRio.Creator.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Moves the transform to the x and y of the given position, keeping its own z.
        /// </summary>
        public static void SetXY(this Transform transform, Vector3 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }
    }
}
