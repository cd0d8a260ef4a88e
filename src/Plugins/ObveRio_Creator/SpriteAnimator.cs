/*
 * Plays named clips from a sprite animation collection by swapping sprites on a visual component
 * as time passes. Each play method resolves the clip, shows the starting frame and sets
 * playingTime, the clock time at which that frame ends. Update then steps frames forward or
 * backward until the clip's last frame in that direction has elapsed, and then calls the stored
 * completion action. Looping, sequences and paired clips are built by chaining completion actions
 * that start the next playback. Every sprite change raises OnFrameChange, which Awake wires to
 * push effect data to each registered effects collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gamelogic.Extensions;
using Gamelogic.Extensions.Algorithms;
using UnityEngine;

namespace ObveRio.Creator
{
    public sealed class SpriteAnimator : SGMonoBehaviour
    {
        [SerializeField]
        private VisualSpriteAnimatorImplementation visualSpriteAnimatorImplementation = null;
        
        [SerializeField]
        private SpriteAnimationCollectionData spriteAnimationCollection = null;

        /// <summary>
        /// The clip being shown. It stays null until a Play, Show or ManualPlay call sets it, and
        /// ChangeSprite relies on it being set first.
        /// </summary>
        private SpriteAnimationData currentAnimation;
        
        /// <summary>
        /// Absolute time on the CurrentTime clock at which the shown frame ends, not a remaining
        /// duration.
        /// </summary>
        private float playingTime = 0.0f;
       
        private float CurrentTime
        {
            // Unscaled time keeps frames advancing while Time.timeScale is zero.
            get { return PlayInPause ? Time.unscaledTime : Time.time; }
        }

        /// <summary>
        /// Each PlayOnceFromIndex call replaces this, so starting any new playback also drops the
        /// previous chain of completion actions.
        /// </summary>
        private Action onPlayComplete;

        public delegate void EffectDataDelegate(EffectData effectData);

        /// <summary>
        /// Each pair holds an effects collection and the callback that receives its data on every
        /// frame change; pairs are only ever added.
        /// </summary>
        private List<Pair<EffectsAnimationCollectionData, EffectDataDelegate>> effectsDelegatePairList;

        public delegate void FrameChangeDelegate(string animationName, SpriteData spriteData);
        public event FrameChangeDelegate OnFrameChange;

        /// <summary>
        /// Caps how many frames one Update may advance, so a long hitch or zero-length frames
        /// cannot keep the loop running without end.
        /// </summary>
        private const int MaxFrameSkip = 10;
        
        public VisualSpriteAnimatorImplementation VisualSpriteAnimatorImplementation
        {
            get { return visualSpriteAnimatorImplementation; }
        }

        public SpriteAnimationCollectionData SpriteAnimationCollection
        {
            get { return spriteAnimationCollection; }
            // Rebuilds AnimationsIDs from the new collection, so assigning null throws in
            // UpdateAnimationCollection.
            set
            {
                spriteAnimationCollection = value;
                UpdateAnimationCollection();
            }
        }

        public bool PlayInPause { get; set; }

        /// <summary>
        /// Multiplies every frame's duration: 2 plays at half speed and 0.5 at double speed.
        /// </summary>
        public float DurationScale { get; set; }

        public bool IsPlayingForward { get; set; }

        public bool IsPlaying { get; private set; }

        public ReadOnlyCollection<string> AnimationsIDs { get; private set; }

        public int SpriteIndex { get; private set; }

        public string CurrentAnimationName
        {
            get { return currentAnimation != null ? currentAnimation.Name : string.Empty; }
        }

        /// <summary>
        /// Null whenever playback is stopped, even though ShowFrame and ManualPlay leave a frame on
        /// screen.
        /// </summary>
        public Sprite CurrentSprite
        {
            get { return IsPlaying && currentAnimation != null ? currentAnimation.GetSprite(SpriteIndex) : null; }
        }

        public float RemainingFrameDuration
        {
            // Time left before Update moves past the shown frame; it can be negative until the
            // next Update runs.
            get { return IsPlaying ? playingTime - CurrentTime : 0.0f; }
        }

        private void Awake()
        {
            DurationScale = 1.0f;
            IsPlaying = false;
            AnimationsIDs = null;
            SpriteIndex = 0;
            currentAnimation = null;
            playingTime = 0.0f;
            IsPlayingForward = true;

            onPlayComplete = null;
            effectsDelegatePairList = new List<Pair<EffectsAnimationCollectionData, EffectDataDelegate>>();
            // Subscribed once here, so effect callbacks run for every frame change, including
            // flips.
            OnFrameChange += GetEffectsDataHandler;
            
            if (spriteAnimationCollection != null)
            {
                UpdateAnimationCollection();
            }
        }

        private void UpdateAnimationCollection()
        {
            AnimationsIDs = spriteAnimationCollection.GenerateAnimationsIDs();
        }

        private void Update()
        {
            if (!IsPlaying)
            {
                return;
            }

            //Check if it should increment the frame
            if(playingTime >= CurrentTime)
            {
                return;
            }
            
            // Example with 0.1 s frames and scale 1: playingTime 1.0 and clock 1.25 step three
            // frames (1.1, 1.2, 1.3), then stop once playingTime passes the clock. Time
            // accumulates from the previous frame's end, so there is no drift.
            var frames = 0;
            do
            {
                //Has finished playing
                bool hasFinishedPlaying;
                if (IsPlayingForward)
                {
                    // Finishing is checked before stepping, so the last frame is shown for its
                    // full duration before completion fires.
                    hasFinishedPlaying = SpriteIndex == currentAnimation.TotalSprites - 1;
                }
                else
                {
                    hasFinishedPlaying = SpriteIndex == 0;
                }
                
                if (hasFinishedPlaying)
                {
                    if (onPlayComplete != null)
                    {
                        // The action may start new playback that replaces currentAnimation and
                        // playingTime; break stops this loop from stepping the new clip.
                        onPlayComplete();
                    }
                    break;
                }
              
                SpriteIndex = IsPlayingForward ? SpriteIndex + 1 : SpriteIndex - 1;
                SpriteIndex = SGMathf.Loop(SpriteIndex, 0, currentAnimation.TotalSprites - 1);
                var spriteData = currentAnimation.GetSpriteData(SpriteIndex);
                ChangeSprite(spriteData);
                
                playingTime += currentAnimation.GetFrameDuration(SpriteIndex) * DurationScale;
                frames++;
                
            } while (playingTime < CurrentTime && frames < MaxFrameSkip);
        }

        private void ChangeSprite(SpriteData spriteData)
        {
            // Callers must set currentAnimation before calling this, because the event passes its
            // name.
            visualSpriteAnimatorImplementation.SetSprite(spriteData.Sprite);

            if (OnFrameChange != null)
            {
                OnFrameChange(currentAnimation.Name, spriteData);
            }
        }
            
        public void Stop()
        {
             IsPlaying = false;
        }

        /// <summary>
        /// playingTime is left as it was, so after a long stop Update advances up to MaxFrameSkip
        /// frames per call until it catches up with the clock.
        /// </summary>
        public void Resume()
        {
            IsPlaying = true;
        }

        public float GetAnimationDuration(string clipName)
        {
            return spriteAnimationCollection.GetAnimationClip(clipName).GetTotalDuration();
        }

        public void ShowFrameFromStart(string clipName, int frameIndex = 0)
        {
            IsPlaying = false;
            // frameIndex is not clamped; an index outside the clip throws from the list indexer.
            currentAnimation = spriteAnimationCollection.GetAnimationClip(clipName);
            SpriteIndex = frameIndex;
            var spriteData = currentAnimation.GetSpriteData(frameIndex);
            ChangeSprite(spriteData);
        }

        public void ShowFrameFromEnd(string clipName, int frameIndex)
        {
            IsPlaying = false;
            currentAnimation = spriteAnimationCollection.GetAnimationClip(clipName);
            var totalSprites = currentAnimation.TotalSprites;
            // Counts from the last frame: with 8 sprites, frameIndex 0 shows index 7 and
            // frameIndex 2 shows index 5.
            SpriteIndex = (totalSprites - 1) - frameIndex;
            var spriteData = currentAnimation.GetSpriteData(SpriteIndex);
            ChangeSprite(spriteData);
        }

        public void Flip()
        {
            FlipSprite(true);
        }

        public void UnFlip()
        {
            FlipSprite(false);
        }

        private void FlipSprite(bool state)
        {
            // Flips first, then re-announces the current frame, so effect listeners get key
            // positions mirrored according to the visual's flip state.
            visualSpriteAnimatorImplementation.FlipX(state);
            if (OnFrameChange != null && currentAnimation != null)
            {
                OnFrameChange(currentAnimation.Name, currentAnimation.GetSpriteData(SpriteIndex));
            }

            return;
        }

        public void UpdateCurrentAnimationClip(string clipName)
        {
            // Only the clip changes. SpriteIndex, playingTime and IsPlaying are kept, so Update
            // continues from the same index in the new clip.
            currentAnimation = spriteAnimationCollection.GetAnimationClip(clipName);
        }

        public void SetEffectsData(EffectsAnimationCollectionData effectsData, EffectDataDelegate onEffectData)
        {
            effectsDelegatePairList.Add(new Pair<EffectsAnimationCollectionData, EffectDataDelegate>(effectsData, onEffectData));
        }

        private void GetEffectsDataHandler(string clipName, SpriteData spriteData)
        {
            //onFrameChange
            foreach (var effect in effectsDelegatePairList)
            {
                // Mirroring follows the visual's IsXFlipped at the moment the frame changes.
                var effectsAnimationData = effect.Element1.GetEffectData(spriteData, visualSpriteAnimatorImplementation.IsXFlipped);
                effect.Element2(effectsAnimationData);
            }
        }

        //Plays the animation manually to the point where it is considered done if value is 1
        public void ManualPlay(string clipName, float progress)
        {
            IsPlaying = false;
        
            if (currentAnimation == null || !currentAnimation.Name.Equals(clipName))
            {
                currentAnimation = spriteAnimationCollection.GetAnimationClip(clipName);
            }

            // Mathf.Lerp clamps progress to 0..1. With 5 sprites, progress 0.6 gives 2.4 and shows
            // index 2; progress 1 shows the last frame.
            SpriteIndex = Mathf.RoundToInt(Mathf.Lerp(0, currentAnimation.TotalSprites - 1, progress));
            var spriteData = currentAnimation.GetSpriteData(SpriteIndex);
            ChangeSprite(spriteData);
        }

        public void PlayOnceFromIndex(string clipName, int frameIndex, Action onComplete = null, bool playForward = true, float durationScale = 1.0f)
        {
            IsPlaying = true;
            // Stop runs before the caller's action, so that action can start another playback
            // without its IsPlaying being reset afterwards.
            onPlayComplete = () =>
            {
                Stop();

                if (onComplete != null)
                {
                    onComplete();
                }
            };
        
            // The same clip name reuses the loaded clip and skips the lookup.
            if (currentAnimation == null || !currentAnimation.Name.Equals(clipName))
            {
                currentAnimation = spriteAnimationCollection.GetAnimationClip(clipName);
            }

            SpriteIndex = Mathf.Clamp(frameIndex, 0, currentAnimation.TotalSprites - 1);
            IsPlayingForward = playForward;
            DurationScale = durationScale;
            var spriteData = currentAnimation.GetSpriteData(SpriteIndex);
            ChangeSprite(spriteData);
            // Example: clock 10.0, frame 0.1 s and scale 2 give playingTime 10.2, while the first
            // frame is already on screen.
            playingTime = CurrentTime + (currentAnimation.GetFrameDuration(SpriteIndex) * DurationScale);
        }

        public void Play(string clipName, Action onComplete = null, bool playForward = true, float durationScale = 1.0f)
        {
            var frameIndex = 0;
            if (!playForward)
            {
                // Backward playback starts at the last frame, so the clip must be loaded here to
                // read its length.
                if (currentAnimation == null || currentAnimation.Name != clipName)
                {
                    currentAnimation = spriteAnimationCollection.GetAnimationClip(clipName);
                }
                
                frameIndex = currentAnimation.TotalSprites - 1;
            }

            Action mSeqComplete = () =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                // Restarts only while the same clip is current, so if onComplete started another
                // clip, looping ends. Each restart reads the clock anew, so time past the last
                // frame's end is dropped.
                if (currentAnimation.Name.Equals(clipName))
                {
                    Play (clipName, onComplete, playForward, durationScale);
                }
            };

            PlayOnceFromIndex (clipName, frameIndex, mSeqComplete, playForward, durationScale);
        }

        public void PlayFromIndex(string clipName, int spriteIndex, Action onComplete = null, bool playForward = true, float durationScale = 1.0f)
        {
            // Only the first pass starts at spriteIndex. Later loops go through Play and start at
            // the clip's first frame, or at its last frame when playing backward.
            Action mSeqComplete = () =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                if (currentAnimation.Name.Equals(clipName))
                {
                    Play (clipName, onComplete, playForward, durationScale);
                }
            };

            PlayOnceFromIndex (clipName, spriteIndex, mSeqComplete, playForward, durationScale);
        }

        public void Play(int clipIndex, Action onComplete = null, bool playForward = true, float durationScale = 1.0f)
        {
            // clipIndex follows the collection's list order, the same order as AnimationsIDs.
            var clipName = spriteAnimationCollection.GetClipNameAt(clipIndex);
            Play(clipName, onComplete, playForward, durationScale);
        }
        
        public void PlaySequence (IEnumerable<string> clipsNames, Action onAnimationComplete = null, Action onSequenceComplete = null, bool playForward = true)
        {
            //when the animation complete has two case sides, one that is in the middle (call another one)
            //and other that will increment the sequence
            Action mSeqComplete = () =>
            {
                if (onSequenceComplete != null)
                {
                    onSequenceComplete();
                }

                //Play again
                PlaySequence(clipsNames, onAnimationComplete, onSequenceComplete, playForward);
            };

            // Loops without end: each full pass calls onSequenceComplete and starts again, until
            // other playback replaces the completion action.
            PlaySequenceOnce(clipsNames, onAnimationComplete, mSeqComplete, playForward);
        }
        
        public void PlaySequenceOnce (IEnumerable<string> clipsNames, Action onAnimationComplete = null, Action onSequenceComplete = null, bool playForward = true)
        {
            // Backward play reverses the clip order as well as each clip: [a, b, c] plays c, b, a,
            // each from its last frame.
            clipsNames = playForward ? clipsNames : clipsNames.Reverse();
            PlaySequenceImplementation(clipsNames, onAnimationComplete, onSequenceComplete, playForward);
        }

        private void PlaySequenceImplementation (IEnumerable<string> clipsNames, Action onAnimationComplete, Action onSequenceComplete, bool playForward)
        {
            // An empty sequence reaches First() below and throws.
            if(clipsNames.Count() == 1)
            {
                PlayOnce(clipsNames.First(), onSequenceComplete, playForward);
                return;
            }

            // onAnimationComplete fires after every clip except the last, which gets
            // onSequenceComplete instead.
            Action mAnimComplete = () =>
            {
                if (onAnimationComplete != null)
                {
                    onAnimationComplete();
                }

                // Recurses on the list without its first clip until one clip remains.
                PlaySequenceImplementation(clipsNames.ButFirst(), onAnimationComplete, onSequenceComplete, playForward);
            };
            
            PlayOnce (clipsNames.First(), mAnimComplete, playForward);
        }

        public void PlayTwoAnimationWithLength(string startingAnimation, string endingAnimation, float length, Func<bool> onChangeAnimation, Action onComplete)
        {
            var startingDurationScale = 1.0f;
            var endingDurationScale = 1.0f;
            
            var startingAnimationDuration = GetAnimationDuration(startingAnimation);
            var endingAnimationDuration = GetAnimationDuration(endingAnimation);

            var totalDuration = startingAnimationDuration + endingAnimationDuration;
            // Both scales reduce to length / totalDuration. Example: clips of 0.6 and 0.4 s with
            // length 0.5 give scale 0.5, so they play for 0.3 + 0.2 s. When the clips already fit,
            // they keep scale 1 and finish early.
            if (totalDuration > length)
            {
                var startRelative = startingAnimationDuration / totalDuration;
                var endRelative = endingAnimationDuration / totalDuration;

                var startRelativeToLength = startRelative * length;
                var endRelativeToLength = endRelative * length;
                
                startingDurationScale = startRelativeToLength / startingAnimationDuration;
                endingDurationScale = endRelativeToLength / endingAnimationDuration;
            }

            Action mAnimComplete = () =>
            {
                // If this returns false, the ending clip is skipped and onComplete never runs;
                // playback has already stopped on the starting clip's last frame.
                var result = onChangeAnimation();
                if (result)
                {
                    PlayOnce(endingAnimation, onComplete, true, endingDurationScale);
                }
            };

            PlayOnce(startingAnimation, mAnimComplete, true, startingDurationScale);
        }

        public void PlayOnce(string clipName, Action onComplete = null, bool playForward = true, float durationScale = 1.0f)
        {
            var frameIndex = 0;
            if (!playForward)
            {
                if (currentAnimation == null || currentAnimation.Name != clipName)
                {
                    currentAnimation = spriteAnimationCollection.GetAnimationClip(clipName);
                }
                
                frameIndex = currentAnimation.TotalSprites - 1;
            }
            
            
            PlayOnceFromIndex(clipName, frameIndex, onComplete, playForward, durationScale);
        }
    }
}
