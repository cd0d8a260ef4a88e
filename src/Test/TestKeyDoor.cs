/*
 * Runs a door that a key opens and that then offers a prompt leading to a screen change.
 * Initialize picks the starting state: an open door listens at the prompt trigger, and a closed
 * one listens at the key trigger for UseKey. UseKey waits keyToDoorDelayTime, flies the key along
 * a Bezier curve, lets it play its use animation and then calls OpenDoor, which switches over to
 * the prompt behaviour. While this runs, the next landing calls PlayerSetupHandler, which stops
 * the player and swaps input handling until OpenDoor restores it.
 */
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.InputConfiguration;
using System;
using CustomBezierCurve;
using UnityEngine;
using DigitalRuby.Tween;
using ObveRio.Creator.ThirdPartyExtension;

namespace ObveRio.LinkedMask.Test
{
    public class TestKeyDoor : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField] private ScreenChange screenChange;
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private SpriteAnimator promptPrefab;
        [SerializeField] private Transform promptPosition;
        [SerializeField] private OnTrigger2DAction promptTrigger;
        [SerializeField] private OnTrigger2DAction keyTrigger;
        [SerializeField] private Transform playerSpawn;

        [Header("Configuration")]
        [SerializeField] private float keyToDoorDelayTime;
        [Header("Animation Configuration")]
        [SerializeField] private PixelPerfectBezierCurve leftBezierCurve;
        [SerializeField] private PixelPerfectBezierCurve rightBezierCurve;
        [SerializeField] private float keyAnimationTime;

        private Player player;
        private SpriteAnimator prompt;
        private bool isOpen;
        private PixelPerfectBezierCurve currentBezierCurve;
        private Transform firstPoint;

        public Transform PlayerSpawn => playerSpawn;

        /// <summary>
        /// screenChange stays inactive until EnableScreenChange turns it on.
        /// </summary>
        public void Awake()
        {
            screenChange.gameObject.SetActive(false);
        }

        public void Initialize(Player player, bool isOpenFromStart)
        {
            if (isOpenFromStart)
            {
                isOpen = true;

                keyTrigger.Collider2D.enabled = false;

                animator.ShowFrameFromStart("Open");
            }
            else
            {
                animator.ShowFrameFromStart("Close");

                // The key trigger is on only if the player already carries a key. Otherwise it
                // waits for OnKeySpawned, which leaves it off if the door has opened by then.
                if (player.PlayerStatus.KeyObject != null)
                {
                    keyTrigger.Collider2D.enabled = true;
                }
                else
                {
                    keyTrigger.Collider2D.enabled = false;

                    player.PlayerStatus.OnKeySpawned += () =>
                    {
                        keyTrigger.Collider2D.enabled = !isOpen;
                    };
                }
            }

            // Stored after the trigger setup; UseKey and the prompt handlers read this field, not
            // the parameter.
            this.player = player;

            // Exactly one set of trigger handlers is attached: the prompt handlers when open,
            // UseKey when closed. OpenDoor attaches the prompt handlers later.
            if (isOpenFromStart)
            {
                promptTrigger.OnTriggerEnter += ShowPrompt;
                promptTrigger.OnTriggerExit += HidePrompt;
            }
            else
            {
                keyTrigger.OnTriggerEnter += UseKey;
            }
        }

        public void TogglePromptTrigger(bool isColliderEnabled)
        {
            promptTrigger.Collider2D.enabled = isColliderEnabled;
        }

        private void ShowPrompt()
        {
            if (!isOpen)
            {
                return;
            }

            // The Up press reaches EnableScreenChange only while the player stays in the prompt
            // trigger, because HidePrompt unsubscribes it.
            player.OnButtonUpPressed += EnableScreenChange;

            prompt = Instantiate(promptPrefab, promptPosition.position, Quaternion.identity);
            prompt.Play("Idle");
        }

        private void HidePrompt()
        {
            player.OnButtonUpPressed -= EnableScreenChange;

            if (prompt != null)
            {
                Destroy(prompt.gameObject);
            }
        }

        private void EnableScreenChange()
        {
            // Unsubscribing first makes the screen change fire once for each prompt entry.
            player.OnButtonUpPressed -= EnableScreenChange;

            screenChange.gameObject.SetActive(true);
        }

        private void UseKey()
        {
            // Touching the door without a key does nothing, and the trigger stays enabled for a
            // later attempt.
            if (player.PlayerStatus.KeyObject == null)
            {
                return;
            }

            PlayerDataManager.Instance.UpdateCurrentStageKeyDoorOpened();

            // Disabled so the key sequence can start only once.
            keyTrigger.Collider2D.enabled = false;

            //Before starting any key animation, make sure the player is grounded, this is for the cases the player uses the key when jumping
            player.PlayerMovement.PixelPhysics2D.OnGrounded += PlayerSetupHandler;

            //Add a delay before starting the key animation, to help players better understand what happened
            TweenFactoryExtension.Delay(null, keyToDoorDelayTime, completion =>
            {
                StartKeyAnimation();
            });
        }

        private void StartKeyAnimation()
        {
            TestKey key = player.PlayerStatus.KeyObject;
            key.IsLive = false;
            key.ResetKeyAnimatorPosition();

            // The curve follows the player's side. A player X of 5 against a door X of 3 picks
            // rightBezierCurve, and equal X picks leftBezierCurve.
            currentBezierCurve = player.transform.position.x > transform.position.x ? rightBezierCurve : leftBezierCurve;
            firstPoint = currentBezierCurve.GetAnchorPoints()[0].transform;
            // The first anchor is moved onto the key, so the flight starts where the key is.
            firstPoint.position = key.transform.Position;

            MoveOnBezierCurve(key, currentBezierCurve, keyAnimationTime);
        }

        private void MoveOnBezierCurve(TestKey key, PixelPerfectBezierCurve bezierCurve, float curveTime, Action onMovementEnd = null)
        {
            // A linear tween runs from 0 to 1 over curveTime, and each step puts the key at that
            // fraction of the curve, with 0.5 being halfway. At the end the key plays its use
            // animation, and OpenDoor follows.
            TweenFactory.Tween(null, 0.0f, 1.0f, curveTime, TweenScaleFunctions.Linear, progress =>
            {
                key.transform.Position = bezierCurve.GetPointAt(progress.CurrentValue);
            }, completion =>
            {
                key.AnimateUse(() => OpenDoor());
            });
        }

        /// <summary>
        /// Runs on the first landing after UseKey. It switches input to Default with an empty
        /// callback section, stops all movement, then unsubscribes itself so it runs once.
        /// </summary>
        private void PlayerSetupHandler()
        {
            GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.Default.ToString());

            Action<InputData> acceptInput = inputData =>
            {

            };

            GameMaster.Instance.InputController.CreateCallbackSection(acceptInput);

            player.StopAllMovement();

            player.PlayerMovement.PixelPhysics2D.OnGrounded -= PlayerSetupHandler;
        }

        private void OpenDoor()
        {
            // This guard stops a second call from replaying the opening or attaching the prompt
            // handlers twice.
            if (isOpen)
            {
                return;
            }

            animator.PlayOnce("Opening", () =>
            {
                animator.ShowFrameFromStart("Open");
            });

            promptTrigger.OnTriggerEnter += ShowPrompt;
            promptTrigger.OnTriggerExit += HidePrompt;

            isOpen = true;

            // Turning the collider off and on lets physics report the overlap again, so a player
            // already standing in the trigger can get the prompt without leaving.
            promptTrigger.Collider2D.enabled = false;
            promptTrigger.Collider2D.enabled = true;

            // Removes the landing handler in case the player has not landed yet. Then it sets
            // input to GamePlay and removes the callback section that PlayerSetupHandler created.
            player.PlayerMovement.PixelPhysics2D.OnGrounded -= PlayerSetupHandler;

            GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.GamePlay.ToString());
            GameMaster.Instance.InputController.RemoveCallbackSection();
        }
    }
}
