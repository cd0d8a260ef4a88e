/*
 * A checkpoint that takes the last character of its sprite enum value's name to pick its clip set.
 * It idles on Initialize. On its first activation it plays a sound, runs the transition clip once
 * and then plays the save clip. A serializable optional wrapper lets other components hold an
 * optional reference to it.
 */
using System.Linq;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    [System.Serializable]
    public class OptionalCheckpointAnimation : Gamelogic.Extensions.Optional<TestCheckpointAnimation> {}

    public class TestCheckpointAnimation : SGMonoBehaviour
    {
        #region Elements

        [SerializeField]
        private SpriteAnimator animator;

        [SerializeField]
        private ChekpointSprite sprite;

        private char spriteNumber;
        private bool isOn;

        #endregion
        
        public void Initialize()
        {
            // The last character of the enum name is appended to every clip name; example: a value
            // named Sprite2 gives the idle clip Idle2.
            spriteNumber = sprite.ToString().ElementAt(sprite.ToString().Length - 1);
            animator.Play(CheckPointAnimation.Idle.ToString() + spriteNumber);
            isOn = false;
        }

        public void ActivateCheckpoint()
        {
            // Activations after the first are ignored until Initialize clears the flag.
            if(isOn)
            {
                return;
            }

            ObveRio.Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayCheckpointSound(transform);

            isOn = true;
            animator.PlayOnce(CheckPointAnimation.IdleToSave + spriteNumber.ToString(), () =>
            {
                animator.Play(CheckPointAnimation.Save + spriteNumber.ToString());
            });
        }
    }
}
