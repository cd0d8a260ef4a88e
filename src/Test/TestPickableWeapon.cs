/*
 * Runs a weapon pickup cutscene. Initialize resolves the stage's weapon, shows its Idle animation
 * and waits for the trigger. The first entry slows time, fades to white, unlocks the weapon on the
 * player and holds input. After textboxDelay it fades back from white and opens a text dialog.
 * Closing that dialog hides the pickup, moves the player to finalPosition, restores the door
 * prompt and grounded sound, and fades back in with the HUD.
 */
using DigitalRuby.Tween;
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.ThirdPartyExtension;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using System;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestPickableWeapon : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField] private WeaponsData playerWeaponsData;
        [SerializeField] private OnTrigger2DAction trigger2DAction;
        [SerializeField] private SpriteAnimator weapon;
        [SerializeField] private SpriteRenderer whiteScreen;
        [SerializeField] private GameObject hud;
        [SerializeField] private SpriteAnimator shine;
        [SerializeField] private TestKeyDoor keyDoor;

        [Header("Configuration")]
        [SerializeField] private float fadeToWhiteDuration;
        [SerializeField] private float fadeFromWhiteDuration;
        [SerializeField] private Transform finalPosition;
        [SerializeField] private float slowmotionTimescale;
        [SerializeField] private float textboxDelay;
        [SerializeField] private TextBoxData textBoxData;

        private Player player;
        private PlayerWeapon playerWeapon;

        public void Initialize(Stage currentStage)
        {
            trigger2DAction.OnTriggerEnter += PickUpWeapon;

            whiteScreen.enabled = false;
            // playerWeapon must be set before SetWeapon, which uses it as the lookup key.
            playerWeapon = currentStage.ToPlayerWeapon();

            SetWeapon();
        }

        private void PickUpWeapon()
        {
            // The door prompt is off for the whole sequence and comes back in OnCloseHandler.
            // keyDoor is optional.
            if (keyDoor != null)
            {
                keyDoor.TogglePromptTrigger(false);
            }

            // Unsubscribed at once, so the pickup runs only once.
            trigger2DAction.OnTriggerEnter -= PickUpWeapon;

            player = trigger2DAction.ObjectCollider.GetComponentInParent<Player>();
            player.SetGroundedSoundActive(false);

            // Slow motion lasts only through the fade to white; its completion sets timeScale back
            // to 1.
            Time.timeScale = slowmotionTimescale;

            Transition transition = GameMaster.Instance.TransitionsManager.RequestFadeToWhiteTransition();

            transition.AutoPlay(fadeToWhiteDuration, () =>
            {
                Time.timeScale = 1.0f;

                // Default mode with an empty callback section holds input until the second fade
                // completes and RemoveCallbackSection is called.
                GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.Default.ToString());

                Action<InputData> acceptInput = inputData =>
                {

                };

                GameMaster.Instance.InputController.CreateCallbackSection(acceptInput);

                transition.Close();
                // whiteScreen is turned on as the transition closes and stays on until the dialog
                // closes.
                whiteScreen.enabled = true;
                hud.gameObject.SetActive(false);

                player.UnlockWeapon(playerWeapon);

                // Runs after textboxDelay. The dialog opens only when the fade from white
                // completes.
                Invoke(() =>
                {
                    Transition transition2 = GameMaster.Instance.TransitionsManager.RequestFadeFromWhiteTransition();

                    transition2.AutoPlay(fadeToWhiteDuration, () =>
                    {
                        transition2.Close();

                        GameMaster.Instance.InputController.RemoveCallbackSection();

                        TestTextBoxDialog textDialog = GameMaster.Instance.DialogsManager.RequestTextDialog(InputGameMode.GamePlay) as TestTextBoxDialog;
                        textDialog.SetBottomPosition();
                        textDialog.Initialize(textBoxData, player);
                        textDialog.OnClose += OnCloseHandler;
                    });
                }, textboxDelay);
            });
        }

        private void OnCloseHandler()
        {
            weapon.enabled = false;
            whiteScreen.enabled = false;
            shine.VisualSpriteAnimatorImplementation.Hide();
            weapon.VisualSpriteAnimatorImplementation.Hide();

            // The player is moved to finalPosition before the final fade from white starts.
            player.transform.position = finalPosition.position;

            if (keyDoor != null)
            {
                keyDoor.TogglePromptTrigger(true);
            }

            player.SetGroundedSoundActive(true);

            Transition transition = GameMaster.Instance.TransitionsManager.RequestFadeFromWhiteTransition();

            // The HUD comes back only after this fade completes.
            transition.AutoPlay(fadeFromWhiteDuration, () =>
            {
                transition.Close();
                hud.gameObject.SetActive(true);
            });
        }

        public void SetWeapon()
        {
            var weaponsCollection = playerWeaponsData.GetWeaponsCollectionData();
            weapon.SpriteAnimationCollection = weaponsCollection[playerWeapon].GetPlayerWeaponAnimationData();

            weapon.Play("Idle");
        }
    }
}
