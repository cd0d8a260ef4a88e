// Stand-in for UnityEngine.Object (Unity engine): identity, destruction and cloning of engine objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;

        private readonly int instanceId = ++nextInstanceId;
        private string objectName = string.Empty;

        internal bool isDestroyed;

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName()
        {
            return objectName;
        }

        internal virtual void SetObjectName(string value)
        {
            objectName = value;
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            // Here only the same reference is equal, whereas Unity's Equals also counts a
            // destroyed object as equal to null.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.isDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // Here a child marks its whole root, whereas Unity's DontDestroyOnLoad works only
                // on root objects.
                go.transform.root.gameObject.sceneHandle = Scene.DontDestroyOnLoadHandle;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
            {
                return EngineLoop.LiveObjects().Where(g => g.activeInHierarchy).OfType<T>().ToArray();
            }
            // Only components on active, live game objects are found here. Unity's search also
            // returns other loaded objects, such as ScriptableObjects.
            return EngineLoop.LiveObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return (T)Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, position, rotation);
        }

        private static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            if (original is ScriptableObject)
            {
                var map = new Dictionary<object, object>();
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                // This stub copies every field of a ScriptableObject, whereas Unity clones only
                // serialized data.
                CopyFields(original, copy, map, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject sourceObject = original as GameObject ?? ((Component)original).gameObject;
            var objectMap = new Dictionary<object, object>();
            GameObject clone = CloneHierarchy(sourceObject, objectMap);
            clone.name = sourceObject.name + "(Clone)";

            foreach (var pair in objectMap.ToList())
            {
                if (pair.Key is Component sourceComponent && !(pair.Key is Transform))
                {
                    var cloneComponent = (Component)pair.Value;
                    CopyFields(sourceComponent, cloneComponent, objectMap, IsEngineType(sourceComponent.GetType()));
                    cloneComponent.OnCloned(sourceComponent);
                }
            }

            Transform cloneTransform = clone.transform;
            if (parent != null)
            {
                cloneTransform.SetParentRaw(parent, false);
                if (worldStays)
                {
                    cloneTransform.position = sourceObject.transform.position;
                    cloneTransform.rotation = sourceObject.transform.rotation;
                }
            }
            if (position.HasValue)
            {
                cloneTransform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                cloneTransform.rotation = rotation.Value;
            }

            EngineLoop.RegisterHierarchy(clone);
            EngineLoop.ActivateHierarchy(clone);

            return original is GameObject ? clone : (Object)objectMap[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform.GetType(), false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.activeSelfValue = source.activeSelfValue;
            clone.layer = source.layer;
            clone.tag = source.tag;
            source.transform.CopyLocalsTo(clone.transform);

            foreach (Component component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObjectValue = clone;
                clone.components.Add(copy);
                map[component] = copy;
            }

            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParentRaw(clone.transform, false);
            }
            return clone;
        }

        private static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        private static readonly HashSet<Type> engineBaseTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject)
        };

        private static void CopyFields(object source, object target, Dictionary<object, object> map, bool copyAll)
        {
            for (Type type = source.GetType(); type != null && !engineBaseTypes.Contains(type); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!copyAll && !IsSerialized(field))
                    {
                        continue;
                    }
                    field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
            if (source is Behaviour sourceBehaviour)
            {
                ((Behaviour)target).enabledValue = sourceBehaviour.enabledValue;
            }
        }

        internal static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                return false;
            }
            if (field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null here, whereas Unity's serializer fills a null field of a
            // serializable class with a new instance.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object engineObject)
            {
                return map.TryGetValue(engineObject, out object mapped) ? mapped : engineObject;
            }
            if (value is Delegate)
            {
                return null;
            }
            Type type = value.GetType();
            if (type.IsArray)
            {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            if (type.IsValueType)
            {
                return value;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                // A shared instance stays shared in this stub, whereas Unity's serializer gives
                // each field its own copy.
                if (map.TryGetValue(value, out object already))
                {
                    return already;
                }
                object copy = Activator.CreateInstance(type, true);
                map[value] = copy;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Every field of the nested class is copied here, whereas Unity copies
                        // only its serialized fields.
                        field.SetValue(copy, CopyValue(field.GetValue(value), map));
                    }
                }
                return copy;
            }
            return value;
        }
    }
}
