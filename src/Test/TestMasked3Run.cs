/*
 * Implements a boss run attack: the boss dashes to a random preset spot away from itself, then
 * skids forward while dust spawns. AttackRequirement picks and faces the target, and DoAttack
 * starts the run coroutine. The run then hands over to a break tween and a parallel dust
 * coroutine. The isBreaking field links these two: the tween clears it on completion, which ends
 * the dust loop and destroys that loop's first effect. Coroutines and spawned effects are recorded
 * in the base class lists.
 */
namespace ObveRio.LinkedMask.Test
{
	using Creator;
	using Creator.Extensions;
	using DigitalRuby.Tween;
	using Gamelogic.Extensions;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class TestMasked3Run : TestBossAttack
	{
		[SerializeField]
		private List<Vector3> positions;
		[SerializeField]
		private float minimumDistance;

		[SerializeField]
		private float bossInitialMovementSpeed;
		[SerializeField]
		private float bossMovementSpeed;
		[SerializeField]
		private float movementSpeedDelta;

		[SerializeField]
		private float breakDistance;
		[SerializeField]
		private float breakTime;

		[Header("Dust Effect")]
		[SerializeField]
		private TestMasked3AttacksAnimator dustAnimatorPrefab;
		[SerializeField]
		private Vector3 runDustAnimationLocalPosition;
		[SerializeField]
		private float runDustEffectInitialTime;
		[SerializeField]
		private float timeBetweenDustAnimations;

		[Header("Break Animation")]
		[SerializeField]
		private Vector3 breakAnimationLocalPosition;
		[SerializeField]
		private Vector3 dust5LocalPosition;
		[SerializeField]
		private int dust5PixelRange;
		[SerializeField]
		private float dust5Time;

		private Vector3 finalPosition;

		private float currentMovementSpeed;

		private float animationTimer;

		private bool isBreaking;

		public override bool AttackPrerequisites()
		{
			bool canAttack = true;

			// The run is refused while the boss is blinked out.
			if (boss.IsBlinkedOut)
			{
				canAttack = false;
			}

			return canAttack;
		}

		public override void AttackRequirement()
		{
			for (int i = 0; i < positions.Count; i++)
			{
				positions[i] = positions[i].WithY(boss.DefaultPosition.y);
			}

			Vector3 bossPosition = boss.transform.position;

			positions = positions.Shuffle().ToList();

			// First throws InvalidOperationException when no shuffled position both differs from
			// the boss and lies farther than minimumDistance; the target keeps the boss's height.
			finalPosition = positions
				.First(position => position != bossPosition && Vector3.Distance(position, bossPosition) > minimumDistance)
				.WithY(bossPosition.y);

			boss.LookAtPosition(finalPosition);

			DoAttack();
		}

		public override void DoAttack()
		{
			currentMovementSpeed = bossInitialMovementSpeed;

			attackCoroutines.Add(StartCoroutine(MoveToPosition()));
		}

		private IEnumerator MoveToPosition()
		{
			boss.BossAnimator.PlayRun();

			isBreaking = false;

			animationTimer = Time.time + runDustEffectInitialTime;

			// Vector3.MoveTowards lands exactly on the target once it is within one step, which
			// ends this loop. Speed ramps by movementSpeedDelta per frame, not per second: going
			// from 2 toward 6 with a delta of 0.5 takes eight frames.
			while (boss.transform.position != finalPosition)
			{
				boss.transform.position = Vector3.MoveTowards(
					boss.transform.position,
					finalPosition,
					currentMovementSpeed * Time.deltaTime);

				// The first dust appears runDustEffectInitialTime after the run starts, and later
				// ones every timeBetweenDustAnimations.
				if (animationTimer <= Time.time)
				{
					InstantiateRunDustEffect();

					animationTimer = Time.time + timeBetweenDustAnimations;
				}

				if (currentMovementSpeed != bossMovementSpeed)
				{
					currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, bossMovementSpeed, movementSpeedDelta);
				}

				yield return null;
			}

			boss.BossAnimator.PlayBreak();

			isBreaking = true;

			attackCoroutines.Add(StartCoroutine(BreakingAnimations()));

			Vector3 initialPosition = boss.transform.position;

			// finalPosition is reused as the skid target, breakDistance ahead along the facing;
			// the tween below moves only x.
			finalPosition = initialPosition + (boss.Forward * breakDistance).To3DXY();

			currentTween = TweenFactory.Tween(
				null,
				initialPosition.x,
				finalPosition.x,
				breakTime,
				TweenScaleFunctions.Linear,
				progress =>
				{
					boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
				},
				completion =>
				{
					boss.BossAnimator.PlayIdle();

					isBreaking = false;

					OnAttackFinished();
				});
		}

		private IEnumerator BreakingAnimations()
		{
			float breakAnimationTimer = Time.time + dust5Time;

			// The configured x offset is used as is when facing left and negated otherwise, which
			// mirrors the effect to the boss's facing.
			Vector3 dustLocalPosition = breakAnimationLocalPosition.WithX(boss.Forward == Vector2.left ? breakAnimationLocalPosition.x : -breakAnimationLocalPosition.x);

			TestMasked3AttacksAnimator dust4 = Instantiate(
				dustAnimatorPrefab,
				boss.gameObject,
				dustLocalPosition,
				Quaternion.identity);

			dust4.Initialize(0, false);
			dust4.PlayDust4();

			attackEffects.Add(dust4.gameObject);

			if (boss.Forward == Vector2.right)
			{
				dust4.Flip();
			}

			while (isBreaking)
			{
				if (breakAnimationTimer <= Time.time)
				{
					breakAnimationTimer = Time.time + dust5Time;

					dustLocalPosition = dust5LocalPosition.WithX(boss.Forward == Vector2.left ? dust5LocalPosition.x : -dust5LocalPosition.x);

					// Jitters the offset by whole pixels. With a range of 2 and a pixel size of
					// 0.0625, each axis shifts by up to 0.125 in steps of 0.0625.
					dustLocalPosition.x += SGRandom.RangeIntInclusive(-dust5PixelRange, dust5PixelRange) * Settings<PixelPerfect>.Instance.PixelSize;
					dustLocalPosition.y += SGRandom.RangeIntInclusive(-dust5PixelRange, dust5PixelRange) * Settings<PixelPerfect>.Instance.PixelSize;

					Vector3 position = boss.transform.position + dustLocalPosition;

					TestMasked3AttacksAnimator attackEffect = Instantiate(
						dustAnimatorPrefab,
						position,
						Quaternion.identity);

					attackEffect.Initialize(0, false);
					attackEffect.PlayDust5();

					attackEffects.Add(attackEffect.gameObject);

					if (boss.Forward == Vector2.right)
					{
						attackEffect.Flip();
					}
				}

				yield return null;
			}

			// Runs once the break tween has cleared isBreaking, and removes the effect created at
			// the start of the skid.
			Destroy(dust4.gameObject);
		}

		private void InstantiateRunDustEffect()
		{
			// The offset x is mirrored the same way as for the break effects, and the effect is
			// flipped when the boss faces right.
			Vector3 position = boss.transform.position + runDustAnimationLocalPosition.WithX(boss.Forward == Vector2.left ? runDustAnimationLocalPosition.x : -runDustAnimationLocalPosition.x);

			TestMasked3AttacksAnimator attackEffect = Instantiate(
				dustAnimatorPrefab,
				position,
				Quaternion.identity);

			attackEffect.Initialize(0, false);
			attackEffect.PlayDust5();

			attackEffects.Add(attackEffect.gameObject);

			if (boss.Forward == Vector2.right)
			{
				attackEffect.Flip();
			}
		}
	}
}
