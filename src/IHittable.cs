using UnityEngine;
namespace ObveRio.LinkedMask {
    public interface IHittable {
        CharacterTypes GetCharacterType();
        
        /// <summary>
        /// Get the gameObject of the Implementing script
        /// </summary>
        /// <returns></returns>
        GameObject GetGameObject();

        /// <summary>
        /// Gets the character center position. 
        /// This will usually be around the Center of the Sprite +- a set amount of pixels to find the "Center" of the character
        /// </summary>
        /// <returns></returns>
        Vector3 GetCharacterPosition();
        /// <summary>
        /// Checks if Character life is above 0
        /// </summary>
        /// <returns></returns>
        bool IsAlive();
        /// <summary>
        /// Give damage to the character. This will usually call TakeDamage(damage) as well as any other logic the character must do.
        /// </summary>
        /// <param name="damage">The damage taken. Hit (hp -= damage), Block (hp -= 0), Dead (do nothing) </param>
        /// <param name="attackerPosition">the position where the attack came from</param>
        /// <returns></returns>
        TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition);
        /// <summary>
        /// Gives the character damage equal to their maxHp.
        /// </summary>
        void FullDamage();
        /// <summary>
        /// Make the character bounce
        /// </summary>
        void Bounce();
        /// <summary>
        /// Optional argument values come from the static type at the call site. Calls made through
        /// IHittable always get false and true here, whatever defaults an implementer declares.
        /// </summary>
        void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true);
        /// <summary>
        /// Unlike Bounce, Push has no blink or velocity-override options, so every argument must be
        /// given.
        /// </summary>
        void Push (Vector2 forceDirection, float forceValue, float forceTime);
        void Stun(float stunDuration);
        /// <summary>
        /// Stops character from running
        /// </summary>
        void StopAllMovement();
    }
}
