/*
 * Adapts an enemy with physics to IHittable: damage goes to the base TakeDamage and is reported
 * back from isAlive, while bounces, pushes and stops are forwarded to physics2D. Its physics data
 * hooks keep no state of their own, and resetting only returns it to its idle clip.
 */
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A heavy character that stands still: it falls, can be pushed and bounced (Jujujump pushes it), and
    /// takes damage like the other enemies.
    /// </summary>
    public class TestNorrisChuck : TestEnemyWithPhysics, IHittable
    {
        //**************************************************
        // METHODS
        //**************************************************

        public override void InitializeInternalEnemyPhysicsData()
        {
        }

        public override void ResetInternalEnemyPhysicsData()
        {
            animator.PlayIdle();
        }

        public override void SaveInternalEnemyPhysicsData()
        {
        }

        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.NorrisChuck;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector3 GetCharacterPosition()
        {
            return transform.position;
        }

        public bool IsAlive()
        {
            return isAlive;
        }

        /// <summary>
        /// Reports only NotKilled or Killed, never Block, Immune or Prop, so a weapon hitting it
        /// plays the plain hit sound.
        /// </summary>
        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            TakeDamage(damage);
            return isAlive ? TestCharacterHitState.NotKilled : TestCharacterHitState.Killed;
        }

        public void FullDamage()
        {
            TakeDamage(maxHP);
        }

        public void Bounce()
        {
        }

        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
        {
            physics2D.QueueForce(forceDirection, forceValue, forceTimer, isOverrideVelocity);
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            // Push is a bounce with the default flags, so isOverrideVelocity is passed as true and
            // isResetBlink as false.
            Bounce(forceDirection, forceValue, forceTime);
        }

        public void Stun(float stunDuration)
        {
            // Movement is stopped before the stun begins, so the stun starts with no motion
            // carried over.
            StopAllMovement();
            GetStunned(stunDuration);
        }

        public void StopAllMovement()
        {
            physics2D.StopAllMovement();
        }
    }
}
