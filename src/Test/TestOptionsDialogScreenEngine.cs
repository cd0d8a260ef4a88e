/*
 * Screen whose constructor, animation and lifecycle overrides all have empty bodies and none calls
 * its base, so showing or hiding it does nothing of its own.
 */
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.UI;

namespace ObveRio.LinkedMask.Test
{
	public class TestOptionsDialogScreenEngine : SceneScreen
	{
		public TestOptionsDialogScreenEngine()
		{
		}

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
