// Stand-in for UnityEngine.ScriptableObject (Unity engine): data assets made in code.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = type.Name;
            EngineLoop.FillSerializedDefaults(asset);
            EngineLoop.Send(asset, "Awake", null);
            EngineLoop.Send(asset, "OnEnable", null);
            return asset;
        }
    }
}
