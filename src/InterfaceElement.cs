using UnityEngine;

/// <summary>
/// Root component of a window opened by InterfaceFactory. The window's view model finds it in Awake
/// and closes the window through it.
/// </summary>
public class InterfaceElement : MonoBehaviour
{
    /// <summary>
    /// The window's view model: the first one on this object or its children.
    /// </summary>
    public MonoBehaviourViewModel monoBehaviourViewModel { get { return GetComponentInChildren<MonoBehaviourViewModel>(true); } }

    /// <summary>
    /// Destroys the window at the end of the frame, or _delayMilliseconds later when asked.
    /// </summary>
    public void CloseWindow(bool _closeAfterDelay = false, int _delayMilliseconds = 0)
    {
        Destroy(gameObject, _closeAfterDelay ? _delayMilliseconds / 1000f : 0f);
    }
}
