/*
 * Ends the intro level. When the trigger fires, it finds the Player above the entering collider,
 * puts it into its cinematic state with an input of 1 on the first axis, and waits each frame
 * until the player's x reaches endPosition's x. It then marks the current stage level finished and
 * shows the stage select screen.
 */
using System.Collections;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
  public class TestIntroLevelEnd : SGMonoBehaviour
  {
    [SerializeField]
    private OnTrigger2DAction trigger;
    [SerializeField]
    private Transform endPosition;

    private Player player;
    private Transform playerTransform;

    private void Start()
    {
      trigger.OnTriggerEnter += StartEndAnimation;
    }

    private void StartEndAnimation()
    {
      player = trigger.ObjectCollider.GetComponentInParent<Player>();
      playerTransform = player.transform;
      StartCoroutine(WalkOut());
    }

    private IEnumerator WalkOut()
    {
      player.ChangeStateToCinematic();
      player.ExternalInput(1f, 0);
      while (playerTransform.position.x < endPosition.position.x)
      {
        yield return null;
      }
      GlobalSingleton<PlayerDataManager>.Instance.UpdateCurrentStageLevelFinished();
      GlobalSingleton<GameMaster>.Instance.SceneScreensManager.ShowStageSelectScreen();
    }
  }
}
