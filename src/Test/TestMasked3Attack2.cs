/*
 * Ground attack, allowed only when the boss is outside the span between the limits and is not
 * blinked out. It faces the player, schedules a dust-3 effect after dust3Time and plays attack 2.
 * When that ends it spawns dust 4, then plays a pullback before going idle and reporting
 * completion. Both dust effects use a local offset mirrored by the boss's facing, carry
 * effectsDamage, and are added to attackEffects.
 */
using Gamelogic.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
	public class TestMasked3Attack2 : TestBossAttack
	{
		[SerializeField] private Vector3 leftLimit = Vector3.zero;
		[SerializeField] private Vector3 rightLimit = Vector3.zero;

		[Header("Effects")]
		[SerializeField] private TestMasked3AttacksAnimator effectsAnimatorPrefab = null;
		[SerializeField] private Vector3 dust3LocalPosition = Vector3.zero;
		[SerializeField] private Vector3 dust4LocalPosition = Vector3.zero;
		[SerializeField] private float dust3Time = 0;
		[SerializeField] private int effectsDamage = 0;

		public override bool AttackPrerequisites()
		{
			var bossPosition = boss.transform.position;
			// Only a position strictly between the limits blocks the attack, so a boss standing
			// exactly on a limit's x may still attack.
			if (bossPosition.x > leftLimit.x && bossPosition.x < rightLimit.x)
			{
				return false;
			}
			
			return !boss.IsBlinkedOut;
		}

		public override void AttackRequirement()
		{
			boss.LookAtPosition(player.transform.position);
			DoAttack();
		}

		public override void DoAttack()
		{
			attackCoroutines.Add(Invoke(InstantiateDust3, dust3Time));
			boss.BossAnimator.PlayOnceAttack2(() =>
			{
				InstantiateDust4();
				boss.BossAnimator.PlayAttack2Pullback(() =>
				{
					boss.BossAnimator.PlayIdle();
					OnAttackFinished();
				}, 1);
			}, 1);
		}

		public void InstantiateDust3()
		{
			// The offset's x is negated when the boss faces right: a local x of 0.5 becomes -0.5,
			// so the configured value holds for a left-facing boss.
			Vector3 local = dust3LocalPosition.WithX(boss.Forward == Vector2.right ? -dust3LocalPosition.x : dust3LocalPosition.x);
			var dust3 = Instantiate(effectsAnimatorPrefab, boss.transform.position + local, Quaternion.identity);
			dust3.Initialize(effectsDamage);
			dust3.PlayDust3();
			if(boss.Forward == Vector2.left)
			{
				dust3.Flip();
			}
			attackEffects.Add(dust3.gameObject);
		}

		public void InstantiateDust4()
		{
			Vector3 local = dust4LocalPosition.WithX(boss.Forward == Vector2.right ? -dust4LocalPosition.x : dust4LocalPosition.x);
			var dust4 = Instantiate(effectsAnimatorPrefab, boss.transform.position + local, Quaternion.identity);
			dust4.Initialize(effectsDamage);
			dust4.PlayDust4Once();
			if (boss.Forward == Vector2.left)
			{
				dust4.Flip();
			}
			attackEffects.Add(dust4.gameObject);
		}
	}
}
