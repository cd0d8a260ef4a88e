/*
 * Scene screen that holds a serialized PlayerStatusData; its show, hide and animation hooks are
 * all empty, so showing or hiding it runs no code of its own.
 */
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestPauseMenuScreenEngine : SceneScreen
    {
        [SerializeField]
        private PlayerStatusData playerStatusData;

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
