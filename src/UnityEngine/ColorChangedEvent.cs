using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Serializable so the event can be wired up in the Unity inspector.
    /// </summary>
    [System.Serializable]
    public class ColorChangedEvent : UnityEvent<Color> { }
}

/// <summary>
/// Unity event for a HSV color change, which contains separate Hue Saturation Value float properties.
/// </summary>
public class HSVChangedEvent : UnityEvent<float, float, float> { }
