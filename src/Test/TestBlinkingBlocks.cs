/*
 * A block that switches between on (visible, collider enabled) and off (hidden, collider
 * disabled), either on timers or only when called from outside. Update acts as a small state
 * machine. It does nothing until the block is active, never switches out of a state whose timer is
 * zero, and waits while a transition clip plays. Otherwise it switches once Time.time reaches
 * blockTimer. Each finished transition arms the timer for the next one. With a trigger configured,
 * the block stays inactive until the trigger fires, and the timer is then re-armed from that
 * moment.
 */
using DigitalRuby.Tween;
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
    public class TestBlinkingBlocks : SGMonoBehaviour, IResettable
    {
        #region Attributes

        [Header("Components")]
        [SerializeField]
        private SpriteAnimator animator;
        [SerializeField]
        private PixelPerfectBoxCollider2D blockCollider;
        [SerializeField]
        private OptionalOnTrigger2DAction blockTrigger;
        
        [SerializeField]
        private bool startOn;

        [Header("Timer on 0 = event only")]
        [SerializeField]
        private float turnOnTime;
        [SerializeField]
        private float turnOffTime;

        [SerializeField]
        private UnityEvent onTurningOff;
        [SerializeField]
        private UnityEvent onTurnOff;

        /// <summary>
        /// False while waiting for the optional trigger; Update does nothing until it becomes true.
        /// </summary>
        private bool isActive;
        private bool isOn;
        /// <summary>
        /// Set while a transition clip plays, so Update cannot start another switch before it
        /// finishes.
        /// </summary>
        private bool isChanging;

        /// <summary>
        /// Absolute Time.time at which the next automatic switch is due.
        /// </summary>
        private float blockTimer;
        
        #endregion

        #region MonoBehaviour Methods
        
        private void Start()
        {
            ResetState();
        }
        
        private void Update()
        {
            if(!isActive)
            {
                return;
            }

            // && binds tighter than ||, so this reads as (on with no off timer) or (off with no on
            // timer). In either case the block holds its state until TurnOn or TurnOff is called
            // from outside.
            if(isOn && turnOffTime == 0 || !isOn && turnOnTime == 0)
            {
                return;
            }

            if(isChanging)
            {
                return;
            }
            
            // Example: a block that finishes turning on at Time.time 10 with turnOffTime 2 gets
            // blockTimer 12, and it starts turning off on the first frame at or after 12.
            if(blockTimer > Time.time)
            {
                return;
            }
            
            if(isOn)
            {
                TurnOff();

                return;
            }

            TurnOn();
        }

        #endregion
        
        #region Public Methods

        public void ActivateState()
        {
        }
        
        /// <summary>
        /// Restores the configured starting visibility, collider and flags and arms the first
        /// timer. It runs from Start and also serves as the IResettable reset.
        /// </summary>
        public void ResetState()
        {
            animator.Play("Idle");
            if(startOn)
            {
                Show();
                blockCollider.Enable();

                if(turnOffTime != 0)
                {
                    blockTimer = Time.time + turnOffTime;
                }
            }
            else
            {
                Hide();
                blockCollider.Disable();
                
                if(turnOnTime != 0)
                {
                    blockTimer = Time.time + turnOnTime;
                }
            }

            if(blockTrigger.UseValue)
            {
                blockTrigger.Value.OnTriggerEnter += ActivateBlockHandler;
            }

            // Without a trigger the block runs its timers right away; with one it waits for
            // ActivateBlockHandler.
            isActive = !blockTrigger.UseValue;
            isOn = startOn;
            isChanging = false;
        }

        private void ActivateBlockHandler()
        {
            isActive = true;

            // Re-arms the timer from the trigger moment, so the countdown starts at activation
            // rather than at reset.
            if(isOn && turnOffTime != 0)
            {
                blockTimer = Time.time + turnOffTime;
                return;
            }
            
            if(!isOn && turnOnTime != 0)
            {
                blockTimer = Time.time + turnOnTime;
            }
        }

        public void TurnOn()
        {
            Show();
            
            isChanging = true;
            blockCollider.Enable();
            
            // The block is shown and its collider enabled before the clip plays. isOn only becomes
            // true, and the off timer is only armed, when the clip ends.
            animator.PlayOnce("Dissapear", () =>
            {
                animator.Play("Idle");
                isOn = true;
                isChanging = false;

                if(turnOffTime != 0)
                {
                    blockTimer = Time.time + turnOffTime;
                }
            }, false);
        }
        
        public void TurnOff()
        {
            isChanging = true;
            // onTurningOff fires as the clip starts; onTurnOff fires only after the clip ends and
            // the block is hidden.
            onTurningOff?.Invoke();
            
            animator.PlayOnce("Dissapear", () =>
            {
                Hide();
                blockCollider.Disable();
                isOn = false;
                isChanging = false;
                onTurnOff?.Invoke();

                if(turnOnTime != 0)
                {
                    blockTimer = Time.time + turnOnTime;
                }
            }, true);
        }
        
        public void SaveState()
        {
        }

        #region Helpers

        private void Hide()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
        }
        
        private void Show()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
        }
        
        #endregion
        
        #endregion
    }
}
