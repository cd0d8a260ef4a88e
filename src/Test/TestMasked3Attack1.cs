/*
 * Attack that is always allowed: the boss faces the player and plays attack 1, then goes idle and
 * reports completion when the animation calls back.
 */
using Gamelogic.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
	public class TestMasked3Attack1 : TestBossAttack
	{
		public override bool AttackPrerequisites()
		{
			return true;
		}

		public override void AttackRequirement()
		{
			boss.LookAtPosition(player.transform.position);
			DoAttack();
		}

		public override void DoAttack()
		{
			boss.BossAnimator.PlayAttack1(() =>
			{
				boss.BossAnimator.PlayIdle();
				OnAttackFinished();
			});
		}
	}
}
