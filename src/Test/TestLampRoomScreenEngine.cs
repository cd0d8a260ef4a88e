/*
 * A SceneScreen subclass whose show, hide and animation overrides all have empty bodies, so it
 * adds no behaviour to the screen's lifecycle callbacks.
 */
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestLampsScreenEngine : SceneScreen
    {
        public override void AnimateIn(float progress)
        {
        }

        public override void AnimateOut(float progress)
        {
        }

        public override void ScreenAfterShows()
        {
        }

        public override void ScreenBeforeHides()
        {
        }

        public override void ScreenBeforeShows()
        {
        }
    }
}
