// Stand-in for the engine's GameObject: name, active state, components and the lifecycle calls that follow them.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>Every GameObject not yet destroyed, in creation order (the stand-in's scene).</summary>
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        private Transform m_transform;
        private bool m_activeSelf = true;

        public GameObject(string _name)
        {
            name = _name;
            all.Add(this);
            m_transform = (Transform)AttachSilently(typeof(Transform));
        }

        public GameObject(string _name, params Type[] _components) : this(_name)
        {
            foreach (Type type in _components)
            {
                AddComponent(type);
            }
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_transform; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy { get { return m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool _value)
        {
            if (m_activeSelf == _value) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = _value;
            if (!wasActive && activeInHierarchy) ActivateTree();
            else if (wasActive && !activeInHierarchy) DeactivateTree();
        }

        internal void SetActiveSilently(bool _value) { m_activeSelf = _value; }

        #region Components

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type _type)
        {
            if (typeof(Transform).IsAssignableFrom(_type))
            {
                return ReplaceTransform(_type);
            }
            Component component = AttachSilently(_type);
            if (activeInHierarchy)
            {
                EngineLoop.Awaken(component);
            }
            return component;
        }

        internal Component AttachSilently(Type _type)
        {
            foreach (RequireComponent require in _type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in require.types)
                {
                    if (GetComponent(required) == null) AddComponent(required);
                }
            }
            Component component = (Component)Activator.CreateInstance(_type, true);
            Cloner.FillSerializedDefaults(component);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>A RectTransform takes the place of the plain Transform, keeping the hierarchy.</summary>
        internal Transform ReplaceTransform(Type _type)
        {
            if (m_transform.GetType() == _type) return m_transform;
            Transform replacement = (Transform)Activator.CreateInstance(_type, true);
            replacement.gameObject = this;
            replacement.TakeOver(m_transform);
            components[components.IndexOf(m_transform)] = replacement;
            m_transform = replacement;
            return replacement;
        }

        internal void RemoveComponent(Component _component) { components.Remove(_component); }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type _type) { return components.FirstOrDefault(_type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public bool TryGetComponent<T>(out T _component) { _component = GetComponent<T>(); return _component != null; }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool _includeInactive) { return GetComponentsInChildren<T>(_includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool _includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, _includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject _gameObject, bool _includeInactive, List<T> _found)
        {
            if (!_includeInactive && !_gameObject.activeInHierarchy) return;
            _found.AddRange(_gameObject.components.OfType<T>());
            foreach (Transform child in _gameObject.transform.children)
            {
                Collect(child.gameObject, _includeInactive, _found);
            }
        }

        /// <summary>
        /// This stub searches inactive parents too, unlike Unity, where GetComponentInParent skips
        /// components on inactive GameObjects unless includeInactive is given.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        #endregion

        #region Lifecycle

        /// <summary>Runs Awake (once) and OnEnable for the components of this tree that are now active.</summary>
        internal void ActivateTree()
        {
            if (!activeInHierarchy || destroyed) return;
            foreach (Component component in components.ToArray())
            {
                EngineLoop.Awaken(component);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.ActivateTree();
            }
        }

        private void DeactivateTree()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.DeactivateTree();
            }
            foreach (Component component in components.ToArray())
            {
                EngineLoop.Disable(component);
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component component in components.ToArray())
            {
                EngineLoop.Disable(component);
                EngineLoop.Destroyed(component);
                component.destroyed = true;
            }
            transform.AttachTo(null);
            all.Remove(this);
            base.DestroyNow();
        }

        #endregion
    }
}
