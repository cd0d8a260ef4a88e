/*
 * Resets the fight by returning every background animator to the clip named by
 * TestKaizoBossBackgrounds.Idle.
 */
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3BossFightController : TestBossFightController
    {
        protected override void ResetBossFight()
        {
            backgrounds.ForEach(
                animator => animator.Play(TestKaizoBossBackgrounds.Idle.ToString()));
        }
    }
}
