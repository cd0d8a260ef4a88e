// Stand-in for UnityEngine.Events.UnityEvent and UnityAction (Unity engine): runtime listeners kept and invoked in order,
// after the persistent calls (a method of a scene or prefab object, set up in the editor with UnityEditor.Events.UnityEventTools).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized in Unity, so a cloned event starts without them
        // (the clone copies a delegate field as null).
        [NonSerialized] internal Delegate runtimeCalls;

        // Persistent calls are serialized: a cloned event calls the clone of their target.
        [SerializeField] internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public void RemoveAllListeners()
        {
            runtimeCalls = null;
        }

        internal void AddPersistentCall(Delegate call, object[] arguments)
        {
            persistentCalls.Add(new PersistentCall { target = (Object)call.Target, method = call.Method, arguments = arguments });
        }

        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in persistentCalls)
            {
                call.method.Invoke(call.target, call.arguments);
            }
        }
    }

    [Serializable]
    internal sealed class PersistentCall
    {
        internal Object target;
        internal MethodInfo method;
        internal object[] arguments;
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
            InvokePersistentCalls();
            ((UnityAction)runtimeCalls)?.Invoke();
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(call, null);
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistentCall(call, new object[] { argument });
        }
    }
}
