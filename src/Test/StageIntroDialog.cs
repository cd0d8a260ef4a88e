/*
 * Dialog that shows a stage-specific animation named after the Stage enum member. Initialize
 * stores the stage and shows its first frame. CloseDialog plays that animation once from index 1
 * and closes the dialog when it finishes. The input hook is empty, so joystick input has no
 * effect.
 */
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestStageIntroCinematicDialog : GraphicInterface.JoystickBaseDialog
    {   
        #region Inspector Configuration

        [Header("Elements")]
        [SerializeField] private SpriteAnimator animator;

        #endregion

        #region Members

        private Stage stageAnimation;
        
        #endregion

        #region Public methods
        
        public void Initialize(Stage stage)
        {
            stageAnimation = stage;
            animator.ShowFrameFromStart(stageAnimation.ToString());
        }

        public void CloseDialog()
        {
            animator.PlayOnceFromIndex(stageAnimation.ToString(), 1, Close);
        }

        #endregion

        #region Private methods

        protected override void InputUpdateHandler(InputData data)
        {
        }

        #endregion
    }
}
