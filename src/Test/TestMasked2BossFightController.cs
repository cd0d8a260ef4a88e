/*
 * Boss-fight reset that only returns each background to its Idle animation, named by the enum
 * value's string.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
	public class TestMasked2BossFightController : TestBossFightController
	{
		protected override void ResetBossFight()
		{
            foreach (var background in backgrounds)
            {
				background.Play(TestKaizoBossBackgrounds.Idle.ToString());
            }
		}
	}
}
