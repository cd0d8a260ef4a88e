// Stand-in for UnityEngine.GameObject (Unity engine): components, activity, tags and layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isPrefabAsset;
        internal int sceneHandle;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, typeof(Transform), true)
        {
        }

        internal GameObject(string name, Type transformType, bool register)
        {
            this.name = name;
            var transformComponent = (Transform)Activator.CreateInstance(transformType, true);
            transformComponent.gameObjectValue = this;
            components.Add(transformComponent);
            if (register)
            {
                sceneHandle = EngineLoop.CurrentSceneHandle;
                EngineLoop.RegisterObject(this);
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return activeSelfValue && !isDestroyed && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// Any int is kept in this stub, whereas Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// This stub accepts any string, whereas Unity throws when the tag is not defined in the
        /// Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        internal bool IsInert
        {
            get { return transform.root.gameObject.isPrefabAsset; }
        }

        public bool CompareTag(string tagToCompare)
        {
            return tag == tagToCompare;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            EngineLoop.ChangeActivity(this, () => activeSelfValue = value);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (!(transform is RectTransform) && componentType == typeof(RectTransform))
                {
                    var rect = new RectTransform { gameObjectValue = this };
                    transform.MoveInto(rect);
                    components[0] = rect;
                }
                return transform;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObjectValue = this;
            EngineLoop.FillSerializedDefaults(component);
            components.Add(component);
            if (activeInHierarchy && !IsInert && !isDestroyed)
            {
                EngineLoop.Awaken(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match && !component.isDestroyed)
                {
                    return match;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.isDestroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject gameObject, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(gameObject.GetComponents<T>());
            foreach (Transform child in gameObject.transform.children)
            {
                CollectInChildren(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            // This stub also searches inactive objects, whereas Unity's default skips components
            // on inactive objects.
            for (Transform current = transform; current != null; current = current.parent)
            {
                T component = current.gameObject.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // Only an exact name matches in this stub, whereas Unity also walks the hierarchy when
            // the name contains '/'.
            return EngineLoop.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal void SendScriptMessage(string method, object argument)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.isDestroyed || !behaviour.enabledValue || !behaviour.awakened || !activeInHierarchy)
                {
                    continue;
                }
                EngineLoop.Send(behaviour, method, argument);
            }
        }
    }
}
