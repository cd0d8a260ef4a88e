// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): scripts, coroutines and Invoke timers.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject
        {
            get { return gameObjectValue; }
        }

        public Transform transform
        {
            get { return gameObjectValue.transform; }
        }

        public string tag
        {
            get { return gameObjectValue.tag; }
            set { gameObjectValue.tag = value; }
        }

        internal override string GetObjectName()
        {
            return gameObjectValue != null ? gameObjectValue.name : base.GetObjectName();
        }

        internal override void SetObjectName(string value)
        {
            if (gameObjectValue != null)
            {
                gameObjectValue.name = value;
            }
            else
            {
                base.SetObjectName(value);
            }
        }

        internal virtual void OnCloned(Component source)
        {
        }

        public bool CompareTag(string tagToCompare)
        {
            return gameObjectValue.CompareTag(tagToCompare);
        }

        public T GetComponent<T>()
        {
            return gameObjectValue.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObjectValue.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool awakened;
        internal bool enableMessageSent;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && gameObjectValue.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // This stub throws here, whereas Unity only logs this error and returns null.
            if (!gameObjectValue.activeInHierarchy)
            {
                throw new InvalidOperationException("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                EngineLoop.StopCoroutine(routine);
            }
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        }

    }
}
