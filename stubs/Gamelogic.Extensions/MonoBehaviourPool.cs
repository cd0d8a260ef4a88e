// Stand-in for Gamelogic.Extensions.MonoBehaviourPool<T> (Gamelogic Extensions asset): a pool of prefab clones put to sleep and woken up.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Gamelogic.Extensions
{
    public class MonoBehaviourPool<T> where T : Component
    {
        private readonly T prefab;
        private readonly GameObject parent;
        private readonly Action<T> wakeUp;
        private readonly Action<T> setToSleep;
        private readonly List<T> sleepingObjects = new List<T>();
        private readonly HashSet<T> awakeObjects = new HashSet<T>();

        public MonoBehaviourPool(T prefab, GameObject parent, int initialCount, Action<T> wakeUp, Action<T> setToSleep)
        {
            this.prefab = prefab;
            this.parent = parent;
            this.wakeUp = wakeUp;
            this.setToSleep = setToSleep;

            for (int i = 0; i < initialCount; i++)
            {
                T pooledObject = CreateObject();
                setToSleep(pooledObject);
                sleepingObjects.Add(pooledObject);
            }
        }

        public bool IsObjectAvailable
        {
            get { return sleepingObjects.Count > 0; }
        }

        // Wakes a sleeping object, or a new clone when none sleeps.
        public T GetNewObject()
        {
            T pooledObject;
            if (sleepingObjects.Count > 0)
            {
                pooledObject = sleepingObjects[0];
                sleepingObjects.RemoveAt(0);
            }
            else
            {
                pooledObject = CreateObject();
            }

            awakeObjects.Add(pooledObject);
            wakeUp(pooledObject);
            return pooledObject;
        }

        public void ReleaseObject(T pooledObject)
        {
            if (!awakeObjects.Remove(pooledObject))
            {
                return;
            }

            setToSleep(pooledObject);
            sleepingObjects.Add(pooledObject);
        }

        private T CreateObject()
        {
            return parent != null ? Object.Instantiate(prefab, parent.transform) : Object.Instantiate(prefab);
        }
    }
}
