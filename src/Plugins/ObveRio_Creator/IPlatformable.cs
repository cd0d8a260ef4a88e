/*
 * Describes a 2D platform that objects attach to. Attach and Detach each take an onMove callback
 * of a Vector2, the platform and a flag, plus a GameObject, while DetachAll takes no arguments. It
 * also reports its collider, a distance to a character and a pixel-perfect flag.
 */
using System;
using UnityEngine;

namespace ObveRio.Creator {
    public interface IPlatformable {
        Collider2D GetCollider2D();
        void Attach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject);
        void Detach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject);
        void DetachAll();
        float GetDistanceToCharacter(Vector3 characterPosition, Collider2D characterCollider);
        bool GetPixelPerfectStatus();
        GameObject GetGameObject();
    }
}
