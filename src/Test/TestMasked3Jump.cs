/*
 * Implements a boss jump attack that lands on a random preset spot away from the boss and then
 * slides. AttackRequirement picks the landing point, the slide direction and the facing. DoAttack
 * then chains animation callbacks and two tweens: pre-jump, arc, fall effects, slide, and finally
 * idle facing the player. OnAttackFinished is called only after the slide tween completes.
 */
namespace ObveRio.LinkedMask.Test
{
	using Creator.Extensions;
	using DigitalRuby.Tween;
	using Gamelogic.Extensions;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class TestMasked3Jump : TestBossAttack
	{
		[Header("Positions")]
		[SerializeField]
		private List<Vector3> positions;
		[SerializeField]
		private float minimumDistance;

		[Header("Movement")]
		[SerializeField]
		private AnimationCurve jumpAnimation;
		[SerializeField]
		private float jumpTime;
		[SerializeField]
		private float jumpHeight;

		[Header("Slide")]
		[SerializeField]
		private float slideDistance;
		[SerializeField]
		private float slideTime;

		[Header("Effects")]
		[SerializeField]
		private TestMasked3AttacksAnimator effectsAnimationPrefab;
		[SerializeField]
		private Vector3 jumpAnimationLocalPosition;
		[SerializeField]
		private Vector3 fallAnimationLocalPositionLeft;
		[SerializeField]
		private Vector3 fallAnimationLocalPositionRight;
		[SerializeField]
		private int damage;

		private Vector3 finalPosition;
		private Vector3 direction;

		private bool isFalling;

		/// <summary>
		/// The jump is refused while the boss is blinked out.
		/// </summary>
		public override bool AttackPrerequisites()
		{
			bool canAttack = true;

			if(boss.IsBlinkedOut)
			{
				canAttack = false;
			}

			return canAttack;
		}

		public override void AttackRequirement()
		{
			// Writes the default ground height back into the list, so every candidate lies on the
			// boss's floor before distances are compared.
			for (int i = 0; i < positions.Count; i++)
			{
				positions[i] = positions[i].WithY(boss.DefaultPosition.y);
			}

			Vector3 bossPosition = boss.transform.position;

			positions = positions.Shuffle().ToList();

			// First throws InvalidOperationException when no shuffled position both differs from
			// the boss and lies farther than minimumDistance; the chosen point keeps the boss's
			// current height.
			finalPosition = positions
				.First(position => position != bossPosition && Vector3.Distance(position, bossPosition) > minimumDistance)
				.WithY(bossPosition.y);

			// Computed before the jump moves the boss. With the boss at x 0 and the target at x 4
			// at equal height, this is (1, 0, 0), and it is reused for the slide.
			direction = (finalPosition - boss.transform.position).normalized;

			boss.LookAtPosition(finalPosition);

			DoAttack();
		}

		public override void DoAttack()
		{
			boss.BossAnimator.PlayPreJump(() =>
			{
				InstantiateJumpEffect();

				Vector3 initialPosition = boss.transform.position;

				isFalling = false;

				// Tweens progress from 0 to 1 over jumpTime. Each frame x is interpolated
				// linearly, and y is the default height plus the curve value times jumpHeight, so
				// a curve value of 0.5 with jumpHeight 3 puts the boss 1.5 above the floor.
				currentTween = TweenFactory.Tween(
					null,
					0,
					1,
					jumpTime,
					TweenScaleFunctions.Linear,
					progress =>
					{
						float currentX = Mathf.Lerp(initialPosition.x, finalPosition.x, progress.CurrentProgress);

						float currentY = boss.DefaultPosition.y + jumpAnimation.Evaluate(progress.CurrentProgress) * jumpHeight;

						// Once the new height is below the current one the boss is descending;
						// isFalling makes the fall animation start only once per jump.
						if (boss.transform.position.y > currentY && !isFalling)
						{
							boss.BossAnimator.PlayFall();

							isFalling = true;
						}

						boss.PixelPerfectTransform.Position = new Vector3(currentX, currentY, 0);
					},
					onCompletion =>
					{
						InstantiateFallEffect(fallAnimationLocalPositionLeft, true);
						InstantiateFallEffect(fallAnimationLocalPositionRight, false);

						boss.BossAnimator.PlayPreJump();

						// Slides on past the landing spot along the stored direction. For example,
						// landing at x 4 with direction (1, 0, 0) and slideDistance 2 ends at x 6;
						// only x is tweened.
						Vector3 finalSlidePosition = boss.transform.position + direction * slideDistance;

						initialPosition = boss.transform.position;

						currentTween = TweenFactory.Tween(
							null,
							initialPosition.x,
							finalSlidePosition.x,
							slideTime,
							TweenScaleFunctions.Linear,
							progress =>
							{
								boss.PixelPerfectTransform.Position = boss.transform.position.WithX(progress.CurrentValue);
							},
							slideCompletion =>
							{
								boss.BossAnimator.PlayIdle();

								boss.LookAtPosition(player.transform.position);

								OnAttackFinished();
							});
					});
			});
		}

		private void InstantiateJumpEffect()
		{
			TestMasked3AttacksAnimator attackEffect = Instantiate(effectsAnimationPrefab, boss.transform.position + jumpAnimationLocalPosition, Quaternion.identity);

			attackEffect.Initialize(damage, false);

			attackEffect.PlayDust6();

			// The dust effect is flipped when the boss faces right.
			if (boss.Forward == Vector2.right)
			{
				attackEffect.Flip();
			}

			attackEffects.Add(attackEffect.gameObject);

			boss.BossAnimator.PlayJump();
		}

		private void InstantiateFallEffect(Vector3 position, bool isLeft)
		{
			TestMasked3AttacksAnimator attackEffect = Instantiate(effectsAnimationPrefab, boss.transform.position + position, Quaternion.identity);

			attackEffect.Initialize(damage, false);

			attackEffect.PlayDust4Once();

			if (isLeft)
			{
				attackEffect.Flip();
			}

			attackEffects.Add(attackEffect.gameObject);
		}
	}
}
