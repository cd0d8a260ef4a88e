/*
 * Forwards enter and exit events from a 2D trigger to inspector UnityEvents, optionally firing
 * each one only once. Initialize must be called to subscribe and arm both handlers, and ResetState
 * re-arms them.
 */
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
public class TestOnTriggerEvent : MonoBehaviour, IResettable
{
    [SerializeField] private OnTrigger2DAction trigger;
    [SerializeField] private bool isOneUse;
    [SerializeField] private UnityEvent onTriggerEnter;
    [SerializeField] private UnityEvent onTriggerExit;

    private bool isEnterActive;
    private bool isExitActive;

    public void ActivateState()
    {
    }

    public void ResetState()
    {
        // Re-enables both handlers after one-use firing.
        isEnterActive = true;
        isExitActive = true;
    }

    public void SaveState()
    {
    }


    public void Initialize()
    {
        trigger.OnTriggerEnter += TriggerEnterHandler;
        trigger.OnTriggerExit += TriggerExitHandler;
        ResetState();
    }

    private void TriggerEnterHandler()
    {
        if (!isEnterActive || onTriggerEnter == null)
        {
            return;
        }

        onTriggerEnter.Invoke();

        // Enter and exit are disarmed separately, so a one-use trigger still fires exit once after
        // enter.
        if (isOneUse)
        {
            isEnterActive = false;
        }
    }

    private void TriggerExitHandler()
    {
        if (!isExitActive || onTriggerExit == null)
        {
            return;
        }

        onTriggerExit.Invoke();

        if (isOneUse)
        {
            isExitActive = false;
        }
    }
}
}
