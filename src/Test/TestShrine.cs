/*
 * A shrine that shows a prompt while the player is inside its trigger and, when the up button is
 * pressed there, opens a gameplay text dialog with its text data at the top. Entering subscribes
 * the button handler and instantiates the prompt; exiting unsubscribes it and destroys the prompt.
 * ResetState destroys any prompt that remains.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
  public class TestShrine : SGMonoBehaviour, IResettable
  {
    [SerializeField]
    private OnTrigger2DAction triggerField;
    [SerializeField]
    private TextBoxData textBoxData;
    [SerializeField]
    private SpriteAnimator promptPrefab;
    [SerializeField]
    private Transform promptPosition;

    private SpriteAnimator prompt;
    private Player player;

    public void Initialize(Player player)
    {
      this.player = player;

      triggerField.OnTriggerEnter += OnPlayerEnter;
      triggerField.OnTriggerExit += OnPlayerExit;
      ResetState();
    }

    public void ResetState()
    {
      if (prompt != null)
      {
        Destroy(prompt.gameObject);
      }
    }

    private void OnPlayerEnter()
    {
      player.OnButtonUpPressed += OpenTextBox;
      // Each entry creates a new prompt and replaces the reference, so only the latest prompt is
      // tracked.
      prompt = Instantiate(promptPrefab, promptPosition.position, Quaternion.identity);
      prompt.Play("Idle");
    }

    private void OnPlayerExit()
    {
      player.OnButtonUpPressed -= OpenTextBox;
      Destroy(prompt.gameObject);
    }

    private void OpenTextBox()
    {
      TestTextBoxDialog dialog = GlobalSingleton<GameMaster>.Instance.DialogsManager.RequestTextDialog(InputConfiguration.InputGameMode.GamePlay);
      dialog.Initialize(textBoxData, player);
      dialog.SetTopPosition();
    }

    public void SaveState()
    {
    }

    public void ActivateState()
    {
    }
  }
}
