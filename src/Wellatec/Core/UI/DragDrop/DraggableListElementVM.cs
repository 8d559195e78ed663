/*
 * Turns a drop between elements of one list into a swap request. The element dropped on checks
 * that the dragged object belongs to the same list and, if it is another element, raises
 * onElementSwapped with the dragged element first and itself second. ChangePosition and
 * UpdatePositionLerpedFrom let the owning list move elements between recorded slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.DragDrop
{
    [Binding]
    public abstract class DraggableListElementVM : DragDropElementViewModel
    {
        protected List<DraggableListElementVM> m_parentList = new List<DraggableListElementVM>();
        public System.Action<DraggableListElementVM, DraggableListElementVM> onElementSwapped;

        public virtual void Setup (List<DraggableListElementVM> _parentList, bool _isDraggable = true)
        {
            // The list is held by reference, so membership checks also see elements the caller
            // adds to it later.
            m_parentList = _parentList;
            isDraggable = _isDraggable;
        }

        protected override void DroppedOnBehaviour(PointerEventData _eventData)
        {
            if (_eventData.pointerDrag != null)
            {
                // A dragged object without this component, or one from another list, finds no
                // match and ends in the warning.
                DraggableListElementVM droppedElement = m_parentList.Find(element => element == _eventData.pointerDrag.GetComponent<DraggableListElementVM>());

                if ( droppedElement == null)
                {
                    Debug.LogWarning ( "DraggableListElementVM: These two elements do not belong to the same list!" );
                    return;
                }

                if (droppedElement != this)
                    onElementSwapped?.Invoke(droppedElement, this);
            }
        }

        public void ChangePosition ( DraggableListElementVM _element )
        {
            positionToLerpTo = _element.positionLerpedFrom;
            m_lerpToPointerDownPosition = true;
        }

        public void UpdatePositionLerpedFrom ()
        {
            positionLerpedFrom = m_rectTransform.anchoredPosition;
        }
    }
}
