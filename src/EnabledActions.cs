using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable Data Class. Holds the data for trigger events for enabled and disabled gameobjects.
/// </summary>
[System.Serializable]
public class EnabledActions
{
    #region Enums

    /// <summary>
    /// State of the actions. On Enable or On Disable
    /// </summary>
    public enum EnabledChanged
    {
        /// <summary>
        /// Unity stores this enum by its integer value, so reordering the members changes what
        /// existing assets mean.
        /// </summary>
        OnEnable,
        OnDisable
    }

    #endregion

    #region Editor Variables

    /// <summary>
    /// Display name to hopefully help organize the data better in the editor screens.
    /// </summary>
    [Tooltip("The display name for the Trigger that contains actions. OPTIONAL")]
    public string onEnableChangeDisplayName;

    /// <summary>
    /// State of the gameobject that will trigger the Trigger Event(s)
    /// </summary>
    [Tooltip("What state will be triggered")]
    public EnabledChanged enableChangeState;

    /// <summary>
    /// List of the Data for the Events that will happen when the gameobject state is changed to what is specified.
    /// </summary>
    public List<TriggerableActions> actionsOnChange = new List<TriggerableActions>();

    #endregion

    #region Public Methods


    /// <summary>
    /// Default Constructor
    /// </summary>
    public EnabledActions() { }


    /// <summary>
    /// Copy Constructor
    /// </summary>
    /// <param name="_copiedData">EnabledActions object thats being copied</param>
    public EnabledActions(EnabledActions _copiedData)
    {
        onEnableChangeDisplayName = _copiedData.onEnableChangeDisplayName;
        enableChangeState = _copiedData.enableChangeState;
        // This builds a new list of new TriggerableActions from each source entry, so adding or
        // removing entries on either object leaves the other untouched.
        _copiedData.actionsOnChange.ForEach(data => { actionsOnChange.Add(new TriggerableActions(data)); });
    }

    /// <summary>
    /// Method to fill the Entity data from the interactableUiEntity and the interactableUIEntityList to the event data.
    /// EventData is independent from the Entity system, so the required information for the Evetn System is needed to be copied.
    /// </summary>
    public void FillEnabledActionsData(GameObject _parent)
    {
        // Each action resolves its references under _parent. Actions added after this call are not
        // filled.
        foreach (var trigger in actionsOnChange)
        {
            trigger.FillActionsData(_parent);
        }
    }

    #endregion
}
