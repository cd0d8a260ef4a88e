/*
 * Implements a hole that spawns a mole once when its vision trigger fires. The spawn coroutine
 * plays the Hidden and then FacingUp animations, instantiates a mole at the spawn point, and sends
 * it toward the final position with the player who entered the trigger. `isActive` is latched
 * false as the coroutine starts, so later triggers are ignored until `ResetState`. `ResetState`
 * destroys any mole, stops a pending spawn, and goes back to the Hole animation. `Initialize`
 * subscribes to the trigger, so it should be called once per hole.
 */
using ObveRio.Creator;
using System.Collections;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWakaMoleHole : SGMonoBehaviour, IResettable
    {
        [SerializeField]
        private OnTrigger2DAction visionFieldTrigger;
        [SerializeField]
        private TestWakaMole wakaMolePrefab;
        [SerializeField]
        private SpriteAnimator animator;
        [SerializeField]
        private Transform moleSpawnPosition;
        [SerializeField]
        private Transform moleFinalPosition;
        [SerializeField]
        private float moleWakeUpTime;

        private bool isActive;
        private TestWakaMole wakaMole;
        private Coroutine moleSpawnCoroutine;

        public void Initialize()
        {
            // The state is reset before subscribing, so the hole starts active with no mole.
            ResetState();
            visionFieldTrigger.OnTriggerEnter += SpawnMole;
        }

        public void ResetState()
        {
            isActive = true;
            if (wakaMole != null)
            {
                wakaMole.StopTween();
                Destroy(wakaMole.gameObject);
                wakaMole = null;
            }
            // Stopping the coroutine keeps a mole from appearing after a reset that happens
            // mid-animation.
            if (moleSpawnCoroutine != null)
            {
                StopCoroutine(moleSpawnCoroutine);
                moleSpawnCoroutine = null;
            }
            animator.Play("Hole");
        }

        public void SaveState()
        {
            
        }

        public void ActivateState()
        {
            
        }

        public void SpawnMole()
        {
            if (!isActive)
            {
                return;
            }
            moleSpawnCoroutine = StartCoroutine(SpawnMoleAnimation());
        }

        private IEnumerator SpawnMoleAnimation()
        {
            // The player is read before the first yield, while `ObjectCollider` still holds the
            // collider that fired the trigger.
            Player player = visionFieldTrigger.ObjectCollider.GetComponentInParent<Player>();

            // Cleared at once so triggers during the animations cannot start a second spawn.
            isActive = false;
            animator.PlayOnce("Hidden");
            // Each wait lasts exactly as long as the clip just started, so the next clip follows
            // without overlap.
            yield return new WaitForSeconds(animator.GetAnimationDuration("Hidden"));

            animator.PlayOnce("FacingUp");
            yield return new WaitForSeconds(animator.GetAnimationDuration("FacingUp"));

            GameMaster.Instance.AudioManager.PlayWakaMoleSpawnSound(moleSpawnPosition);
            // The mole is created with this hole's game object and the spawn point's local
            // position.
            wakaMole = TestWakaMole.Instantiate(wakaMolePrefab, gameObject, moleSpawnPosition.localPosition, Quaternion.identity);
            wakaMole.Initialize();
            wakaMole.ActivateState();
            wakaMole.WakeUpToPosition(moleFinalPosition.position, moleWakeUpTime, player);

            animator.Play("Hole");
        }
    }
}
