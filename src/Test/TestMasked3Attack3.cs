/*
 * Aerial attack, allowed only when the boss is not blinked out and the player stands within the
 * horizontal limits, ends included. AttackRequirement picks the jump point nearest the boss, takes
 * the other point as the destination and derives horizontalDirection from the two. DoAttack chains
 * a pre-jump with a tweened jump to that point. It then records three target points around the
 * player and starts the alert and strike coroutines while the boss flies across to the opposite
 * point and lands. Each spawned effect goes into attackEffects and each coroutine into
 * attackCoroutines, while currentTween holds the tween that is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
	public class TestMasked3Attack3 : TestBossAttack
	{
		[Header("Positions")]
		[SerializeField] private Vector3 leftJumpPosition = Vector3.zero;
		[SerializeField] private Vector3 rightJumpPosition = Vector3.zero;
		[SerializeField] private Vector3 leftLimit = Vector3.zero;
		[SerializeField] private Vector3 rightLimit = Vector3.zero;

		[Header("First Jump")]
		[SerializeField] private AnimationCurve jumpAnimationCurve = null;
		[SerializeField] private float jumpHeight = 0;
		[SerializeField] private float firstJumpTime = 0;

		[Header("Attack Curve")]
		[SerializeField] private AnimationCurve attackCurve = null;
		[SerializeField] private float attackTime = 0;
		[SerializeField] private float timeBeforFirstAttack = 0;
		[SerializeField] private float timeBetweenAttacks = 0;

		[Header("Land")]
		[SerializeField] private AnimationCurve landCurve = null;
		[SerializeField] private float landTime = 0;
		[SerializeField] private float timeForAnimationChange = 0;

		[Header("Effects")]
		[SerializeField] private TestKaizoElectricBossAttackEffects alertEffectPrefab = null;
		[SerializeField] private TestMasked3AttacksAnimator attackAnimatorPrefab = null;
		[SerializeField] private float targetHeight = 0;
		[SerializeField] private float attackHeight = 0;
		[SerializeField] private float distanceBetweenShots = 0;
		[SerializeField] private int attackDamage = 0;
		[SerializeField] private Vector3 jumpAnimationLocalPosition = Vector3.zero;
		[SerializeField] private Vector3 fallAnimationLocalPositionLeft = Vector3.zero;
		[SerializeField] private Vector3 fallAnimationLocalPositionRight = Vector3.zero;

		private Vector3 jumpPosition = Vector3.zero;
		private Vector3 oppositePosition = Vector3.zero;
		/// <summary>
		/// x component of the unit vector from the jump point to the opposite point; it spreads the
		/// target points and decides whether strikes are flipped.
		/// </summary>
		private float horizontalDirection = -1;
		/// <summary>
		/// Rebuilt in AttackRequirement and filled with three points only when the first jump
		/// completes, so SpawnAlerts and ShootPlayer must start after that.
		/// </summary>
		private List<Vector3> attackPositions = null;

		public override bool AttackPrerequisites()
		{
			Vector3 playerPosition = player.transform.position;
			if (boss.IsBlinkedOut)
			{
				return false;
			}
			
			if (playerPosition.x >= leftLimit.x && playerPosition.x <= rightLimit.x)
			{
				return true;
			}

			return false;
		}

		public override void AttackRequirement()
		{
			attackPositions = new List<Vector3>();
			Vector3 bossPosition = boss.transform.position;
			// The comparison is strict, so a tie picks the right jump point.
			jumpPosition = Vector3.Distance(bossPosition, leftJumpPosition) < Vector3.Distance(bossPosition, rightJumpPosition) ? leftJumpPosition : rightJumpPosition;
			oppositePosition = jumpPosition == leftJumpPosition ? rightJumpPosition : leftJumpPosition;
			// With a jump point at (-4,0,0) and the opposite point at (4,0,0), this gives 1.
			horizontalDirection = ((oppositePosition - jumpPosition).normalized).x;
			boss.LookAtPosition(jumpPosition);
			DoAttack();
		}

		public override void DoAttack()
		{
			Vector3 initialPosition = boss.transform.position;
			boss.BossAnimator.PlayPreJump(() =>
			{
				InstantiateJumpEffect();
				boss.BossAnimator.PlayJump();
				
				currentTween = TweenFactory.Tween(null, 0, 1, firstJumpTime, TweenScaleFunctions.Linear, (progress) =>
				{
					// Height follows the curve scaled by jumpHeight above the start while x moves
					// linearly; a curve value of 0.5 with jumpHeight 3 puts y 1.5 above the start.
					float y = initialPosition.y + (jumpAnimationCurve.Evaluate(progress.CurrentProgress) * jumpHeight);
					float x = Mathf.Lerp(initialPosition.x, jumpPosition.x, progress.CurrentProgress);
					boss.PixelPerfectTransform.Position = new Vector3(x, y, 0);
					
				}, (onCompletion) =>
				{
					// Targets are captured once, at the end of the jump, so later player movement
					// does not retarget them; with spacing 2 and direction 1 they sit at x-2, x
					// and x+2, in the order of flight.
					attackPositions.Add(player.transform.position.WithIncX(-distanceBetweenShots * horizontalDirection));
					attackPositions.Add(player.transform.position);
					attackPositions.Add(player.transform.position.WithIncX(distanceBetweenShots * horizontalDirection));
					// Alerts begin at once and the strikes begin only after PlayPreAttack3 ends
					// plus timeBeforFirstAttack; both use the same spacing, so each alert comes
					// before its strike.
					attackCoroutines.Add(StartCoroutine(SpawnAlerts()));
					
					boss.BossAnimator.PlayPreAttack3(() =>
					{
						boss.LookAtPosition(oppositePosition);
						FlyToOppositePosition();
						boss.BossAnimator.PlayPreAttack3Turn(() =>
						{
							boss.BossAnimator.PlayAttack3Loop();
						});
					});
				});
			});
		}

		private IEnumerator SpawnAlerts()
		{
			SpawnAlert(attackPositions[0]);
			yield return new WaitForSeconds(timeBetweenAttacks);
			SpawnAlert(attackPositions[1]);
			yield return new WaitForSeconds(timeBetweenAttacks);
			SpawnAlert(attackPositions[2]);
		}
		
		private void FlyToOppositePosition()
		{
			Vector3 initialPosition = boss.transform.position;
			attackCoroutines.Add(StartCoroutine(ShootPlayer()));
			
			currentTween = TweenFactory.Tween(null, 0, 1, attackTime, TweenScaleFunctions.Linear, (progress) =>
			{
				// Height is measured from DefaultPosition rather than the current y and is scaled
				// by jumpHeight, so the curve decides where the flight starts and how high it
				// goes.
				float y = boss.DefaultPosition.y + (attackCurve.Evaluate(progress.CurrentProgress) * jumpHeight);
				float x = Mathf.Lerp(initialPosition.x, oppositePosition.x, progress.CurrentProgress);
				boss.PixelPerfectTransform.Position = new Vector3(x, y, 0);
				
			}, (onCompletion) =>
			{
				Land();
			});
		}

		private IEnumerator ShootPlayer()
		{
			yield return new WaitForSeconds(timeBeforFirstAttack);
			InstantiateAttack(attackPositions[0]);
			yield return new WaitForSeconds(timeBetweenAttacks);
			InstantiateAttack(attackPositions[1]);
			yield return new WaitForSeconds(timeBetweenAttacks);
			InstantiateAttack(attackPositions[2]);
		}

		private void Land()
		{
			// The pullback runs on its own timer, separate from the landing tween, so it can start
			// before or after touchdown.
			attackCoroutines.Add(StartCoroutine(StartPullbackAnimation()));
			// Height above the default y: a curve going from 1 to 0 brings the boss down to it,
			// and 3 units up with a curve value of 0.25 leaves it 0.75 above.
			float landHeight = boss.transform.position.y - boss.DefaultPosition.y;
			currentTween = TweenFactory.Tween(null, 0, 1, landTime, TweenScaleFunctions.Linear, (progress) =>
			{
				float y = boss.DefaultPosition.y + (landCurve.Evaluate(progress.CurrentProgress) * landHeight);
				// Only y changes during the landing, and x stays where the flight ended.
				boss.PixelPerfectTransform.Position = boss.transform.position.WithY(y);
			}, (onCompletion) =>
			{
				InstantiateFallEffect(fallAnimationLocalPositionLeft, true);
				InstantiateFallEffect(fallAnimationLocalPositionRight, false);
				boss.LookAtPosition(player.transform.position);
				// Completion is reported at touchdown, even if the pullback animation is still
				// playing.
				OnAttackFinished();
			});
		}

		private IEnumerator StartPullbackAnimation()
		{
			yield return new WaitForSeconds(timeForAnimationChange);
			boss.BossAnimator.PlayAttack3Pullback(boss.BossAnimator.PlayIdle);
		}

		private void InstantiateAttack(Vector3 position)
		{
			var attackAnimation = Instantiate(attackAnimatorPrefab, position, Quaternion.identity);
			attackAnimation.Initialize(attackDamage);
			attackAnimation.PlayDust1();
			attackEffects.Add(attackAnimation.gameObject);
			// Strikes are flipped when the flight heads right.
			if (horizontalDirection > 0)
			{
				attackAnimation.Flip();
			}
		}
		
		private void SpawnAlert(Vector3 point, Action onAnimationComplete = null)
		{
			var alert = Instantiate(alertEffectPrefab, point, Quaternion.identity);
			attackEffects.Add(alert.gameObject);
			alert.PlayAttack4(onAnimationComplete);
		}

		private void InstantiateJumpEffect()
		{
			// The offset's x is mirrored when facing right, and the effect is flipped in that case
			// too.
			Vector3 local = jumpAnimationLocalPosition.WithX(boss.Forward == Vector2.right ? -jumpAnimationLocalPosition.x : jumpAnimationLocalPosition.x);
			var jumpEffect = Instantiate(attackAnimatorPrefab, boss.transform.position + local, Quaternion.identity);
			jumpEffect.Initialize(attackDamage);
			jumpEffect.PlayDust6();
			if (boss.Forward == Vector2.right)
			{
				jumpEffect.Flip();
			}
			attackEffects.Add(jumpEffect.gameObject);
			// DoAttack also calls PlayJump right after this method returns.
			boss.BossAnimator.PlayJump();
		}
		
		/// <summary>
		/// position is an offset from the boss's position; the left effect is flipped and the right
		/// one is not.
		/// </summary>
		private void InstantiateFallEffect(Vector3 position, bool isLeft)
		{
			var fallEffect = Instantiate(attackAnimatorPrefab, boss.transform.position + position, Quaternion.identity);
			fallEffect.Initialize(attackDamage);
			fallEffect.PlayDust4Once();
			if (isLeft)
			{
				fallEffect.Flip();
			}
			attackEffects.Add(fallEffect.gameObject);
		}
	}
}
