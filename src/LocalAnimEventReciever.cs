using System.Collections.Generic;
using Wellatec.Ardent.Utils;
using System.Linq;
using UnityEngine;

/// <summary>
/// Component that allows for anim event to be triggered via specific GameObjects on another gameobject all in one gameobject's animation
/// </summary>
[DisallowMultipleComponent]
public class LocalAnimEventReciever : MonoBehaviour
{
    #region Private Variables

    /// <summary>
    /// Holder for our Events' Trigger Controller component we get from the GameObject's parent
    /// </summary>
    private EventsTriggerController m_triggerComponent;

    #endregion
    #region Public Methods

    /// <summary>
    /// Standard Unity Animation event that allows for a gameobject to execute a reaction based on an animation clip's specified time and unique anim key.
    /// </summary>
    /// <param name="_eventData">parameter that specifies the gameobject+animation key for the animation event</param>
    public void AnimationEventTriggered(string _eventData)
    {
        // The full event string is kept unsplit and forwarded below; this split is only used to
        // check ownership.
        List<string> splitResult = GameObjectGUIDUtils.SplitGUID(_eventData).ToList();

        //If we fail to find it, let's attempt one last time in the parent
        if (m_triggerComponent == null)
        { 
            // The controller is cached after the first successful lookup. A failed lookup is
            // retried on every event.
            m_triggerComponent = GetComponentInParent<EventsTriggerController>();
        }

        if (m_triggerComponent == null)
        {
            Debug.LogError("No Event Trigger Controller on Parent");
            return;
        }

        // The event runs only if some piece exactly equals this object's name or the controller
        // object's name. Find returns null when nothing matches.
        if (string.IsNullOrEmpty(splitResult.Find(splitName => (splitName == gameObject.name || splitName == m_triggerComponent.gameObject.name))))
        {
            Debug.LogWarning($"Anim Event doesn't belong to this gameobject, returning. Event Is for : {splitResult[0]}, not {gameObject.name}");
            return;
        }

        // The controller receives the original string, not the split pieces.
        m_triggerComponent.AnimationEventTriggered(_eventData);
    }

    #endregion
}
