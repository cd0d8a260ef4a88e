using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ObveRio.Creator
{
    /// <summary>
    /// Base of the studio's components: delegate-based Invoke and instantiation under a parent object.
    /// </summary>
    public class SGMonoBehaviour : MonoBehaviour
    {
        //**************************************************
        // METHODS
        //**************************************************

        /// <summary>
        /// Calls the action after the given seconds of game time.
        /// Stop it with StopCoroutine on the returned coroutine.
        /// </summary>
        public Coroutine Invoke(Action action, float time)
        {
            return StartCoroutine(InvokeCoroutine(action, time));
        }

        /// <summary>
        /// Instantiates the original as a child of the parent, keeping the original's local placement.
        /// </summary>
        public static T Instantiate<T>(T original, GameObject parent) where T : Component
        {
            return Object.Instantiate(original, parent.transform);
        }

        /// <summary>
        /// Instantiates the original as a child of the parent, at the given position and rotation relative to the parent.
        /// </summary>
        public static T Instantiate<T>(T original, GameObject parent, Vector3 localPosition, Quaternion localRotation) where T : Component
        {
            T instance = Object.Instantiate(original, parent.transform);
            instance.transform.localPosition = localPosition;
            instance.transform.localRotation = localRotation;

            return instance;
        }

        public static void DestroyObject(Object objectToDestroy)
        {
            Destroy(objectToDestroy);
        }

        private IEnumerator InvokeCoroutine(Action action, float time)
        {
            yield return new WaitForSeconds(time);

            action();
        }
    }
}
