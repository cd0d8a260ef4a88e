/*
 * Runs a scripted cutscene at an ancient door. When the player enters the trigger and next lands,
 * input is swallowed and the camera boundaries change. After the pan delay the player walks to an
 * entrance marker, jumps onto a pedestal, and on landing a timed chain of particle, symbol, pipe,
 * door and dust animations plays. The player then jumps off and walks to an exit marker, after
 * which gameplay input returns and a section change starts. The shared field movementTarget
 * decides what happens when a walk ends, so it must be set before each call to MovePlayer.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.ThirdPartyExtension;
using ObveRio.LinkedMask.InputConfiguration;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestAncientDoorEventController : SGMonoBehaviour
    {

        #region Inspector
        /// <summary>
        /// The player being scripted; its movement is stopped, driven by external input and made to
        /// jump during the event.
        /// </summary>
        [Header("Elements"), SerializeField] private Player player = null;
        /// <summary>
        /// Both boundary sets are applied together with true when the cutscene begins.
        /// </summary>
        [SerializeField] TestPixelPerfectCamera2DNumericBoundaries noTransitionNumericBoundaries = null;
        [SerializeField] TestPixelPerfectCamera2DNumericBoundaries numericBoundaries = null;
        /// <summary>
        /// Entering this trigger arms the cutscene; the actual setup waits for the player's next
        /// landing.
        /// </summary>
        [SerializeField] OnTrigger2DAction beginEventTrigger = null;
        [SerializeField] SpriteAnimator ancientDoor = null;
        [SerializeField] SpriteAnimator doorShell = null;
        /// <summary>
        /// Particles, symbol and the four dust animators start hidden in Start and are shown only
        /// when the door sequence reaches them.
        /// </summary>
        [SerializeField] SpriteAnimator pedestalParticles = null;
        [SerializeField] SpriteAnimator ancientDoorSymbol = null;
        [SerializeField] SpriteAnimator pipesGlow1 = null;
        [SerializeField] SpriteAnimator pipesGlow2 = null;
        [SerializeField] SpriteAnimator dustOriginA = null;
        [SerializeField] SpriteAnimator dustOriginB = null;
        [SerializeField] SpriteAnimator dustOriginC = null;
        [SerializeField] SpriteAnimator dustOriginD = null;
        [SerializeField] SectionChange sectionChange = null;
        /// <summary>
        /// Only the x position of these markers is used: a walk ends once the player's x is at or
        /// beyond the marker's x.
        /// </summary>
        [SerializeField] Transform playerMovementTargetEntrance = null;
        [SerializeField] Transform playerMovementTargetExit = null;
        [SerializeField] Transform audioPoint = null;

        /// <summary>
        /// Horizontal axis, force and force time passed to JumpWithForceAndAxis; both the entering
        /// and the exiting jump use the same three values.
        /// </summary>
        [Header("Configuration"), SerializeField] float pedestalJumpHorizontalAxis = 0.0f;
        [SerializeField] float pedestalJumpForce = 0.0f;
        [SerializeField] float pedestalJumpForceTime = 0.0f;
        /// <summary>
        /// Delays fed to TweenFactoryExtension.Delay, one before each stage of the cutscene; each
        /// delay counts from the end of the stage before it.
        /// </summary>
        [SerializeField] float waitTimeBeforeAproach = 0.0f;
        [SerializeField] float waitTimeBeforeEnterPedestalJump = 0.0f;
        [SerializeField] float waitTimeBeforeParticleAnimation = 0.0f;
        [SerializeField] float waitTimeBeforeSymbolAnimation = 0.0f;
        [SerializeField] float waitTimeBeforePipesAnimation = 0.0f;
        [SerializeField] float waitTimeBeforeDoorAnimation = 0.0f;
        [SerializeField] float waitTimeBeforeExitPedestalJump = 0.0f;
        [SerializeField] float waitTimeBeforeWalkingAway = 0.0f;
        /// <summary>
        /// Speed factor passed to the dust clips while the door opens and for their last play of
        /// Dust1/Dust2; the DustEnd clips always use 1.0.
        /// </summary>
        [SerializeField] float dustAnimationScale = 0.0f;
        [SerializeField] float cameraPanningTime = 0.0f;

        #endregion

        #region Local Declaration
        /// <summary>
        /// Walk destination shared by MovePlayer and CheckIfTargetReached; compared by reference to
        /// pick the pedestal jump (entrance) or EndEvent (exit), and a value matching neither makes
        /// the walk end with no follow-up.
        /// </summary>
        Transform movementTarget = null;
        #endregion

        #region MonoBehaviour
        void Start()
        {
            // Only arms the event; the heavy setup is deferred to PlayerSetupHandler.
            beginEventTrigger.OnTriggerEnter += BeginEventHandler;
            pedestalParticles.VisualSpriteAnimatorImplementation.Hide();
            ancientDoorSymbol.VisualSpriteAnimatorImplementation.Hide();
            dustOriginA.VisualSpriteAnimatorImplementation.Hide();
            dustOriginB.VisualSpriteAnimatorImplementation.Hide();
            dustOriginC.VisualSpriteAnimatorImplementation.Hide();
            dustOriginD.VisualSpriteAnimatorImplementation.Hide();
        }

      

        /// <summary>
        /// Setup is tied to OnGrounded rather than done on trigger entry, so movement is stopped
        /// only once the player is on the ground.
        /// </summary>
        void BeginEventHandler()
        {
            player.PlayerMovement.PixelPhysics2D.OnGrounded += PlayerSetupHandler;
        }

        void PlayerSetupHandler()
        {
            // An empty handler registered as a callback section consumes all input until EndEvent
            // removes the section.
            Action<InputData> action = (InputData inputData) =>
            {
                //Empty on purpose. Blocks any input.
            };

            // Switched to the Default input mode for the cutscene; EndEvent switches back to
            // GamePlay.
            GlobalSingleton<GameMaster>.Instance.InputController.ChangeInputGameMode(InputGameMode.Default.ToString());

            GlobalSingleton<GameMaster>.Instance.InputController.CreateCallbackSection(action);

            player.StopAllMovement();

            // Unsubscribes itself so later landings during the cutscene, such as the pedestal
            // jumps, do not run setup again.
            player.PlayerMovement.PixelPhysics2D.OnGrounded -= PlayerSetupHandler;

            PanAndPositionCamera();
        }

        /// <summary>
        /// The walk toward the pedestal starts only after cameraPanningTime has passed, and then
        /// waitTimeBeforeAproach more.
        /// </summary>
        void PanAndPositionCamera()
        {
            noTransitionNumericBoundaries.ApplyNumericBoundaries(true);
            numericBoundaries.ApplyNumericBoundaries(true);

            TweenFactoryExtension.Delay(null, cameraPanningTime, (completion) =>
            {
                DoPlayerApproachesPedestal();
            });
        }

        void DoPlayerApproachesPedestal()
        {
            TweenFactoryExtension.Delay(null, waitTimeBeforeAproach, (completion) =>
            {
                movementTarget = playerMovementTargetEntrance;
                MovePlayer();
            });
        }

        /// <summary>
        /// Clears any leftover motion first, then drives the player with external input (1.0, 0.0);
        /// the arrival check compares x only, so if the player already stands at or past the
        /// target's x the coroutine dispatches on its first step.
        /// </summary>
        void MovePlayer()
        {
            player.StopAllMovement();
            player.ExternalInput(1.0f, 0.0f);

            StartCoroutine(CheckIfTargetReached());
        }

        /// <summary>
        /// Polls once per frame. For example, with the player at x 3.2 and the target at x 5.0 it
        /// keeps yielding; once x reaches 5.0 or more it dispatches on which marker movementTarget
        /// holds.
        /// </summary>
        IEnumerator CheckIfTargetReached()
        {
            while (player.transform.position.x < movementTarget.position.x)
            {
                yield return null;
            }

            if (movementTarget == playerMovementTargetEntrance)
            {
                DoPlayerPedestalJump(true, waitTimeBeforeEnterPedestalJump);
            }
            else if (movementTarget == playerMovementTargetExit)
            {
                EndEvent();
            }
        }

        /// <summary>
        /// animateDoor is true only for the entering jump. It then subscribes AnimateDoor and
        /// StopAllMovement to the next landing; the exiting jump passes false, so its landing
        /// triggers nothing extra.
        /// </summary>
        void DoPlayerPedestalJump(bool animateDoor, float waitTime)
        {
            player.StopAllMovement(); 

            TweenFactoryExtension.Delay(null, waitTime, (completion) =>
            { 
                // The jump runs only after waitTime, so the StopAllMovement above holds the player
                // still during the wait.
                player.JumpWithForceAndAxis(pedestalJumpHorizontalAxis, pedestalJumpForce, pedestalJumpForceTime);

                if (animateDoor)
                {
                    player.PlayerMovement.PixelPhysics2D.OnGrounded += AnimateDoor;
                    player.PlayerMovement.PixelPhysics2D.OnGrounded += player.StopAllMovement;
                }
            });
        }

        /// <summary>
        /// Nests every stage in the completion callback of the one before, so the stages run
        /// strictly in order: particles, symbol, pipes, door with dust, then the exit jump and
        /// walk.
        /// </summary>
        void AnimateDoor()
        {
            // Both landing subscriptions are removed at once, so the door sequence runs a single
            // time.
            player.PlayerMovement.PixelPhysics2D.OnGrounded -= AnimateDoor;
            player.PlayerMovement.PixelPhysics2D.OnGrounded -= player.StopAllMovement;

            TweenFactoryExtension.Delay(null, waitTimeBeforeParticleAnimation, (completion) =>
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayAncientDoorParticlesSound(audioPoint);
                pedestalParticles.VisualSpriteAnimatorImplementation.Show();
                // Each effect plays its clip once, then loops the same clip from the callback.
                pedestalParticles.PlayOnce("Idle", () =>
                {

                    pedestalParticles.Play("Idle", null, true, 1.0f);

                    TweenFactoryExtension.Delay(null, waitTimeBeforeSymbolAnimation, (completion1) =>
                    {
                        GlobalSingleton<GameMaster>.Instance.AudioManager.PlayAncientDoorSymbolSound(audioPoint);
                        // The symbol is made visible only after its first Shine play completes,
                        // then loops Shine.
                        ancientDoorSymbol.PlayOnce("Shine", () =>
                        {
                            ancientDoorSymbol.VisualSpriteAnimatorImplementation.Show();
                            ancientDoorSymbol.Play("Shine", null, true, 1.0f);
                            
                            TweenFactoryExtension.Delay(null, waitTimeBeforePipesAnimation, (completion2) =>
                            {
                                pipesGlow1.Play("Glow1", null, true, 1.0f);
                                pipesGlow2.Play("Glow2", null, true, 1.0f);

                                TweenFactoryExtension.Delay(null, waitTimeBeforeDoorAnimation, (completion3) =>
                                {
                                    dustOriginA.VisualSpriteAnimatorImplementation.Show();
                                    dustOriginB.VisualSpriteAnimatorImplementation.Show();
                                    dustOriginC.VisualSpriteAnimatorImplementation.Show();
                                    dustOriginD.VisualSpriteAnimatorImplementation.Show();

                                    GlobalSingleton<GameMaster>.Instance.AudioManager.PlayAncientDoorOpeningSound(audioPoint);
                                    // The shell loops Opening while the door plays Open once; once
                                    // the door finishes, the shell is held on frame 0 of Opening.
                                    doorShell.Play("Opening", null, true, 1.0f);

                                    dustOriginA.Play("Dust1", null, true, dustAnimationScale);
                                    dustOriginB.Play("Dust1", null, true, dustAnimationScale);
                                    dustOriginC.Play("Dust2", null, true, dustAnimationScale);
                                    dustOriginD.Play("Dust2", null, true, dustAnimationScale);

                                    ancientDoor.PlayOnce("Open", () =>
                                    {
                                        doorShell.ShowFrameFromStart("Opening", 0);

                                        // The dust animators are hidden, then each plays its Dust
                                        // clip once more followed by its DustEnd clip, and is
                                        // hidden again when DustEnd completes.
                                        dustOriginA.VisualSpriteAnimatorImplementation.Hide();
                                        dustOriginB.VisualSpriteAnimatorImplementation.Hide();
                                        dustOriginC.VisualSpriteAnimatorImplementation.Hide();
                                        dustOriginD.VisualSpriteAnimatorImplementation.Hide();

                                        dustOriginA.PlayOnce("Dust1", () =>
                                        {
                                            dustOriginA.PlayOnce("DustEnd1", () =>
                                            {
                                                dustOriginA.VisualSpriteAnimatorImplementation.Hide();
                                            }, true, 1.0f);
                                        }, true, dustAnimationScale);

                                        dustOriginB.PlayOnce("Dust1", () =>
                                        {
                                            dustOriginB.PlayOnce("DustEnd1", () =>
                                            {
                                                dustOriginB.VisualSpriteAnimatorImplementation.Hide();
                                            }, true, 1.0f);
                                        }, true, dustAnimationScale);

                                        dustOriginC.PlayOnce("Dust2", () =>
                                        {
                                            dustOriginC.PlayOnce("DustEnd2", () =>
                                            {
                                                dustOriginC.VisualSpriteAnimatorImplementation.Hide();
                                            }, true, 1.0f);
                                        }, true, dustAnimationScale);

                                        dustOriginD.PlayOnce("Dust2", () =>
                                        {
                                            dustOriginD.PlayOnce("DustEnd2", () =>
                                            {
                                                dustOriginD.VisualSpriteAnimatorImplementation.Hide();
                                            }, true, 1.0f);
                                        }, true, dustAnimationScale);

                                        // The exit jump and the walk-away delay are started
                                        // together here, so walking begins
                                        // waitTimeBeforeWalkingAway after the door opens, counted
                                        // in parallel with the jump's own wait.
                                        DoPlayerPedestalJump(false, waitTimeBeforeExitPedestalJump);

                                        // Set before the delayed MovePlayer so that arrival
                                        // dispatches EndEvent instead of another pedestal jump.
                                        movementTarget = playerMovementTargetExit;
                                        TweenFactoryExtension.Delay(null, waitTimeBeforeWalkingAway, (completion4) =>
                                        {
                                            MovePlayer();
                                        });
                                    }, true, 1.0f);
                                });
                            });
                        }, true, 1.0f);
                    });
                }, true, 1.0f);
            });
        }

        void EndEvent()
        {
            // AnimateDoor has already removed this handler; removing a delegate that is not
            // subscribed leaves a C# event unchanged, so this line has no effect.
            player.PlayerMovement.PixelPhysics2D.OnGrounded -= player.StopAllMovement;

            GlobalSingleton<GameMaster>.Instance.InputController.ChangeInputGameMode(InputGameMode.GamePlay.ToString());
            // Removing the callback section ends the input block created in PlayerSetupHandler,
            // and the section change then receives the player.
            GlobalSingleton<GameMaster>.Instance.InputController.RemoveCallbackSection();

            sectionChange.StartSectionChange(player);
        }
    }
    #endregion
}
