/*
 * Raises onTimerEnd `time` seconds after StartTimer, once or repeatedly when loopTimer is set.
 * Update polls Time.time against the stored deadline each frame. ActivateState and ResetState
 * start the timer when autoStart is set and otherwise clear it.
 */
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
    public class TestEventTimer : SGMonoBehaviour, IResettable
    {
        [SerializeField] private float time;
        [SerializeField] private bool autoStart;
        [SerializeField] private bool loopTimer;
        
        [SerializeField] private UnityEvent onTimerStart;
        [SerializeField] private UnityEvent onTimerEnd;

        private float timeToCall;
        private bool isActive;

        public void Initialize()
        {
        }

        public void ActivateState()
        {
            ResetState();
        }

        public void ResetState()
        {

            // With autoStart, a reset while the timer runs does nothing, because StartTimer
            // returns early and the deadline stays as it was.
            if (autoStart)
            {
                StartTimer();
            }
            else
            {
                isActive = false;
                timeToCall = 0;
            }
        }

        public void SaveState()
        {
        }

        public void StartTimer()
        {
            // Starting a running timer neither restarts it nor raises onTimerStart again.
            if (isActive) return;
            
            isActive = true;
            timeToCall = Time.time + time;
            
            onTimerStart?.Invoke();
        }

        public void StopTimer()
        {
            isActive = false;
            timeToCall = 0;
        }

        public void Update()
        {
            // Fires on the first frame where Time.time reaches the deadline: time 2 started at 10
            // fires on the first frame at or after 12.
            if (isActive == false || timeToCall > Time.time) return;
            
            onTimerEnd?.Invoke();
            
            if (loopTimer)
            {
                // The next deadline counts from the firing frame, so frame lateness accumulates:
                // firing at 12.03 with time 2 sets the next deadline to 14.03.
                timeToCall = Time.time + time;
            }
            else
            {
                isActive = false;
                timeToCall = 0;
            }
        }
    }
}
