using SonicBloom.Koreo;
using UnityEngine;

namespace ObveRio.Creator.ThirdPartyExtension
{
    // Moves its transform from where it stands at Initialize toward a target position with the Koreographer events
    // of its current event id: along the event's curve payload while the event plays, or one step per event
    // (an int payload names the step) so that the target is reached at the last step.
    public class MoveToPositionKoreographer : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Koreographer")]
        [SerializeField]
        [EventID]
        private string eventID = null;

        [Header("Movement")]
        [SerializeField]
        private Transform targetPosition = null;
        [SerializeField]
        private int steps = 1;

        private string currentEventID;
        private Vector3 startingPosition;
        private int currentStep;
        private KoreographyEvent lastSteppedEvent;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            startingPosition = transform.position;
            currentStep = 0;
            UpdateEventID(eventID);
        }

        public void UpdateEventID(string newEventID)
        {
            UnregisterEvent();
            currentEventID = newEventID;
            lastSteppedEvent = null;
            Koreographer.Instance.RegisterForEventsWithTime(currentEventID, MoveHandler);
        }

        private void MoveHandler(KoreographyEvent koreographyEvent, int sampleTime, int sampleDelta, DeltaSlice deltaSlice)
        {
            if (koreographyEvent.HasCurvePayload())
            {
                float progress = koreographyEvent.GetValueOfCurveAtTime(sampleTime);
                transform.position = Vector3.LerpUnclamped(startingPosition, targetPosition.position, progress);
                return;
            }

            if (koreographyEvent == lastSteppedEvent)
            {
                return;
            }

            lastSteppedEvent = koreographyEvent;
            currentStep = koreographyEvent.HasIntPayload() ? koreographyEvent.GetIntValue() : currentStep + 1;
            currentStep = Mathf.Clamp(currentStep, 0, steps);
            transform.position = Vector3.Lerp(startingPosition, targetPosition.position, (float)currentStep / steps);
        }

        private void UnregisterEvent()
        {
            if (currentEventID == null || Koreographer.Instance == null)
            {
                return;
            }

            Koreographer.Instance.UnregisterForEvents(currentEventID, MoveHandler);
            currentEventID = null;
        }

        private void OnDestroy()
        {
            UnregisterEvent();
        }
    }
}
