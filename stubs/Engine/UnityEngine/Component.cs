// Stand-in for the engine's Component, Behaviour and MonoBehaviour: lookups through the GameObject, the enabled flag,
// coroutines; the lifecycle calls themselves come from StandIn.EngineLoop.
using System.Collections;
using StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } internal set { m_gameObject = value; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public bool TryGetComponent<T>(out T _component) { return m_gameObject.TryGetComponent(out _component); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool _includeInactive) { return m_gameObject.GetComponentInChildren<T>(_includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool _includeInactive) { return m_gameObject.GetComponentsInChildren<T>(_includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here takes down its whole GameObject, unlike Unity, which
            // refuses to destroy a Transform and logs an error.
            if (this is Transform)
            {
                m_gameObject.DestroyNow();
                return;
            }
            EngineLoop.Disable(this);
            EngineLoop.Destroyed(this);
            m_gameObject.RemoveComponent(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value) EngineLoop.Awaken(this);
                    else EngineLoop.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object _message) { Debug.Log(_message); }

        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, _routine);
        }

        public void StopCoroutine(Coroutine _routine) { EngineLoop.StopCoroutines(this, _routine); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, null); }
    }
}
