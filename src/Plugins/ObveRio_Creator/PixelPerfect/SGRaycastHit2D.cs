/*
 * Wraps a Unity 2D raycast hit so that callers read the collider, point, distance and normal
 * through one value, with the normal taken from an override once OverrideNormal has run. Because
 * this is a struct, OverrideNormal changes only the copy it is called on. A hit passed by value
 * and then overridden leaves the caller's copy as it was.
 */
using UnityEngine;

namespace ObveRio.Creator
{
    /// <summary>
    /// A RaycastHit2D whose normal can be overridden (round corners hit on their edge use the corner's normal).
    /// The default value is "no hit".
    /// </summary>
    public struct SGRaycastHit2D
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private readonly RaycastHit2D unityRaycastHit2D;
        /// <summary>
        /// Set only by OverrideNormal and never cleared again. The constructor starts it false.
        /// </summary>
        private bool isNormalOverridden;
        private Vector2 overriddenNormal;

        //**************************************************
        // CONSTRUCTORS
        //**************************************************

        public SGRaycastHit2D(RaycastHit2D unityRaycastHit2D)
        {
            this.unityRaycastHit2D = unityRaycastHit2D;
            isNormalOverridden = false;
            overriddenNormal = Vector2.zero;
        }

        //**************************************************
        // PROPERTIES
        //**************************************************

        public RaycastHit2D UnityRaycastHit2D => unityRaycastHit2D;
        public Collider2D Collider => unityRaycastHit2D.collider;
        public Transform Transform => unityRaycastHit2D.transform;
        /// <summary>
        /// Goes through the collider, so a no-hit gives null here.
        /// </summary>
        public GameObject GameObject => Collider != null ? Collider.gameObject : null;
        public Vector2 Point => unityRaycastHit2D.point;
        public float Distance => unityRaycastHit2D.distance;
        /// <summary>
        /// Once overridden, the override wins even though the Unity hit has its own normal.
        /// </summary>
        public Vector2 Normal => isNormalOverridden ? overriddenNormal : unityRaycastHit2D.normal;

        //**************************************************
        // METHODS
        //**************************************************

        public void OverrideNormal(Vector2 normal)
        {
            overriddenNormal = normal;
            isNormalOverridden = true;
        }

        /// <summary>
        /// Lets a hit be tested with if (hit). It is true only when a collider was hit, whatever
        /// normal has been overridden.
        /// </summary>
        public static implicit operator bool(SGRaycastHit2D hit)
        {
            return hit.Collider != null;
        }
    }
}
