/*
 * Runs the end-of-stage cinematic once the player enters the trigger. ActivateCinematic finds the
 * Player above the colliding object, caches it and its transform, switches it to cinematic state
 * and starts the EndCinematic coroutine. The coroutine steers the player with synthetic input: it
 * walks right to the jump point, jumps, walks on to the end point, then shows the pedestal
 * particles and removes the mask and weapon. It then zeroes gravity, lifts the player to a target
 * height, moves it along a Bezier curve, marks the stage finished and shows the credits screen
 * after a delay.
 */
using System.Collections;
using DigitalRuby.Tween;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Script to trigger the player end cinematic when finishing a stage.
    /// </summary>
    public class TestStageEndCinematic : SGMonoBehaviour
    {   
        #region Inspector variables

        /// <summary>
        /// Start subscribes to this trigger, and ActivateCinematic reads its ObjectCollider to
        /// locate the player.
        /// </summary>
        [SerializeField] private OnTrigger2DAction trigger;
        [SerializeField] private SpriteAnimator pedestalParticles;
        [SerializeField] private float dustAnimationDurationScale;
        [Header("Walk In")]
        [SerializeField] private Transform jumpPosition;
        [SerializeField] private Transform walkEndPosition;
        [SerializeField] private float jumpForce;
        [SerializeField] private float jumpTime;
        /// <summary>
        /// This delay runs after the particles start and before the mask is removed.
        /// </summary>
        [SerializeField] private float waitMaskChangeTime;
        [SerializeField] private float waitMoveUpTime;
        [Header("Move Up")]
        [SerializeField] private CustomBezierCurve.PixelPerfectBezierCurve bezierCurve;
        [SerializeField] private Transform moveUpPosition;
        [SerializeField] private float moveUpSpeedScale;
        [SerializeField] private float finalMovementTime;
        [SerializeField] private float waitForFinalMovementTime;

        /// <summary>
        /// This delay runs after the tween completes and before ShowNextScene.
        /// </summary>
        [SerializeField] private float changeToStageSelectTime;

        #endregion

        #region Members
        
        private Player player;

        private Transform playerTransform;
        
        #endregion

        #region Unity methods

        /// <summary>
        /// The particles stay hidden until the cinematic reaches the pedestal.
        /// </summary>
        private void Start()
        {
            trigger.OnTriggerEnter += ActivateCinematic;
            pedestalParticles.VisualSpriteAnimatorImplementation.Hide();
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// Each trigger entry overwrites the cached player and starts another coroutine.
        /// </summary>
        private void ActivateCinematic()
        {
            // If no Player exists on the collider's object or its parents, the next line throws.
            player = trigger.ObjectCollider.GetComponentInParent<Player>();
            playerTransform = player.transform;
            
            player.ChangeStateToCinematic();

            StartCoroutine(EndCinematic());
        }

        private IEnumerator EndCinematic()
        {
            //Move to position to jump
            while (playerTransform.position.x < jumpPosition.position.x)
            {
                // Input is resent every physics step, and waiting for FixedUpdate keeps the
                // position check in step with movement.
                player.ExternalInput(1, 0);
                yield return new WaitForFixedUpdate();
            }
            
            //Jump
            player.JumpWithForceAndAxis(0, jumpForce, jumpTime);
            
            //Move to final position
            while (playerTransform.position.x < walkEndPosition.position.x)
            {
                player.ExternalInput(1, 0);
                yield return new WaitForFixedUpdate();
            }
            
            // Zero input stops the walk before the pedestal sequence.
            player.ExternalInput(0, 0);
            
            pedestalParticles.VisualSpriteAnimatorImplementation.Show();
            pedestalParticles.Play("Idle");
            yield return new WaitForSeconds(waitMaskChangeTime);
            player.UnequipMask();
            player.PlayerStatus.HideWeapon();
            player.ChangeStateToCinematic();
            // With gravity at zero, the (0, 1) input below can lift the player without it falling
            // back.
            player.PlayerMovement.PixelPhysics2D.GravityScale = 0;
            player.PlayerMovement.PixelPhysics2D.DisableRaycasts();
            
            yield return new WaitForSeconds(waitMoveUpTime);
            
            // The scale changes the speed of the vertical climb that follows.
            player.PlayerMovement.SetMovementSpeedScale(moveUpSpeedScale);
            
            player.Animator.PlayEndTowerLoop();
            //Move up
            while (playerTransform.position.y < moveUpPosition.position.y)
            {
                // The climb repeats until y reaches the target, checking once per physics step.
                player.ExternalInput(0, 1);
                yield return new WaitForFixedUpdate();
            }
            
            player.ExternalInput(0, 0);
            player.Animator.PlayEndTower();
            
            yield return new WaitForSeconds(waitForFinalMovementTime);
            
            // The value goes from 0 to 1 over finalMovementTime with quadratic ease-in, so at half
            // the duration the progress is 0.25.
            TweenFactory.Tween(null, 0, 1, finalMovementTime, TweenScaleFunctions.QuadraticEaseIn, progress =>
            {
                // The position is set directly on every update, so the curve alone decides the
                // path.
                playerTransform.position = bezierCurve.GetPointAt(progress.CurrentProgress);
            }, complete =>
            {
                // The stage is marked finished before the scene change is scheduled.
                GlobalSingleton<PlayerDataManager>.Instance.UpdateCurrentStageLevelFinished();
                Invoke(ShowNextScene, changeToStageSelectTime);
            });
        }

        private void ShowNextScene()
        {
            // Despite the field name changeToStageSelectTime, this shows the credits screen.
            GameMaster.Instance.SceneScreensManager.ShowCreditsScreen();
        }

        #endregion
    }

}
