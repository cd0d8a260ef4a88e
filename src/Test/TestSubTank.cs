/*
 * Works as a one-time sub tank pickup. If the current section's sub tank state is already
 * recorded, it destroys itself at initialization. Otherwise it plays Idle until its trigger is
 * entered, then plays the sub tank sound at audioPoint, raises OnSubTankPickup and destroys
 * itself.
 */
using UnityEngine;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestSubTank : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField] private OnTrigger2DAction onTrigger2DAction;
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private Transform audioPoint;

        public delegate void UpgradeHealthItemDelegate();
        public event UpgradeHealthItemDelegate OnSubTankPickup;

        public void Initialize()
        {
            if (GlobalSingleton<PlayerDataManager>.Instance.GetCurrentSectionSubTankUpgradeState())
            {
                Destroy(this.gameObject);
            }
            else
            {
                this.onTrigger2DAction.OnTriggerEnter += this.ItemPickupHandler;
                this.animator.Play("Idle");
            }
        }

        private void ItemPickupHandler()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlaySubTankPickUpSound(audioPoint);
            // Invoked without a null check, so a handler must be subscribed before the trigger can
            // fire.
            this.OnSubTankPickup();
            Destroy(this.gameObject);
        }
    }
}
