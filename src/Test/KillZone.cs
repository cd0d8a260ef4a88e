/*
 * Calls L.Method with "PlayerDies" whenever a collider tagged "Player" enters this object's
 * trigger, which the required pixel-perfect box collider provides.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    [RequireComponent(typeof(PixelPerfectBoxCollider2D))]
    public class KillZone : SGMonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider.gameObject.CompareTag("Player"))
            {
                KillPlayer();
            }
        }

        private void KillPlayer()
        {
            L.Method("PlayerDies");
        }
    }
}
