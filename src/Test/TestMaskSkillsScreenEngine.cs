/*
 * Test screen for mask skills: once the screen has shown, it initializes the player and then
 * activates its state. Every other screen hook is left empty.
 */
namespace ObveRio.LinkedMask.Test
{
    using ObveRio.Creator.Screens;
    using UnityEngine;

    public class TestMaskSkillsScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;

        public override void ScreenBeforeShows()
        {
        }

        public override void AnimateIn(float progress)
        {
        }

        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides()
        {
        }

        public override void AnimateOut(float progress)
        {
        }

        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();
        }
    }
}
