// Stand-in for the engine's Transform: the hierarchy (parent, children, sibling order) and the local/world pose maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform m_parent;
        [SerializeField] private Vector3 m_localPosition = Vector3.zero;
        [SerializeField] private Quaternion m_localRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_localScale = Vector3.one;

        #region Hierarchy

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int _index) { return children[_index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform _parent) { SetParent(_parent, true); }

        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            bool wasActive = gameObject.activeInHierarchy;
            AttachTo(_parent);
            // Only the world position and rotation are kept here. The engine's SetParent also
            // changes localScale to keep the world scale.
            if (_worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
            }
            if (!wasActive && gameObject.activeInHierarchy) gameObject.ActivateTree();
        }

        internal void AttachTo(Transform _parent)
        {
            m_parent?.children.Remove(this);
            m_parent = _parent;
            m_parent?.children.Add(this);
        }

        /// <summary>Moves the pose and hierarchy of the Transform this one replaces onto it.</summary>
        internal virtual void TakeOver(Transform _old)
        {
            m_localPosition = _old.m_localPosition;
            m_localRotation = _old.m_localRotation;
            m_localScale = _old.m_localScale;
            m_parent = _old.m_parent;
            if (m_parent != null) m_parent.children[m_parent.children.IndexOf(_old)] = this;
            children.AddRange(_old.children);
            foreach (Transform child in children) child.m_parent = this;
        }

        public Transform Find(string _name)
        {
            Transform current = this;
            foreach (string part in _name.Split('/'))
            {
                current = current.children.Find(_child => _child.name == part);
                if (current == null) return null;
            }
            return current;
        }

        #endregion

        #region Pose

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }

        /// <summary>
        /// This uses lossyScale, so under a rotated parent with non-uniform scale the result can
        /// differ from the engine, which applies each level's matrix in turn.
        /// </summary>
        public Vector3 TransformPoint(Vector3 _point) { return position + rotation * Vector3.Scale(lossyScale, _point); }

        public Vector3 InverseTransformPoint(Vector3 _point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (_point - position);
            Vector3 scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        private static float Divide(float _value, float _by) { return _by == 0f ? 0f : _value / _by; }

        /// <summary>Turns about the local axes.</summary>
        public void Rotate(Vector3 _eulers) { m_localRotation = m_localRotation * Quaternion.Euler(_eulers); }
        public void Rotate(Vector3 _axis, float _angle) { m_localRotation = m_localRotation * Quaternion.AngleAxis(_angle, _axis); }

        public void Translate(Vector3 _translation, Space _relativeTo)
        {
            position += _relativeTo == Space.Self ? rotation * _translation : _translation;
        }

        #endregion
    }
}
