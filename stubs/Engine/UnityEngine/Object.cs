// Stand-in for the engine's Object: names, null-on-destroy equality, Instantiate (copies the GameObject tree and its
// components' serialized fields, remapping references inside the tree), Destroy (at the end of the frame) and lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        private readonly int m_instanceId = ++s_nextId;
        [SerializeField] private string m_name = string.Empty;

        internal bool destroyed;

        /// <summary>
        /// The name of a destroyed object still reads here, while Unity throws a
        /// MissingReferenceException.
        /// </summary>
        public virtual string name { get { return m_name; } set { m_name = value; } }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        /// <summary>
        /// Two different destroyed objects are not Equal here, though == treats them as equal;
        /// Unity's Equals also treats them as equal.
        /// </summary>
        public override bool Equals(object _other) { return ReferenceEquals(this, _other) || (_other == null && destroyed); }
        public override int GetHashCode() { return m_instanceId; }

        public static implicit operator bool(Object _object) { return !IsNull(_object); }
        public static bool operator ==(Object _a, Object _b)
        {
            if (IsNull(_a)) return IsNull(_b);
            return !IsNull(_b) && ReferenceEquals(_a, _b);
        }
        public static bool operator !=(Object _a, Object _b) { return !(_a == _b); }

        private static bool IsNull(Object _object) { return ReferenceEquals(_object, null) || _object.destroyed; }

        #region Instantiate

        public static T Instantiate<T>(T _original, Transform _parent) where T : Object
        {
            if (IsNull(_original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            // Only a GameObject passes this cast, so passing a component throws here, while Unity
            // clones that component's GameObject and returns the matching component of the copy.
            GameObject source = (GameObject)(Object)_original;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Cloner.CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            Cloner.CopyFields(map);
            if (_parent != null)
            {
                copy.transform.SetParent(_parent, false);
            }
            copy.ActivateTree();
            return (T)(Object)copy;
        }

        #endregion

        #region Destroy and lookups

        public static void Destroy(Object _object) { Destroy(_object, 0f); }
        public static void Destroy(Object _object, float _delay)
        {
            if (!IsNull(_object))
            {
                EngineLoop.ScheduleDestroy(_object, _delay);
            }
        }

        public static void DestroyImmediate(Object _object)
        {
            if (!IsNull(_object))
            {
                _object.DestroyNow();
            }
        }

        internal virtual void DestroyNow() { destroyed = true; }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in GameObject.all.ToArray())
            {
                if (gameObject.activeInHierarchy)
                {
                    found.AddRange(gameObject.components.OfType<T>().Where(_c => !(_c is Behaviour behaviour) || behaviour.enabled));
                    if (gameObject is T self) found.Add(self);
                }
            }
            return found.ToArray();
        }

        #endregion
    }

    /// <summary>Copies what the engine serializes: public and [SerializeField] fields of serializable types.</summary>
    internal static class Cloner
    {
        private const int MaxDepth = 10;

        internal static GameObject CopyTree(GameObject _source, Dictionary<object, object> _map)
        {
            GameObject copy = new GameObject(_source.name);
            copy.SetActiveSilently(_source.activeSelf);
            _map[_source] = copy;
            foreach (Component component in _source.components)
            {
                Component cloned = component is Transform ? copy.ReplaceTransform(component.GetType()) : copy.AttachSilently(component.GetType());
                _map[component] = cloned;
            }
            foreach (Transform child in _source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, _map);
                childCopy.transform.AttachTo(copy.transform);
            }
            return copy;
        }

        internal static void CopyFields(Dictionary<object, object> _map)
        {
            foreach (KeyValuePair<object, object> pair in _map.ToArray())
            {
                if (pair.Key is Component source)
                {
                    CopyInto(source, pair.Value, _map, 0);
                }
            }
        }

        internal static object CopyPlain(object _source, Dictionary<object, object> _map, int _depth)
        {
            object copy = Activator.CreateInstance(_source.GetType(), true);
            _map[_source] = copy;
            CopyInto(_source, copy, _map, _depth);
            return copy;
        }

        private static void CopyInto(object _source, object _target, Dictionary<object, object> _map, int _depth)
        {
            for (Type type = _source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field) && field.DeclaringType != typeof(Object))
                    {
                        field.SetValue(_target, CopyValue(field.GetValue(_source), _map, _depth));
                    }
                }
            }
        }

        /// <summary>As the engine's serializer does, a new component's serialized plain-class and list fields are never null.</summary>
        internal static void FillSerializedDefaults(object _target)
        {
            for (Type type = _target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (field.GetValue(_target) != null || !IsSerialized(field) || fieldType.IsValueType || fieldType == typeof(string) || typeof(Object).IsAssignableFrom(fieldType)) continue;
                    if (!fieldType.IsArray && fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
                    field.SetValue(_target, fieldType.IsArray ? Array.CreateInstance(fieldType.GetElementType(), 0) : Activator.CreateInstance(fieldType, true));
                }
            }
        }

        private static bool IsSerialized(FieldInfo _field)
        {
            if (_field.IsInitOnly || _field.IsNotSerialized) return false;
            if (!_field.IsPublic && _field.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(_field.FieldType);
        }

        private static bool IsSerializableType(Type _type)
        {
            if (_type.IsPrimitive || _type.IsEnum || _type == typeof(string) || typeof(Object).IsAssignableFrom(_type)) return true;
            // Arrays and lists nest to any depth here, so a jagged array or a list of lists is
            // copied, whereas Unity serializes only one level and skips such fields.
            if (_type.IsArray) return IsSerializableType(_type.GetElementType());
            if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(_type.GetGenericArguments()[0]);
            if (_type.IsGenericType && !_type.IsValueType && !_type.IsSerializable) return false;
            // Any struct passes, even one without [Serializable], whereas Unity serializes only
            // its own built-in structs and [Serializable] ones.
            return (_type.IsValueType || _type.IsSerializable) && !typeof(Delegate).IsAssignableFrom(_type) && !_type.IsInterface && !_type.IsAbstract;
        }

        private static object CopyValue(object _value, Dictionary<object, object> _map, int _depth)
        {
            if (_value == null || _value is string || _value.GetType().IsPrimitive || _value.GetType().IsEnum) return _value;
            if (_value is Object)
            {
                return _map.TryGetValue(_value, out object mapped) ? mapped : _value;
            }
            if (_depth >= MaxDepth) return null;
            if (_value is Array array)
            {
                Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), _map, _depth + 1), i);
                return arrayCopy;
            }
            if (_value is IList list && _value.GetType().IsGenericType)
            {
                IList listCopy = (IList)Activator.CreateInstance(_value.GetType());
                foreach (object item in list) listCopy.Add(CopyValue(item, _map, _depth + 1));
                return listCopy;
            }
            // A struct comes back unchanged, so any list, array or class it holds stays shared
            // with the original; Unity's Instantiate gives the clone its own copies of those.
            if (_value.GetType().IsValueType) return _value;
            return CopyPlain(_value, _map, _depth + 1);
        }
    }
}
