/*
 * Initializes the Kaizo boss section in order: the boss first, then the fight controller with that
 * boss and the inherited player, then each background blink.
 */
namespace ObveRio.LinkedMask.Engine
{
	using Creator.Extensions;
	using System.Collections.Generic;
	using Test;
	using UnityEngine;

	public class Tower3BossKaizoScreenEngine : GameStageSectionScreenEngine
	{
		[Group("Boss Kaizo")]
		[SerializeField]
		private TestKaizoBoss boss;
		[SerializeField]
		private TestBossFightController bossFight;
		[SerializeField]
		private List<TestMasked3BackgroundBlink> blinks;

		protected override void InitializeInternalData()
		{
			boss.Initialize();

			bossFight.Initialize(boss, player);

			blinks.ForEach(blink => blink.Initialize());
		}
	}
}
