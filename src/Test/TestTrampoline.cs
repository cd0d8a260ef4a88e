/*
 * Acts as a trampoline. It bounces any IHittable whose collider is on a detected layer and whose
 * character type falls within detectCharacters, using the configured direction, force and timer.
 * When isAlwaysSpinJump is set, a player is switched to a spin jump first. It then plays Pressed
 * once, returns to Idle and plays the bounce sound.
 */
using Gamelogic.Extensions;
using UnityEngine;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestTrampoline : SGMonoBehaviour
    {
        [SerializeField] private LayerMask detectLayerMask;
        [SerializeField] [InspectorFlags] private CharacterTypes detectCharacters;
        [SerializeField] private float forceValue;
        [SerializeField] private Vector2 bounceDirection;
        [SerializeField] private float jumpTimer;
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private bool isAlwaysSpinJump;
        [Header("Audio Point")]
        [SerializeField] private Transform audioPoint;

        void Start()
        {
            this.animator.Play("Idle");
        }

        void OnTriggerEnter2D(Collider2D collider)
        {
            // The layer's bit must be set in the mask; layer 8, for instance, tests bit 1<<8 =
            // 256.
            if ((this.detectLayerMask.value & (1 << collider.gameObject.layer)) == 0) return;
            
            IHittable hittable = collider.GetComponentInParent<IHittable>();

            if (hittable == null) return;
            
            L.Method(this.detectCharacters & hittable.GetCharacterType());
            
            // AND-ing with detectCharacters must leave the type unchanged, so every flag of the
            // character's type has to be selected.
            if (hittable.GetCharacterType() != (this.detectCharacters & hittable.GetCharacterType()))
            {
                return;
            }
            
            // Reads the collider's parent, so the collider is expected to have one.
            L.Method(collider.transform.parent.gameObject.name);

            if (this.isAlwaysSpinJump && hittable.GetCharacterType() == CharacterTypes.Player)
            {
                // Player is fetched separately from hittable, from the same collider's parents.
                collider.GetComponentInParent<Player>().ChangeToSpinJump();
            }
            
            hittable.Bounce(this.bounceDirection, this.forceValue, this.jumpTimer, true, true);
            
            this.animator.PlayOnce("Pressed", () =>
            {
                this.animator.Play("Idle");
            }, true);
            
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayTrampolineBounceSound(audioPoint);
        }
    }
}
