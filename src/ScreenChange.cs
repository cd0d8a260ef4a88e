/*
 * Walks the player off-screen and then requests the next screen when a collider on one of the
 * configured layers enters this trigger. The trigger handler takes over input and the player. A
 * coroutine waits until the player passes walkingOutPoint. ShowNextScreen then stores the player
 * status and picks which section to load.
 */
using ObveRio.Creator;
using ObveRio.LinkedMask.Test;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class ScreenChange : SGMonoBehaviour
    {
        [SerializeField] private bool testShowCredits;
        [SerializeField] private StageSection nextStageSection;
        [SerializeField] private LayerMask detectForAttackLayerMask;
        [SerializeField] private PixelPerfectBoxCollider2D limitCollider2D;

        [Header("Configuration")] [SerializeField]
        private Transform walkingOutPoint;
        
        [Header("Hand Room Only")] [SerializeField]
        private StageSection nextStageIfBossDefeated;

        private Player player;

        private void OnTriggerEnter2D(Collider2D collider)
        {
            // Layer bit test: an object on layer 8 gives 1 << 8 = 256, so the handler continues
            // only when bit 256 is set in the mask.
            if ((detectForAttackLayerMask & (1 << collider.gameObject.layer)) ==
                0)
            {
                return;
            }
            
            // Input switches to Default mode and gets a handler that ignores the input data it
            // receives.
            GlobalSingleton<GameMaster>.Instance.InputController.ChangeInputGameMode(InputConfiguration.InputGameMode
                .Default
                .ToString());
            GlobalSingleton<GameMaster>.Instance.InputController.CreateCallbackSection(inputData =>
            {
            });
            
            // The Player is looked up on the parent of the entering collider, not on the
            // collider's own object.
            player = collider.transform.parent.GetComponent<Player>();

            player.IsInmortal = true;
            player.StopAllMovement();
            // This constant rightward input is what moves the player toward the x position that
            // TransitionOutScreen waits for.
            player.ExternalInput(1f, 0f);
            limitCollider2D.Disable();
            
            StartCoroutine(TransitionOutScreen());
        }

        private System.Collections.IEnumerator TransitionOutScreen()
        {
            while (player.transform.position.x < walkingOutPoint.position.x)
            {
                yield return null;
            }

            player.FlipPlayer();
            ShowNextScreen();
        }

        private void ShowNextScreen()
        {
            player.StopAllMovement();

            GlobalSingleton<PlayerDataManager>.Instance.SetPlayerStatusData(player.PlayerStatus);
            
            // testShowCredits is checked first and overrides both routes. The alternate section is
            // used only when the current section is Hand and the current stage's boss is marked
            // defeated.
            if (testShowCredits)
            {
                GlobalSingleton<GameMaster>.Instance.SceneScreensManager.ShowCreditsScreen();
            }
            else if (GlobalSingleton<PlayerDataManager>.Instance.CurrentStageSection == StageSection.Hand && 
                GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyCurrentStageStatusData.BossDefeated)
            {
                GlobalSingleton<GameMaster>.Instance.SceneScreensManager.ShowScreen(
                    GlobalSingleton<PlayerDataManager>.Instance.CurrentStage, nextStageIfBossDefeated);
            }
            else
            {
                GlobalSingleton<GameMaster>.Instance.SceneScreensManager.ShowScreen(
                    GlobalSingleton<PlayerDataManager>.Instance.CurrentStage, nextStageSection);
            }
        }
    }
}
