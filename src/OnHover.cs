using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Calls hoverEnterListener and hoverExitListener as the pointer enters and leaves this UI element.
/// </summary>
public class OnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Action hoverEnterListener;
    public Action hoverExitListener;

    public void OnPointerEnter(PointerEventData _eventData)
    {
        hoverEnterListener?.Invoke();
    }

    public void OnPointerExit(PointerEventData _eventData)
    {
        hoverExitListener?.Invoke();
    }
}
