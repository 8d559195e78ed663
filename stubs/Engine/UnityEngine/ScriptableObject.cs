// Stand-in for the engine's ScriptableObject: a data asset with a name.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type _type) { return (ScriptableObject)Activator.CreateInstance(_type, true); }
    }
}
