/*
 * Drives a SpriteAnimator for the player by mapping each PlayerAnimation enum value to the clip of
 * the same name in the active sprite collection. Public Play methods go through guarded private
 * helpers that skip a request when that animation is already current. Force helpers skip that
 * check, but always record the new current animation before calling the animator. Initialize must
 * run first: it builds the collection dictionary that the ChangeSpriteData methods index, and it
 * starts Idle. Swapping collections keeps the current animation when the new collection has a clip
 * by that name.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.LinkedMask.Test;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class PlayerAnimator : SGMonoBehaviour
    {
        public Transform TopPosition => topPosition;
        public Transform CenterPosition => centerPosition;
        public Transform BottomPosition => bottomPosition;
        public Transform AbovePosition => abovePosition;
        public Transform TopLeftPosition => topLeftPosition;
        public Transform TopRightPosition => topRightPosition;
        public Transform UnderPlayerPosition => underPlayerPosition;
        public bool IsShowingSprite => animator.VisualSpriteAnimatorImplementation.IsShowingSprite;

        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private TestPlayerAnimationData playerAnimationData;

        [Header("Positions")]
        [SerializeField] private Transform topPosition;
        [SerializeField] private Transform centerPosition;
        [SerializeField] private Transform bottomPosition;
        [SerializeField] private Transform abovePosition;
        [SerializeField] private Transform topLeftPosition;
        [SerializeField] private Transform topRightPosition;
        [SerializeField] private Transform underPlayerPosition;

        /// <summary>
        /// Last animation requested through the helpers below. CanPlayAnimation compares against
        /// it, and ChangeSpriteDataToMask uses its name to look up a matching clip.
        /// </summary>
        private PlayerAnimation currentPlayerAnimation;
        /// <summary>
        /// Filled in Initialize and keyed by collection kind, so the ChangeSpriteData methods can
        /// swap the animator's clips. Indexing a kind absent from it throws KeyNotFoundException.
        /// </summary>
        private Dictionary<PlayerSpriteCollection, SpriteAnimationCollectionData> playerAnimationDataDictionary;

        public void Initialize()
        {
            playerAnimationDataDictionary = playerAnimationData.GetSpriteCollectionData();
            // Starts Idle straight on the animator instead of through ForcePlay.
            // currentPlayerAnimation is not updated here, so a later PlayIdle is still judged
            // against the field's earlier value.
            animator.Play(PlayerAnimation.Idle.ToString(), null, true, 1f);
        }

        public void Flip()
        {
            animator.Flip();
        }

        public void UnFlip()
        {
            animator.UnFlip();
        }

        public void HideSprite()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
        }

        public void ShowSprite()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
        }

        public void PlayIdle()
        {
            Play(PlayerAnimation.Idle);
        }

        public void PlayJump()
        {
            Play(PlayerAnimation.Jump);
        }

        public void PlayFall()
        {
            Play(PlayerAnimation.Fall);
        }

        public void PlayWalk()
        {
            Play(PlayerAnimation.Walk);
        }

        public void PlaySpin()
        {
            Play(PlayerAnimation.Spin);
        }

        /// <summary>
        /// If Spin is already current, the guard in PlayOnce skips the call and onAnimationComplete
        /// is never invoked. Otherwise, when the single Spin pass ends, the caller's callback runs
        /// first and then Idle plays once. That Idle is itself skipped if the callback made Idle
        /// current.
        /// </summary>
        public void PlaySpinOnce(Action onAnimationComplete = null)
        {
            PlayOnce(PlayerAnimation.Spin, onAnimationComplete: () =>
            {
                onAnimationComplete?.Invoke();
                PlayOnce(PlayerAnimation.Idle);
            });
        }

        public void PlaySpinFall()
        {
            Play(PlayerAnimation.SpinFall);
        }

        public void PlayRaidHorizontal()
        {
            Play(PlayerAnimation.RaidHorizontal);
        }

        public void PlayRaidUp()
        {
            Play(PlayerAnimation.RaidUp);
        }

        public void PlayRaidDown()
        {
            Play(PlayerAnimation.RaidDown);
        }

        public void PlayClimbingIdle()
        {
            Play(PlayerAnimation.ClimbingIdle);
        }

        public void PlayClimbing()
        {
            Play(PlayerAnimation.Climbing);
        }

        public void PlayWallGrab()
        {
            Play(PlayerAnimation.WallGrab);
        }

        public void PlaySlide()
        {
            Play(PlayerAnimation.Slide);
        }

        public void PlayShrine()
        {
            Play(PlayerAnimation.Shrine);
        }

        /// <summary>
        /// Chains a single ShrineUp pass into looping Idle via PlayIdle. The whole call is skipped
        /// if ShrineUp is already current.
        /// </summary>
        public void PlayShrineUp()
        {
            PlayOnce(PlayerAnimation.ShrineUp, () => PlayIdle());
        }

        /// <summary>
        /// Shows frame 0 of the stage's animation without the same-animation guard, so it applies
        /// even when that animation is current.
        /// </summary>
        public void PlayPoseStillFrame(Stage stage)
        {
            ShowFrameFromStart(stage.ToPlayerAnimation(), 0);
        }

        /// <summary>
        /// Bypasses the guard and plays the stage's animation once, starting at frame 1, the frame
        /// after the still frame PlayPoseStillFrame shows.
        /// </summary>
        public void PlayPose(Stage stage)
        {
            ForcePlayOneFromIndex(stage.ToPlayerAnimation(), 1);
        }

        public void PlayEndTowerLoop()
        {
            Play(PlayerAnimation.EndTowerLoop);
        }

        /// <summary>
        /// After one EndTower pass, switches to the looping EndTowerLoop2 clip.
        /// </summary>
        public void PlayEndTower()
        {
            PlayOnce(PlayerAnimation.EndTower, () => PlayEndTowerLoop2());
        }

        public void PlayEndTowerLoop2()
        {
            Play(PlayerAnimation.EndTowerLoop2);
        }

        /// <summary>
        /// Guarded entry used by the public methods. A request for the animation that is already
        /// current returns without calling the animator again, so calling PlayWalk every frame does
        /// not re-issue Walk.
        /// </summary>
        private void Play(PlayerAnimation playerAnimation, Action onAnimationComplete = null)
        {
            if (!CanPlayAnimation(playerAnimation))
            {
                return;
            }
            ForcePlay(playerAnimation, onAnimationComplete);
        }

        /// <summary>
        /// Records the animation before playing so later guards and mask swaps see it. The enum
        /// name serves as the clip key, so enum member names must match clip names in the
        /// collection.
        /// </summary>
        private void ForcePlay(PlayerAnimation playerAnimation, Action onAnimationComplete = null)
        {
            currentPlayerAnimation = playerAnimation;
            animator.Play(currentPlayerAnimation.ToString(), onAnimationComplete);
        }

        private void PlayOnceFromIndex(PlayerAnimation playerAnimation, int index, Action onAnimationComplete = null)
        {
            if (!CanPlayAnimation(playerAnimation))
            {
                return;
            }
            ForcePlayOneFromIndex(playerAnimation, index, onAnimationComplete);
        }

        private void ForcePlayOneFromIndex(PlayerAnimation playerAnimation, int index, Action onAnimationComplete = null)
        {
            currentPlayerAnimation = playerAnimation;
            animator.PlayOnceFromIndex(currentPlayerAnimation.ToString(), index, onAnimationComplete);
        }

        private void PlayOnce(PlayerAnimation playerAnimation, Action onAnimationComplete = null)
        {
            if (!CanPlayAnimation(playerAnimation))
            {
                return;
            }
            ForcePlayOnce(playerAnimation, onAnimationComplete);
        }

        private void ForcePlayOnce(PlayerAnimation playerAnimation, Action onAnimationComplete = null)
        {
            currentPlayerAnimation = playerAnimation;
            animator.PlayOnce(currentPlayerAnimation.ToString(), onAnimationComplete);
        }

        private void ShowFrameFromStart(PlayerAnimation playerAnimation, int index)
        {
            currentPlayerAnimation = playerAnimation;
            animator.ShowFrameFromStart(currentPlayerAnimation.ToString(), index);
        }

        /// <summary>
        /// Only inequality is checked. An animation that finished its single pass is still current,
        /// so a repeated PlayOnce of it is skipped until another animation is requested.
        /// </summary>
        private bool CanPlayAnimation(PlayerAnimation playerAnimation)
        {
            return currentPlayerAnimation != playerAnimation;
        }

        public void ChangeSpriteDataToNormal()
        {
            // Replaces the whole clip collection without touching currentPlayerAnimation or
            // restarting the playing clip.
            animator.SpriteAnimationCollection = playerAnimationDataDictionary[PlayerSpriteCollection.Normal];
        }

        public void ChangeSpriteDataToRaid()
        {
            animator.SpriteAnimationCollection = playerAnimationDataDictionary[PlayerSpriteCollection.Raid];
        }

        public void ChangeSpriteDataToMask(TowerMask towerMask)
        {
            // Converts the mask to its collection key. The dictionary lookup throws if
            // GetSpriteCollectionData did not produce that key.
            var newCollection = towerMask.ToPlayerSpriteCollection();
            animator.SpriteAnimationCollection = playerAnimationDataDictionary[newCollection];
            // When the new collection has a clip with the current name, the animator switches to
            // it in place; for example, Walk continues as the new collection's Walk. Otherwise
            // playback falls back to Idle, which the guard skips if Idle is already current.
            if (animator.SpriteAnimationCollection.HasAnimationClip(currentPlayerAnimation.ToString()))
            {
                animator.UpdateCurrentAnimationClip(currentPlayerAnimation.ToString());
            }
            else
            {
                Play(PlayerAnimation.Idle);
            }
        }
    }
}
