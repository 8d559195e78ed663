/*
 * Owns the draggable elements and keeps their order. CreateListElement instantiates one element
 * per call, gives it the shared element list and listens for swaps. On a swap, ChangeListOrder
 * sends the dragged element to the target's slot and shifts every element between them one slot
 * toward the gap it left. It then moves the element in m_listElements and calls ReorderDataList so
 * subclasses reorder their data the same way.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.DragDrop
{
    [Binding]
    public abstract class DraggableListVM : MonoBehaviourViewModel
    {
		[Header("Draggable List Parameters")]
        [SerializeField, Tooltip("Prefab to be instantiated for each draggable list element.")] protected GameObject m_listElementPrefab;
		protected List<DraggableListElementVM> m_listElements = new List<DraggableListElementVM>();

		protected virtual DraggableListElementVM CreateListElement ()
		{
			DraggableListElementVM newElement = Instantiate(m_listElementPrefab, transform).GetComponent<DraggableListElementVM>();
            newElement.Setup(m_listElements);
			m_listElements.Add(newElement);
            newElement.onElementSwapped += ChangeListOrder;
            return newElement;
		}

        protected void ChangeListOrder(DraggableListElementVM _droppedElement, DraggableListElementVM _elementDroppedOn)
        {
            int droppedElementIndex = m_listElements.IndexOf(_droppedElement);
            int droppedOnIndex = m_listElements.IndexOf(_elementDroppedOn);

            _droppedElement.ChangePosition ( _elementDroppedOn );

            if (droppedElementIndex < droppedOnIndex)
            {
                // Example: in [A,B,C,D], dropping A (0) on C (2) sends A to C's slot, C to B's and
                // B to A's press position, and the list becomes [B,C,A,D].
                ShiftElementsUp(droppedElementIndex, droppedOnIndex, _droppedElement);
            } else
            {
                ShiftElementsDown(droppedElementIndex, droppedOnIndex, _droppedElement);
            }

            m_listElements.RemoveAt(droppedElementIndex);
            m_listElements.Insert(droppedOnIndex, _droppedElement);
            ReorderDataList(droppedElementIndex, droppedOnIndex);
        }

        protected void ShiftElementsUp (int _droppedElementIndex, int _droppedOnIndex, DraggableListElementVM _droppedElement)
        {
            for (int i = _droppedOnIndex; i > _droppedElementIndex; --i)
            {
                // Each neighbour saves its current position just before the next element reads it.
                // The dragged element is skipped because its saved value is still its press
                // position, which is its real slot.
                if (m_listElements[i - 1] != _droppedElement)
                    m_listElements[i - 1].UpdatePositionLerpedFrom();
                m_listElements[i].ChangePosition(m_listElements[i - 1]);
            }
        }

        protected void ShiftElementsDown(int _droppedElementIndex, int _droppedOnIndex, DraggableListElementVM _droppedElement)
        {
            for (int i = _droppedOnIndex; i < _droppedElementIndex; ++i)
            {
                // Mirror case: in [A,B,C,D], dropping D on B sends B to C's slot and C to D's
                // press position, giving [A,D,B,C].
                if (m_listElements[i + 1] != _droppedElement)
                    m_listElements[i + 1].UpdatePositionLerpedFrom();
                m_listElements[i].ChangePosition(m_listElements[i + 1]);
            }
        }


        protected virtual void ReorderDataList (int _droppedElementIndex, int _droppedOnIndex)
        { }
    }
}
