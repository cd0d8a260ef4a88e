/*
 * Implements a boss spin attack that crosses the arena back and forth before stopping at a preset
 * spot. After startTime the boss heads for the slow-down point on the player's side.
 * MoveToPosition then runs four legs, alternating sides; each leg accelerates to a slow-down
 * point, decelerates to the matching end position and spawns a turn effect. A final accelerating
 * leg reaches finalPosition. StopSpin then waits endTime, plays the break clip and finishes the
 * attack. Speed and direction are kept in fields across all legs.
 */
namespace ObveRio.LinkedMask.Test
{
	using Creator;
	using Gamelogic.Extensions;
	using Gamelogic.Extensions.Algorithms;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class TestMasked3Spin : TestBossAttack
	{
		[SerializeField]
		private Vector3 leftSlowDownPoint;
		[SerializeField]
		private Vector3 leftPosition;

		[SerializeField]
		private Vector3 rightSlowDownPoint;
		[SerializeField]
		private Vector3 rightPosition;

		[SerializeField]
		private List<Vector3> positions;

		[SerializeField]
		private float bossInitialMovementSpeed;
		[SerializeField]
		private float bossMovementSpeed;
		[SerializeField]
		private float movementSpeedDelta;

		[SerializeField]
		private float slowDownMovementSpeed;
		[SerializeField]
		private float slowDownDelta;

		[Header("Timers")]
		[SerializeField]
		private float startTime;
		[SerializeField]
		private float endTime;

		[Header("Effects")]
		[SerializeField]
		private TestMasked3AttacksAnimator effectAnimatorPrefab;
		[SerializeField]
		private Vector3 dust4LocalPosition;
		[SerializeField]
		private Vector3 dust3LocalPosition;
		[SerializeField]
		private float dustTime;
		[SerializeField]
		private int effectDamage;

		private Vector3 finalPosition;

		private float currentMovementSpeed;

		private Vector3 currentObjective;
		private Vector3 currentDirection;

		private float dustTimer;

		public override bool AttackPrerequisites()
		{
			bool canAttack = true;

			if (boss.IsBlinkedOut)
			{
				canAttack = false;
			}

			return canAttack;
		}

		public override void AttackRequirement()
		{
			// finalPosition is the first list entry, placed at the boss's current height.
			positions.Shuffle();

			finalPosition = positions.First().WithY(boss.transform.position.y);

			DoAttack();
		}

		public override void DoAttack()
		{
			attackCoroutines.Add(StartCoroutine(StartSpin()));
		}

		private IEnumerator StartSpin()
		{
			boss.BossAnimator.PlaySpin();
			
			yield return new WaitForSeconds(startTime);

			// When the player is level with or left of the boss, the left slow-down point is
			// chosen.
			if(player.transform.position.x > boss.transform.position.x)
			{
				currentObjective = rightSlowDownPoint.WithY(boss.transform.position.y);
			}
			else
			{
				currentObjective = leftSlowDownPoint.WithY(boss.transform.position.y);
			}

			attackCoroutines.Add(StartCoroutine(MoveToPosition()));
		}

		private IEnumerator MoveToPosition()
		{
			// A timer of zero makes the first accelerating frame spawn dust immediately.
			dustTimer = 0;

			currentMovementSpeed = bossInitialMovementSpeed;

			while(boss.transform.position != currentObjective)
			{
				AcelerateToPosition();

				yield return null;
			}

			// Matches by exact x: an objective taken from the left slow-down point maps to
			// leftPosition, and anything else maps to rightPosition. Traced from a right start,
			// the legs visit right slow-down, right end, left slow-down, left end, right
			// slow-down, right end, left slow-down, left end.
			currentObjective =
				currentObjective.x == leftSlowDownPoint.x ? leftPosition.WithY(boss.transform.position.y) :
				rightPosition.WithY(boss.transform.position.y);

			// Speed is not reset between legs; this one extra step toward slowDownMovementSpeed
			// comes before the per-frame ramp.
			currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, slowDownMovementSpeed, slowDownDelta);

			while (boss.transform.position != currentObjective)
			{
				DeacelerateToPosition();

				yield return null;
			}

			InstantiateDust3();

			// Leaving an end position heads for the opposite side's slow-down point; the x check
			// identifies the left end, and anything else counts as the right end.
			currentObjective =
				currentObjective.x == leftPosition.x ? rightSlowDownPoint.WithY(boss.transform.position.y) :
				leftSlowDownPoint.WithY(boss.transform.position.y);

			while (boss.transform.position != currentObjective)
			{
				AcelerateToPosition();

				yield return null;
			}

			currentObjective =
				currentObjective.x == leftSlowDownPoint.x ? leftPosition.WithY(boss.transform.position.y) :
				rightPosition.WithY(boss.transform.position.y);

			currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, slowDownMovementSpeed, slowDownDelta);

			while (boss.transform.position != currentObjective)
			{
				DeacelerateToPosition();

				yield return null;
			}

			InstantiateDust3();

			currentObjective =
				currentObjective.x == leftPosition.x ? rightSlowDownPoint.WithY(boss.transform.position.y) :
				leftSlowDownPoint.WithY(boss.transform.position.y);

			while (boss.transform.position != currentObjective)
			{
				AcelerateToPosition();

				yield return null;
			}

			currentObjective =
				currentObjective.x == leftSlowDownPoint.x ? leftPosition.WithY(boss.transform.position.y) :
				rightPosition.WithY(boss.transform.position.y);

			currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, slowDownMovementSpeed, slowDownDelta);

			while (boss.transform.position != currentObjective)
			{
				DeacelerateToPosition();

				yield return null;
			}

			InstantiateDust3();

			currentObjective =
				currentObjective.x == leftPosition.x ? rightSlowDownPoint.WithY(boss.transform.position.y) :
				leftSlowDownPoint.WithY(boss.transform.position.y);

			while (boss.transform.position != currentObjective)
			{
				AcelerateToPosition();

				yield return null;
			}

			currentObjective =
				currentObjective.x == leftSlowDownPoint.x ? leftPosition.WithY(boss.transform.position.y) :
				rightPosition.WithY(boss.transform.position.y);

			currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, slowDownMovementSpeed, slowDownDelta);

			while (boss.transform.position != currentObjective)
			{
				DeacelerateToPosition();

				yield return null;
			}

			InstantiateDust3();

			// The last leg accelerates from the last end position straight to finalPosition.
			currentObjective = finalPosition;

			while (boss.transform.position != finalPosition)
			{
				AcelerateToPosition();

				yield return null;
			}

			InstantiateDust3();

			attackCoroutines.Add(StartCoroutine(StopSpin()));
		}

		/// <summary>
		/// Moves the boss one step, spawns dust every dustTime seconds, and ramps speed toward
		/// bossMovementSpeed by movementSpeedDelta per frame.
		/// </summary>
		private void AcelerateToPosition()
		{
			boss.transform.position = Vector3.MoveTowards(
					boss.transform.position,
					currentObjective,
					currentMovementSpeed * Time.deltaTime);

			if (dustTimer <= Time.time)
			{
				InstantiateDust4();

				dustTimer = Time.time + dustTime;
			}

			if (currentMovementSpeed != bossMovementSpeed)
			{
				currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, bossMovementSpeed, movementSpeedDelta);
			}
		}

		/// <summary>
		/// Takes the same step as the accelerating leg, but ramps toward slowDownMovementSpeed and
		/// spawns no dust.
		/// </summary>
		private void DeacelerateToPosition()
		{
			boss.transform.position = Vector3.MoveTowards(
					boss.transform.position,
					currentObjective,
					currentMovementSpeed * Time.deltaTime);

			if (currentMovementSpeed != slowDownMovementSpeed)
			{
				currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, slowDownMovementSpeed, slowDownDelta);
			}
		}

		private IEnumerator StopSpin()
		{
			yield return new WaitForSeconds(endTime);

			// The attack finishes only when the break clip reports completion.
			boss.BossAnimator.PlayBreak(() =>
			{
				boss.BossAnimator.PlayIdle();

				OnAttackFinished();
			});
		}

		private void InstantiateDust4()
		{
			// Points from the objective to the boss, opposite to the direction of travel. On the
			// frame the boss reaches the objective this vector is zero, so it matches neither left
			// nor right.
			currentDirection = (boss.transform.position - currentObjective).normalized;

			// Keeps the offset x when that vector is exactly right and negates it otherwise.
			Vector3 dust4Position = boss.transform.position + dust4LocalPosition.WithX(currentDirection == Vector3.right ? dust4LocalPosition.x : -dust4LocalPosition.x);

			TestMasked3AttacksAnimator attackEffect = Instantiate(effectAnimatorPrefab, dust4Position, Quaternion.identity);

			attackEffect.Initialize(effectDamage, false);

			attackEffect.PlayDust4Once();

			attackEffects.Add(attackEffect.gameObject);

			if (currentDirection == Vector3.left)
			{
				attackEffect.Flip();
			}
		}

		private void InstantiateDust3()
		{
			// currentDirection holds whatever the last dust4 spawn stored, because decelerating
			// legs do not update it. Here the offset x is kept only when that direction is exactly
			// left.
			Vector3 dust3Position = boss.transform.position + dust3LocalPosition.WithX(currentDirection == Vector3.left ? dust3LocalPosition.x : -dust3LocalPosition.x);

			TestMasked3AttacksAnimator attackEffect = Instantiate(effectAnimatorPrefab, dust3Position, Quaternion.identity);

			attackEffect.Initialize(effectDamage, false);

			attackEffect.PlayDust3();

			attackEffects.Add(attackEffect.gameObject);

			if (currentDirection == Vector3.left)
			{
				attackEffect.Flip();
			}
		}
	}
}
