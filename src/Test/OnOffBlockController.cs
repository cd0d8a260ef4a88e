using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// On/off switch blocks: hitting any switch from below toggles the state and pushes the hitter back down (so one
    /// head-butt toggles once). The "on" blocks are there while the state is on, the "off" blocks while it is off, and
    /// every switch shows the state ("On"/"Off"). The state is kept at checkpoints.
    /// </summary>
    public class OnOffBlockController : SGMonoBehaviour, IResettable
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Switches")]
        [SerializeField]
        private List<InteractiveJumpableTrigger> switchTriggers;
        [SerializeField]
        private List<SpriteAnimator> switchAnimators;

        [Header("Blocks")]
        [SerializeField]
        private List<GameObject> onBlocks;
        [SerializeField]
        private List<GameObject> offBlocks;

        [Header("Configuration")]
        [SerializeField]
        private bool startsOn = true;
        [SerializeField]
        private float forceValue;
        [SerializeField]
        private float forceTimer;
        [SerializeField]
        private Transform audioPoint;

        private bool isOn;
        private bool savedIsOn;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            // Call once only. A second subscription would toggle twice per hit and leave the state
            // unchanged.
            switchTriggers.ForEach(switchTrigger => switchTrigger.OnJumpFromBelow += SwitchHitHandler);

            // Seeds the checkpoint value first, so the initial state is startsOn.
            savedIsOn = startsOn;
            ResetState();
        }

        public void SaveState()
        {
            savedIsOn = isOn;
        }

        public void ResetState()
        {
            SetState(savedIsOn);
        }

        /// <summary>
        /// Nothing to do here, because ResetState already applies the state.
        /// </summary>
        public void ActivateState()
        {
        }

        private bool SwitchHitHandler(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            // A hit made while hitting others neither toggles nor bounces.
            if (isHittingOthers)
            {
                return false;
            }

            // Toggling first means the sound below matches the new state: the on sound when the
            // blocks turned on.
            SetState(!isOn);
            character.Bounce(Vector2.down, forceValue, forceTimer);

            if (isOn)
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOnBlockHitSound(audioPoint);
            }
            else
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOffBlockHitSound(audioPoint);
            }

            return true;
        }

        private void SetState(bool isOn)
        {
            this.isOn = isOn;

            onBlocks.ForEach(block => block.SetActive(isOn));
            offBlocks.ForEach(block => block.SetActive(!isOn));
            // Each switch's collection must contain clips named "On" and "Off". Play loops the
            // clip.
            switchAnimators.ForEach(switchAnimator => switchAnimator.Play(isOn ? "On" : "Off"));
        }
    }
}
