/*
 * Shows the coins a player has collected as sprite animators over a row of slot images, then plays
 * a closing sequence. Initialize hides every coin and replays the get animation for each collected
 * one. DeactivateCoinsOverTimeHandler starts a chain of coroutines. The chain hides coins from
 * last to first, raises OnAllCoinsCounted, then disables slots in mirrored pairs from the outside
 * in. The last slot step sets isBackgroundClosed, which makes FixedUpdate slide the two end images
 * together until they nearly meet. Each coroutine in the chain goes into widgetCoroutines, so
 * ResetWidgetAnimations and DeactivateWidgetHandler can stop the sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Test
{
    public class TestCoinsWidget : SGMonoBehaviour
    {
        public delegate void AllCoinsCounted();
        public event AllCoinsCounted OnAllCoinsCounted;

        [Header("Elements")]
        [SerializeField] private List<SpriteAnimator> coins = default;
        [SerializeField] private List<Image> slots = default;
        [SerializeField] private Image leftImage = default;
        [SerializeField] private Image rightImage = default;

        [Header("Configuration")]
        [SerializeField] private float hideCoinTimeInterval = default;
        [SerializeField] private float endCloseSpeed = default;

        /// <summary>
        /// Both walk backward from the end of their lists; Initialize sets each to the last index.
        /// </summary>
        private int coinIndex = default;
        private int slotIndex = default;

        private bool isBackgroundClosed;

        /// <summary>
        /// True when the player holds as many coins as there are coin animators;
        /// ResetWidgetAnimations skips restoring the visuals in that case.
        /// </summary>
        private bool keySpawned;

        private float widgetCloseSpeed;

        private Vector3 leftImageDefaultPosition;
        private Vector3 rightImageDefaultPosition;

        private List<Coroutine> widgetCoroutines;

        private void Start()
        {
            widgetCoroutines = new List<Coroutine>();
            // Cached once so ResetWidgetAnimations can put the end images back after CloseEnds has
            // moved them.
            leftImageDefaultPosition = leftImage.transform.position;
            rightImageDefaultPosition = rightImage.transform.position;
        }

        public void Initialize(PlayerStatusData playerStatusData)
        {
            // Set before ResetWidgetAnimations, which reads it to decide whether to restore the
            // widget.
            keySpawned = playerStatusData.Coins.Count == coins.Count;
            ResetWidgetAnimations();
            coinIndex = coins.Count - 1;
            slotIndex = slots.Count - 1;
            DeactivateAllCoins();
            foreach (var activeCoin in playerStatusData.Coins)
            {
                ActivateCoin(activeCoin);
            }

            // Turns a speed into a distance per fixed step: with fixedDeltaTime 0.02 and
            // endCloseSpeed 50, each FixedUpdate moves an end image by 1 unit.
            widgetCloseSpeed = Time.fixedDeltaTime * endCloseSpeed;
        }

        private void FixedUpdate()
        {
            CloseEnds();
        }

        private void ActivateCoin(Coin coinIndex)
        {
            // Coin1 to Coin5 map to coins[0] to coins[4], so the list needs at least five entries;
            // any other value throws.
            switch (coinIndex)
            {
                case Coin.Coin1:
                    coins[0].VisualSpriteAnimatorImplementation.Show();
                    coins[0].PlayOnce("CoinGet");
                    break;
                case Coin.Coin2:
                    coins[1].VisualSpriteAnimatorImplementation.Show();
                    coins[1].PlayOnce("CoinGet");
                    break;
                case Coin.Coin3:
                    coins[2].VisualSpriteAnimatorImplementation.Show();
                    coins[2].PlayOnce("CoinGet");
                    break;
                case Coin.Coin4:
                    coins[3].VisualSpriteAnimatorImplementation.Show();
                    coins[3].PlayOnce("CoinGet");
                    break;
                case Coin.Coin5:
                    coins[4].VisualSpriteAnimatorImplementation.Show();
                    coins[4].PlayOnce("CoinGet");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(coinIndex), coinIndex, null);
            }
        }

        private IEnumerator DeactivateCoinsByTime()
        {
            coins[coinIndex].PlayOnce("CoinGet", () =>
                {
                    coins[coinIndex].VisualSpriteAnimatorImplementation.Hide();
                }, false, hideCoinTimeInterval
            );

            // Each step schedules the next one as a new coroutine instead of looping, so every
            // step is stored and can be stopped. With five coins, coinIndex goes 4, 3, 2, 1, 0,
            // and the event fires after the fifth wait.
            yield return new WaitForSeconds(hideCoinTimeInterval);
            if (coinIndex > 0)
            {
                coinIndex--;
                widgetCoroutines.Add(StartCoroutine(DeactivateCoinsByTime()));
                yield break;
            }

            OnAllCoinsCounted();
            widgetCoroutines.Add(StartCoroutine(DeactivateSlotsByTime()));
        }

        private IEnumerator DeactivateSlotsByTime()
        {
            // Reversing the list turns slotIndex into its mirror index, Count-1-slotIndex, so each
            // step disables one slot from each end; the second Reverse restores the order.
            slots[slotIndex].enabled = false;
            slots.Reverse();
            slots[slotIndex].enabled = false;
            slots.Reverse();

            yield return new WaitForSeconds(hideCoinTimeInterval);
            // Stops at the middle. With six slots the steps disable 5 and 0, then 4 and 1, then 3
            // and 2, and 3 > 3 fails; with five slots the last step disables slot 2 twice.
            if (slotIndex > slots.Count / 2)
            {
                slotIndex--;
                widgetCoroutines.Add(StartCoroutine(DeactivateSlotsByTime()));
                yield break;
            }

            isBackgroundClosed = true;
        }

        private void CloseEnds()
        {
            if (!isBackgroundClosed)
            {
                return;
            }

            // The right image moves toward the left image's already updated position, so the gap
            // shrinks by up to twice widgetCloseSpeed per step. Writing the Vector2 result back to
            // position sets z to 0.
            leftImage.transform.position = Vector2.MoveTowards(leftImage.transform.position,
                rightImage.transform.position, widgetCloseSpeed);
            rightImage.transform.position = Vector2.MoveTowards(rightImage.transform.position,
                leftImage.transform.position, widgetCloseSpeed);

            // Once the ends are less than 16 units apart, both images are hidden and the flag is
            // cleared so later steps return early.
            if (Vector2.Distance(leftImage.transform.position, rightImage.transform.position) >= 16) return;
            leftImage.enabled = false;
            rightImage.enabled = false;
            isBackgroundClosed = false;
        }

        private void DeactivateAllCoins()
        {
            foreach (var item in coins)
            {
                item.VisualSpriteAnimatorImplementation.Hide();
            }
        }

        public void ActivateCoinHandler(Coin coin)
        {
            ActivateCoin(coin);
        }

        public void DeactivateCoinsOverTimeHandler()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayAllCoinsCollectedSound(transform);
            widgetCoroutines.Add(StartCoroutine(DeactivateCoinsByTime()));
        }

        public void DeactivateWidgetHandler()
        {
            foreach (var widgetCoroutine in widgetCoroutines)
            {
                if (widgetCoroutine != null)
                {
                    StopCoroutine(widgetCoroutine);
                }
            }
            gameObject.SetActive(false);
        }

        public void ResetWidgetAnimations()
        {
            // Outside the Kaizo stage section the widget is left as it is, including any running
            // coroutines.
            if (GlobalSingleton<PlayerDataManager>.Instance.CurrentStageSection != StageSection.Kaizo)
            {
                return;
            }

            // When the key has spawned the visuals stay as they are and only the coroutines are
            // stopped.
            if (!keySpawned)
            {
                gameObject.SetActive(true);
                leftImage.transform.position = leftImageDefaultPosition;
                rightImage.transform.position = rightImageDefaultPosition;
                leftImage.enabled = true;
                rightImage.enabled = true;
                isBackgroundClosed = false;

                slots.ForEach(slot =>
                {
                    slot.enabled = true;
                });
            }

            foreach (var widgetCoroutine in widgetCoroutines)
            {
                if (widgetCoroutine != null)
                {
                    StopCoroutine(widgetCoroutine);
                }
            }
        }
    }
}
