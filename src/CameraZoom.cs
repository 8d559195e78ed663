/*
 * Turns touch input into changes to a UI slider's value. Each frame, a two-finger pinch moves the
 * slider value, clamped to its range. A second tap near the screen centre, made soon after the
 * first, puts back the value the slider held at Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Wellatec.Core.Utils;
using Evleren.Ardent.Data;

public class CameraZoom : MonoBehaviour
{
    public Camera vuforiaCam;
    [HideInInspector]
    public bool is3DMode;
    [SerializeField]
    private Slider m_mySlider;

    /// <summary>
    /// Slider value read in Start; both the double tap and ResetData restore it.
    /// </summary>
    private float m_startingValue;

    [Tooltip("The time in seconds it takes to register a double tap to reset zoom value")]
    public float doubleTapResetTimer = 0.75f;

    /// <summary>
    /// Time since level load of the last single tap; a Began touch arriving within
    /// doubleTapResetTimer of it counts as a double tap.
    /// </summary>
    private float m_timeTapped;

    private void Start()
    {
        if (m_mySlider != null)
        {
            m_startingValue = m_mySlider.value;
        }
    }

    public void Update()
    {
        PinchZoom(m_mySlider, 0.001f);
        DoubleTapDetection();
    }

    public void DoubleTapDetection()
    {
        if (Input.touches.Length == 0) return;
        if (!Input.touches[0].IsTouchInCenterBounds(0.1f)) return;

        var finger = Input.touches[0];
        if (finger.phase != TouchPhase.Began) return;
        // Example: a tap at 3.0s stores 3.0, and a tap at 3.5s gives 0.5 < 0.75, so the slider
        // resets. The stored time is not updated on a reset, so a third tap at 3.7s also resets.
        if (Time.timeSinceLevelLoad - m_timeTapped < doubleTapResetTimer) // Double tapped
        {
            m_mySlider.value = m_startingValue;
            return;
        }
        m_timeTapped = Time.timeSinceLevelLoad;
    }

    public void PinchZoom(Slider _zoomSlider, float _scaleFactor)
    {
        if (_zoomSlider == null) return;

        PinchDetection(_zoomSlider, newScale =>
        {
            // Spreading the fingers makes newScale negative, which raises the value. Spreading
            // them 100 pixels in one frame adds 0.1 with the 0.001 factor.
            _zoomSlider.value -= newScale * _scaleFactor;
            _zoomSlider.value = Mathf.Clamp(_zoomSlider.value, _zoomSlider.minValue, _zoomSlider.maxValue);
        });
    }

    public void SetScale(float _val)
    {
        if (is3DMode) return;
        
        var tempListOfObjs = new List<GameObject>();
        foreach (var trackable in tempListOfObjs)
        {
            if (trackable == null) continue;

            var vss = trackable.GetComponent<ViewStateSelector>();
            var scale = Vector3.zero;

            if (vss != null)
            {
                scale = vss.originalScale;
            }
            else
            {
                scale = new Vector3(0.2f, 0.2f, 0.2f);
            }

            scale *= _val;

            trackable.transform.localScale = scale;
        }
    }

    public float GetCurrentScale(Slider _zoomSlider)
    {
        return _zoomSlider.value;
    }

    public void ResetData()
    {
        // The slider is only replaced and reset when one sits on this same GameObject; otherwise
        // nothing changes.
        if (TryGetComponent(out Slider s))
        {
            m_mySlider = s;
            m_mySlider.value = m_startingValue;
        }
    }

    public void PinchDetection(Slider _zoomSlider, Action<float> _scaleCallback)
    {
        if (_zoomSlider == null || _scaleCallback == null) return;

        if (Input.touchCount > 1)
        {
            var finger1 = Input.GetTouch(0);
            var finger2 = Input.GetTouch(1);

            // Subtracting deltaPosition gives each finger's position in the previous frame, so the
            // callback receives the change for this frame only.
            var lastPosition1 = finger1.position - finger1.deltaPosition;
            var lastPosition2 = finger2.position - finger2.deltaPosition;

            var distanceLast = (lastPosition1 - lastPosition2).magnitude;
            var distanceCurrent = (finger1.position - finger2.position).magnitude;

            var scaleBy = distanceLast - distanceCurrent;

            _scaleCallback(scaleBy);
        }
    }
}
