/*
 * Makes a UI element draggable: a press lifts and fades it, drags move it by the pointer delta,
 * and a release restores it and starts a glide in Update toward positionToLerpTo. The element
 * under the pointer on release records its own position and passes the drop to DroppedOnBehaviour.
 * While m_lerpToPointerDownPosition is set, presses are ignored and Update keeps moving the
 * element.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Wellatec.Core.Audio;
using UnityWeld.Binding;
using FMODUnity;

namespace Wellatec.Core.UI.DragDrop
{
	[Binding]
	[RequireComponent(typeof(Canvas))]
	[RequireComponent(typeof(CanvasGroup))]
	[RequireComponent(typeof(GraphicRaycaster))]
	public abstract class DragDropElementViewModel : MonoBehaviourViewModel, IPointerUpHandler, IBeginDragHandler, IPointerDownHandler, IDragHandler, IDropHandler
	{
		[Header("Drag & Drop Parameters")]
		[SerializeField] private float m_lerpSpeed = 10.0f;
		[SerializeField] private float m_alphaDuringDrag = 0.6f;
		protected RectTransform m_rectTransform;
		private Canvas m_canvas;
		private CanvasGroup m_canvasGroup;

		protected bool m_lerpToPointerDownPosition = false;
		/// <summary>
		/// Target of the glide: it holds the press position after pointer down, and subclasses
		/// change it to send the element to another slot.
		/// </summary>
		public Vector2 positionToLerpTo { get; protected set; }
		public Vector2 positionLerpedFrom { get; protected set; }

		private bool m_beingDragged = false;
		private bool m_isDraggable = true;
		[Binding]
		public bool isDraggable
		{
			get { return m_isDraggable; }
			set
			{
				m_isDraggable = value;
				OnPropertyChanged(nameof(isDraggable));
			}
		}

		#region EVENTSYSTEM INTERFACE METHODS

		public void OnPointerDown(PointerEventData eventData)
		{
			if (!isDraggable)
				return;
			if (m_lerpToPointerDownPosition)
				return;

			positionToLerpTo = m_rectTransform.anchoredPosition;
			positionLerpedFrom = m_rectTransform.anchoredPosition;
			m_lerpToPointerDownPosition = false;
			// Canvas sorting is overridden in OnUnityAwake, so order 1 draws the held element
			// above siblings at order 0. Turning off raycast blocking lets the element beneath the
			// pointer receive the drop.
			m_canvas.sortingOrder = 1;
			m_canvasGroup.alpha = m_alphaDuringDrag;
			m_canvasGroup.blocksRaycasts = false;
		}

		/// <summary>
		/// An element that is not draggable stored no target on the press, so it starts no glide.
		/// </summary>
		public void OnPointerUp(PointerEventData eventData)
		{
			if (!isDraggable)
				return;
			ResetElement();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (!isDraggable)
				return;
			m_beingDragged = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!isDraggable)
				return;
			m_rectTransform.anchoredPosition += eventData.delta;
		}

		public void OnDrop(PointerEventData eventData)
		{
			positionLerpedFrom = m_rectTransform.anchoredPosition;
			DroppedOnBehaviour( eventData );
		}

		#endregion
		protected virtual void DroppedOnBehaviour (PointerEventData _eventData)
		{
		}

		private void ResetElement()
		{
			m_lerpToPointerDownPosition = true;
			m_beingDragged = false;
			m_canvas.sortingOrder = 0;
			m_canvasGroup.alpha = 1.0f;
			m_canvasGroup.blocksRaycasts = true;
		}

		private void LerpToPosition()
		{
			// Each frame covers a fixed share of the remaining gap: with speed 10 and a 0.016 s
			// frame, 16% of the distance closes, so the motion slows near the target.
			m_rectTransform.anchoredPosition = Vector2.Lerp( m_rectTransform.anchoredPosition, positionToLerpTo, Time.deltaTime * m_lerpSpeed );
			if ( Vector2.Distance( m_rectTransform.anchoredPosition, positionToLerpTo ) < 1.0f)
			{
				m_lerpToPointerDownPosition = false;
			}
		}

		protected override void OnUnityAwake()
		{
			m_rectTransform = GetComponent<RectTransform>();
			m_canvas = GetComponent<Canvas>();
			m_canvasGroup = GetComponent<CanvasGroup>();
			// Without this, changes to sortingOrder on this nested canvas would not set its draw
			// order apart from the parent canvas.
			m_canvas.overrideSorting = true;
		}

		private void Update()
		{
			if (m_lerpToPointerDownPosition)
				LerpToPosition();
		}
	}
}
