/*
 * Tells a short press from a long hold and fires onClickEvents or onHoldEvents. Awake adds
 * pointer-down and pointer-exit triggers; pointer-down arms m_longClickTimer, and Update counts it
 * down while a touch stays active. Reaching zero fires the hold events; losing the touch first
 * fires the click events, as does leaving the object while armed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ButtonOnHold : MonoBehaviour
{
    public UnityEvent onClickEvents;
    public UnityEvent onHoldEvents;
    /// <summary>
    /// Seconds a touch must stay down before the hold fires; at 60 frames per second, 0.75 is about
    /// 45 frames.
    /// </summary>
    public float longClickTime = 0.75f;

    private EventTrigger m_buttonDownTrigger;
    private EventTrigger m_buttonExitTrigger;
    private float m_longClickTimer;
    private bool m_isPressed;

    private void Awake()
    {
        SetButtonDownListener();
    }

    private void Update()
    {
        // A timer above zero means a press is pending; after hold or click fires it is zero or
        // below, so nothing repeats until the next pointer-down.
        if (m_longClickTimer > 0)
        {
            LongClickTimer();
        }
    }

    private void SetButtonDownListener()
    {
        m_buttonDownTrigger = gameObject.AddComponent<EventTrigger>();

        m_buttonDownTrigger.triggers.Add(new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerDown,
            callback = new EventTrigger.TriggerEvent()
        });
        // Each EventTrigger here is newly added and holds only the entry just added, so index 0 is
        // that entry.
        m_buttonDownTrigger.triggers[0].callback.AddListener((eventData) => OnPointedHeldButton());

        m_buttonExitTrigger = gameObject.AddComponent<EventTrigger>();
        m_buttonExitTrigger.triggers.Add(new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerExit,
            callback = new EventTrigger.TriggerEvent()
        });
        m_buttonExitTrigger.triggers[0].callback.AddListener((eventData) => OnPointerExitButton());
    }

    private void LongClickTimer()
    {
        if (m_isPressed && Input.touches.Length > 0)
        {
            m_longClickTimer -= Time.deltaTime;

            if (m_longClickTimer <= 0)
            {
                TriggerOnHoldEvents();
            }
        }
        else
        {
            m_longClickTimer = 0;
            TriggerOnPressEvents();
        }
    }

    private void TriggerOnHoldEvents()
    {
        Debug.Log("ButtonOnHold: Triggering On Hold Events");
        onHoldEvents?.Invoke();
    }

    private void TriggerOnPressEvents()
    {
        Debug.Log("ButtonOnHold: Triggering on Press Events");
        onClickEvents?.Invoke();
    }

    public void OnPointedHeldButton()
    {
        m_longClickTimer = longClickTime;
        m_isPressed = true;
    }

    private void OnPointerExitButton()
    {
        // A press still pending ends as a click. This cancels its hold, so onHoldEvents cannot
        // fire after the pointer leaves.
        if (m_longClickTimer > 0)
            TriggerOnPressEvents();
        m_longClickTimer = 0;
        m_isPressed = false;
    }
}
