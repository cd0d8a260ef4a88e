/*
 * A collectible coin that, once Initialize hooks its trigger, reports its configured Coin to
 * OnCoinPickup subscribers, plays the pickup sound, then disables its collider and hides its
 * sprite. Two flags track pickup: coinPickedUp is the live state, and savedCoinPickedUp is a
 * snapshot that SaveState takes and ResetState restores from. A coin saved as picked up stays
 * hidden on reset, while any other coin is shown and made collectable again.
 */
using ObveRio.Creator;
using Gamelogic.Extensions;
using DigitalRuby.Tween;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestCoinItem : SGMonoBehaviour, IResettable
    {
        public delegate void CoinPickupDelegate(Coin coin);
        public event CoinPickupDelegate OnCoinPickup;

        [Header("Elements")]
        [SerializeField] private OnTrigger2DAction onTrigger2DAction;
        [SerializeField] private SpriteAnimator coinAnimator;
        [SerializeField] private PixelPerfectBoxCollider2D coinCollider;
        [SerializeField] private Transform audioPoint;

        [Header("Configuration")]
        [SerializeField] private Coin coin;

        /// <summary>
        /// Snapshot written only by SaveState and DeactivateCoin; ResetState reads it to decide
        /// whether the coin comes back.
        /// </summary>
        private bool savedCoinPickedUp;

        /// <summary>
        /// Live pickup state, set by CoinPickupHandler and copied into the snapshot on SaveState.
        /// </summary>
        private bool coinPickedUp;

        public void Initialize()
        {
            // subscribe to trigger enter
            onTrigger2DAction.OnTriggerEnter += CoinPickupHandler;

            // set up initial state
            coinAnimator.Play("Idle");
            savedCoinPickedUp = false;
            coinPickedUp = false;
        }

        private void CoinPickupHandler()
        {
            // invoke delegate
            OnCoinPickup.Invoke(coin);

            // play audio
            GameMaster.Instance.AudioManager.PlayCoinPickupSound(audioPoint);

            // disable collider and hide
            coinCollider.Disable();
            coinAnimator.VisualSpriteAnimatorImplementation.Hide();
            coinPickedUp = true;
        }

        public void SaveState()
        {
            savedCoinPickedUp = coinPickedUp;
        }

        public void ResetState()
        {
            // if the coin is mark as picked up then reset it as picked up
            if (savedCoinPickedUp)
            {
                // A saved pickup keeps the coin hidden and disabled; both flags end up true.
                DeactivateCoin();
            }
            // otherwise, reset the coin to its initial state
            else
            {
                coinCollider.Enable();
                coinAnimator.VisualSpriteAnimatorImplementation.Show();
                coinPickedUp = false;
            }
        }

        public void ActivateState() {}

        /// <summary>
        /// Sets the snapshot as well as the live flag, so later ResetState calls keep the coin
        /// hidden.
        /// </summary>
        public void DeactivateCoin()
        {
            coinCollider.Disable();
            coinAnimator.VisualSpriteAnimatorImplementation.Hide();

            // set status back
            savedCoinPickedUp = true;
            coinPickedUp = true;
        }
    }
}
