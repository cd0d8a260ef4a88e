/*
 * An IResettable crowd dancer whose sprite animation is driven by a Koreographer curve event,
 * while a second event switches which dance clip plays. The first seven change events select clips
 * in order, and later ones pick a random clip with a random progress offset. MoveWithScrolling
 * shifts the dancer with a scrolling background and wraps it across a tiled area. ResetState
 * unregisters both handlers and ActivateState registers them again, so calling them in that order
 * avoids duplicate handlers.
 */
using Gamelogic.Extensions;
using SonicBloom.Koreo;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    [RequireComponent(typeof(SpriteAnimator))]
    public class ViewerDancer : SGMonoBehaviour, IResettable
    {
        [SerializeField, EventID]
        private string dancingEventID;

        [SerializeField, EventID]
        private string danceChangeEventID;

        private SpriteAnimator animator;
        private Vector3 realPosition;
        private string clipName;
        private int danceChangeCounter;
        private float randomAnimationOffset;
        private Vector3 startingPosition;

        private void Awake()
        {
            animator = GetComponent<SpriteAnimator>();
        }

        public void Initialize()
        {
            // Order matters: record the current position as the start, reset to it and clear
            // counters, then start listening.
            SaveState();

            ResetState();

            ActivateState();
        }

        public void SaveState()
        {
            // ResetState restores this position, so a SaveState at a checkpoint makes the dancer's
            // current spot its new starting point.
            startingPosition = transform.position;
        }

        public void ResetState()
        {
            transform.position = startingPosition;

            realPosition = transform.position;
            danceChangeCounter = 0;
            randomAnimationOffset = 0f;

            // Unregistering here is what keeps a later ActivateState from attaching a second copy
            // of each handler.
            Koreographer.Instance.UnregisterForEvents(dancingEventID, DanceHandler);
            Koreographer.Instance.UnregisterForEvents(danceChangeEventID, DanceChangeHandler);
        }

        public void ActivateState()
        {
            PlayRandomDance();
            Koreographer.Instance.RegisterForEventsWithTime(dancingEventID, DanceHandler);
            Koreographer.Instance.RegisterForEvents(danceChangeEventID, DanceChangeHandler);
        }

        private void PlayRandomDance(bool force = false)
        {
            // Without force, a random pick only happens while no change event has arrived; after
            // that the counter controls the clip.
            if (!force && danceChangeCounter != 0) return;
            clipName = "Dancing" + SGRandom.Range(1, 10);
        }

        private void DanceHandler(KoreographyEvent koreographyEvent, int sampleTime, int sampleDelta, DeltaSlice deltaSlice)
        {
            if (!koreographyEvent.HasCurvePayload())
                return;

            // The offset lowers progress and the clamp keeps it within 0 to 1: a curve value of
            // 0.5 with offset 0.3 plays at 0.2, and 0.2 with the same offset clamps to 0.
            float progressInCurve = koreographyEvent.GetValueOfCurveAtTime(sampleTime) - randomAnimationOffset;
            progressInCurve = Mathf.Clamp(progressInCurve, 0f, 1f);
            animator.ManualPlay(clipName, progressInCurve);
        }

        private void DanceChangeHandler(KoreographyEvent koreographyEvent)
        {
            danceChangeCounter++;

            // Counts 1 to 7 select Dancing1 to Dancing7 in turn; from the eighth event on, each
            // event picks a random clip and a new random offset.
            if (danceChangeCounter <= 7)
            {
                clipName = "Dancing" + danceChangeCounter;
            }

            else
            {
                PlayRandomDance(true);
                randomAnimationOffset = SGRandom.Value;
            }
        }

        public void MoveWithScrolling(Vector3 absoluteOffset, Vector3 spritePosition, Bounds spriteBounds, Vector2 size)
        {
            realPosition += absoluteOffset;

            // The wrap area covers size tiles of the sprite. Example: sprite y 0, bounds height 2
            // with max.y 1, size.y 3 gives limitUp -1 and limitDown 1 + 2 * 2 = 5; crossing either
            // one shifts the dancer 6 units the other way.
            float limitUp = spritePosition.y - spriteBounds.max.y;
            float limitDown = spritePosition.y + spriteBounds.max.y + (spriteBounds.size.y * (size.y - 1f));

            if (realPosition.y <= limitUp)
            {
                PlayRandomDance();
                // Each wrap also picks a new random dance, which only takes effect while no change
                // event has arrived.
                realPosition = realPosition.WithIncY(spriteBounds.size.y * size.y);
            }
            if (realPosition.y >= limitDown)
            {
                PlayRandomDance();
                realPosition = realPosition.WithIncY(-spriteBounds.size.y * size.y);
            }

            float limitLeft = spritePosition.x - spriteBounds.max.x;
            float limitRight = spritePosition.x + spriteBounds.max.x + (spriteBounds.size.x * (size.x - 1f));

            if (realPosition.x <= limitLeft)
            {
                PlayRandomDance();
                realPosition = realPosition.WithIncX(spriteBounds.size.x * size.x);
            }
            if (realPosition.x >= limitRight)
            {
                PlayRandomDance();
                realPosition = realPosition.WithIncX(-spriteBounds.size.x * size.x);
            }

            // realPosition stays unrounded; only the shown position is snapped to a screen pixel.
            transform.position = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(realPosition);
        }
    }
}
