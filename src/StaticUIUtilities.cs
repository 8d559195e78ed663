using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class to hold functions that could be used anywhere and solve common UI issues. Check for parameter null's
/// </summary>
public static class StaticUIUtilities
{
    /// <summary>
    /// Method to help force unity to remove and then readd the LayoutElements in the parameter. 
    /// </summary>
    /// <param name="_layoutElements">Array of LayoutElements to toggle</param>
    /// <param name="_millisecondDelay">Time in milliseconds between turning the LayoutElements off and back on</param>
    public static async void RefreshLayoutElements(LayoutElement[] _layoutElements, float _millisecondDelay)
    {
        // Null or empty input logs a warning and changes nothing.
        if (_layoutElements == null || _layoutElements.Length == 0)
        {
            Debug.LogWarning("StaticUIUtilities: the _layoutElements parameter has received an empty array");
            return;
        }

        foreach (LayoutElement element in _layoutElements)
        {
            // Excluding the elements and re-including them after the delay makes the parent layout
            // recalculate twice. Callers are not made to wait for the re-include.
            element.ignoreLayout = true;
        }

        await Task.Delay((int)_millisecondDelay);

        foreach (LayoutElement element in _layoutElements)
        {
            element.ignoreLayout = false;
        }
    }

    /// <summary>
    /// Method to help force unity to refresh the content size on a scroll rect
    /// </summary>
    public static void ResizeContentNextFrame(SetContentSize _contentFitter)
    {
        // A null fitter logs an error and returns without throwing.
        if (_contentFitter == null)
        {
            Debug.LogError("StaticUIUtilities: Given SetContentSize component was null!");
            return;
        }

        _contentFitter.ResizeNextFrame();
    }
}
