/*
 * Plays a configured sprite clip when the scene starts, with its forward and play-in-pause flags
 * applied. If the current stage's boss is already defeated, the animator's visual is hidden
 * instead and no clip plays.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class DeactivateOnBossDeathVisualEffect : SGMonoBehaviour
    {
        [SerializeField] 
        private SpriteAnimator animator;
        [SerializeField] 
        private string clipName;
        [SerializeField] 
        private bool playForward;
        [SerializeField] 
        private bool playInPause;

        private void Start()
        {
            if(GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyCurrentStageStatusData.BossDefeated)
            {
                animator.VisualSpriteAnimatorImplementation.Hide();
                return;
            }

            // PlayInPause is set before Play, so the flag is already in place when the clip
            // starts.
            animator.PlayInPause = playInPause;
            animator.Play(clipName, null, playForward, 1f);
        }
    }
}
