using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable Data Class. Holds the data related to the sequence action that takes place at specified time during the gameobjects animation.
/// </summary>
[System.Serializable]
public class EventAnimData
{
    #region Editor Variables

    /// <summary>
    /// The unique Animation Clip Key for this Animation's Clip
    /// </summary>
    public string clipNameKey;

    /// <summary>
    /// Display Name for this Event. MANDATORY
    /// </summary>
    [Tooltip("Display Name for this Event. MANDATORY")]
    public string displayName;

    /// <summary>
    /// The time during the Animation Clip this event will fire. This will be equal to the frames divided by 30
    /// </summary>
    [Tooltip("The time during the Animation Clip this event will fire. This will be equal to the frames divided by 30")]
    public float triggerTime;

    /// <summary>
    /// The frame on the Animation Clip this event will fire. This will be equal to the time multiplied by 30
    /// </summary>
    [Tooltip("The frame on the Animation Clip this event will fire. This will be equal to the time multiplied by 30")]
    public int triggerFrame;

    /// <summary>
    /// This stays unset until FillEventAnimData writes parentGUID|displayName|clipNameKey, for
    /// example "abc|Open|door_open".
    /// </summary>
    public string functionParam;

    /// <summary>
    /// Private method to link the Animation With Unity's Animation Event system.
    /// This should never be an actual function if left to default
    /// </summary>
    public string functionName = "AnimationEventTriggered";

    /// <summary>
    /// List of Data for the sequence actions that will take place when the event is fired off.
    /// </summary>
    public List<TriggerableActions> actionsOnEvent = new List<TriggerableActions>();

    #endregion

    #region Public Methods

    /// <summary>
    /// Default COnstructor
    /// </summary>
    public EventAnimData() { }


    /// <summary>
    /// Copy Constructor
    /// </summary>
    /// <param name="_copiedData">EventAnimData object thats being copied</param>
    public EventAnimData(EventAnimData _copiedData)
    {
        // functionName is not copied, so the copy holds the field default.
        clipNameKey = _copiedData.clipNameKey;
        displayName = _copiedData.displayName;
        triggerTime = _copiedData.triggerTime;
        triggerFrame = _copiedData.triggerFrame;
        functionParam = _copiedData.functionParam;
        // Each action is rebuilt through its copy constructor rather than shared by reference.
        foreach (var actions in _copiedData.actionsOnEvent)
        {
            actionsOnEvent.Add(new TriggerableActions(actions));
        }
    }

    /// <summary>
    /// Method to fill the Entity data from the interactableUiEntity and the interactableUIEntityList to the event data.
    /// EventData is independent from the Entity system, so the required information for the Evetn System is needed to be copied.
    /// </summary>
    public void FillEventAnimData(string _parentGUID, GameObject _parent)
    {
        // This overwrites any earlier value, including a copied one. An empty displayName still
        // yields two separators, as in "abc||door_open".
        functionParam = _parentGUID + "|" + displayName + "|" + clipNameKey;
        foreach (var eventData in actionsOnEvent)
        {
            eventData.FillActionsData(_parent);
        }
    }

    #endregion
}
