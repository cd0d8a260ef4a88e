/*
 * Test screen for kaizo blocks. Before showing, it initializes the camera, each listed block and
 * the player, in that order; after showing, it calls ActivateState on the blocks and then on the
 * player. The animation and hide hooks do nothing.
 */
using System.Collections.Generic;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
  public class TestKaizoBlockScreenEngine : SceneScreen
  {
    [SerializeField]
    private Player player;
    [SerializeField]
    private TestPixelPerfectCamera2D mainCamera;
    [SerializeField]
    private List<TestKaizoBlock> kaizoBlocks;

    public override void ScreenBeforeShows()
    {
      mainCamera.Initialize();
      kaizoBlocks.ForEach(kaizoBlock => kaizoBlock.Initialize());
      player.Initialize();
    }

    public override void AnimateIn(float progress)
    {
    }

    public override void ScreenAfterShows()
    {
      kaizoBlocks.ForEach(kaizoBlock => kaizoBlock.ActivateState());
      player.ActivateState();
    }

    public override void ScreenBeforeHides()
    {
    }

    public override void AnimateOut(float progress)
    {
    }
  }
}
