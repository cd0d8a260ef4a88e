using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using TMPro;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A text box at the top or the bottom of the screen: shows the lines of its TextBoxData one at a time,
    /// the next one on each Interact press, and closes after the last.
    /// </summary>
    public class TestTextBoxDialog : JoystickBaseDialog
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Elements")]
        [SerializeField]
        private Transform textBox;
        [SerializeField]
        private TextMeshProUGUI bodyTextWidget;

        [Header("Positions")]
        [SerializeField]
        private Transform topPosition;
        [SerializeField]
        private Transform bottomPosition;

        /// <summary>
        /// The TextBoxData whose lines are shown. It is set on each Initialize.
        /// </summary>
        private TextBoxData textBoxData;
        /// <summary>
        /// Index of the line on screen. Interact moves it forward by one.
        /// </summary>
        private int currentLineIndex;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize(TextBoxData textBoxData, Player player)
        {
            this.textBoxData = textBoxData;

            // The player no longer gets input while the box is open: stop it where it stands.
            if (player != null)
            {
                player.StopAllMovement();
            }

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayTextDialogOpenSound(transform);
            // Opens on the first line. With no lines the body is empty, and the first Interact
            // closes the box.
            ShowLine(0);
        }

        public void SetTopPosition()
        {
            // Moves the box to the marker's world position. Call it after Initialize or before;
            // the text does not depend on it.
            textBox.position = topPosition.position;
        }

        public void SetBottomPosition()
        {
            textBox.position = bottomPosition.position;
        }

        protected override void InputUpdateHandler(InputData data)
        {
            // Only the press frame of Interact counts. A held button or any other action is
            // ignored.
            if (data.ActionNameId != ActionName.Interact || !data.ButtonDown)
            {
                return;
            }

            // With 3 lines, index 2 gives 3 < 3, which is false, so that press closes the box
            // instead of showing more.
            if (currentLineIndex + 1 < textBoxData.Lines.Count)
            {
                ShowLine(currentLineIndex + 1);
                return;
            }

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayTextDialogCloseSound(transform);
            Close();
        }

        private void ShowLine(int lineIndex)
        {
            currentLineIndex = lineIndex;
            // An index past the end shows empty text instead of throwing.
            bodyTextWidget.text = textBoxData.Lines.Count > lineIndex ? textBoxData.Lines[lineIndex] : string.Empty;
        }
    }
}
