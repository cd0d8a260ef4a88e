/*
 * A hidden block that appears when hit from below. Initialize records the start position,
 * subscribes ActivateBlock to the invisible trigger's jump-from-below event and applies the saved
 * state. Activation swaps the invisible trigger for the solid block, plays a one-shot effect and a
 * sound, pushes the jumper downward, and runs a tween that offsets the block's local y along
 * hitAnimationCurve before restoring it. SaveState stores the activated flag as a checkpoint, and
 * ResetState restores it, stops any running tween and moves the block back to its start position.
 */
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
  public class TestKaizoBlock : SGMonoBehaviour, IResettable
  {
    [HideInInspector]
    public PixelPerfectTransform transform;

    [Header("InvisibleTrigger")]
    [SerializeField]
    private InteractiveJumpableTrigger blockInactive;

    [Header("Block")]
    [SerializeField]
    private GameObject blockActive;
    [SerializeField]
    private SpriteAnimator blockAnimator;
    [SerializeField]
    private SpriteAnimator blockActivatedAnimator;

    [Header("Configuration")]
    [SerializeField]
    private float forceValue;
    [SerializeField]
    private float forceTimer;

    [Header("Hit Configuration")]
    [SerializeField]
    private AnimationCurve hitAnimationCurve;
    [SerializeField]
    private float hitAnimationDuration;
    [SerializeField]
    private float hitAnimationOffset;

    [Header("AudioPoints")]
    [SerializeField]
    private Transform audioPoint;

    private FloatTween hitTween;

    private bool activated;
    private bool savedActivated;

    private Vector3 blockInitialPosition;

    private void Awake()
    {
      transform = GetComponent<PixelPerfectTransform>();
    }

    public void Initialize()
    {
      hitTween = null;

      activated = false;
      savedActivated = false;

      blockInitialPosition = transform.Position;
      blockInactive.OnJumpFromBelow += ActivateBlock;
      ResetState();
    }

    private bool ActivateBlock(IHittable character, bool isHittingOthers, bool isSpinning)
    {
      // A jump reported as hitting others returns false and leaves the block hidden.
      if (isHittingOthers)
      {
        return false;
      }

      activated = true;
      blockInactive.gameObject.SetActive(false);

      blockActive.SetActive(true);
      blockAnimator.Play("Idle");

      blockActivatedAnimator.gameObject.SetActive(true);
      blockActivatedAnimator.PlayOnce("KaizoEffect", () =>
      {
        blockActivatedAnimator.gameObject.SetActive(false);
      });

      GlobalSingleton<GameMaster>.Instance.AudioManager.PlayKaizoBlockSound(audioPoint);

      character.Bounce(Vector2.down, forceValue, forceTimer);
      ShakeBlock();
      return true;
    }

    private void ShakeBlock()
    {
      // The base y is captured once, and each tween step sets y to base plus curve(progress) times
      // hitAnimationOffset; a curve value of 0.5 with an offset of 4 lifts the block by 2.
      float blockStartingPosition = transform.LocalPosition.y;
      hitTween = TweenFactory.Tween(null, 0f, 1f, hitAnimationDuration, TweenScaleFunctions.Linear, progress =>
      {
        float currentProgress = hitAnimationCurve.Evaluate(progress.CurrentValue);
        Vector3 newPos = transform.LocalPosition.WithY(blockStartingPosition + (currentProgress * hitAnimationOffset));
        transform.LocalPosition = newPos;
      }, completion =>
      {
        transform.LocalPosition = transform.LocalPosition.WithY(blockStartingPosition);
      });
    }

    private void StopHitTween()
    {
      if (hitTween == null)
      {
        return;
      }
      // A tween that has already stopped is left as it is.
      if (hitTween.State == TweenState.Stopped)
      {
        return;
      }
      hitTween.Stop(TweenStopBehavior.DoNotModify);
    }

    public void SaveState()
    {
      savedActivated = activated;
    }

    public void ResetState()
    {
      StopHitTween();
      hitTween = null;

      // Reset uses the saved flag, so an activation that happened after the last SaveState is
      // undone.
      activated = savedActivated;
      blockInactive.gameObject.SetActive(!savedActivated);
      blockActive.SetActive(savedActivated);
      transform.Position = blockInitialPosition;
      blockActivatedAnimator.gameObject.SetActive(false);

      if (savedActivated)
      {
        blockAnimator.Play("Idle");
      }
    }

    public void ActivateState()
    {
    }
  }
}
