// Stand-in for UnityEngine.Events.UnityEvent and UnityAction (Unity engine): runtime listeners kept and invoked in order.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized in Unity, so a cloned event starts without them
        // (the clone copies a delegate field as null).
        [NonSerialized] internal Delegate runtimeCalls;

        public void RemoveAllListeners()
        {
            runtimeCalls = null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            runtimeCalls = Delegate.Combine(runtimeCalls, call);
        }

        public void Invoke()
        {
            ((UnityAction)runtimeCalls)?.Invoke();
        }
    }
}
