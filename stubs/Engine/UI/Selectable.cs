// Stand-in for the engine's UnityEngine.UI Selectable and Button: the interactable flag, the target image, selection
// through the current EventSystem, and a click (OnPointerClick) that fires onClick when active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        /// <summary>The target graphic as an Image; unset, the Image on the same object (as a control made in the editor has).</summary>
        public Image image
        {
            get { return m_TargetGraphic != null ? m_TargetGraphic as Image : GetComponent<Image>(); }
            set { m_TargetGraphic = value; }
        }

        public virtual bool IsInteractable() { return m_Interactable; }

        /// <summary>Makes this the current EventSystem's selected object.</summary>
        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        /// <summary>A click: fires onClick when the button is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData _eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }
}
