/*
 * Stores one stage transform as an asset: its type, display name, and lists of approach states,
 * view states, interactables and ambiences. The three DeepCopy methods each return a new list
 * holding one copy-constructed element per entry, in the same order. Callers can therefore
 * rearrange the result without touching the asset's lists. No method copies Ambiences.
 */
using Evleren.Ardent.Data;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ViewStateScriptable : ScriptableObject
{
    [Tooltip("The Type of Stage Transform. This is database relevant information.")]
    public StageType stageType;
    /// <summary>
    /// Category of the stage transform, stored with the asset. NONE is its default value.
    /// </summary>
    public enum StageType { NONE, Stage, Interact, NPC, Creature }
    [Tooltip("The Display Name of the Stage Transform")]
    public string stageTransformName;

    public List<StateType> Approach = new List<StateType>();
    public List<StateType> View = new List<StateType>();
    public List<Interactable> Interactables = new List<Interactable>();
    [Space(10)]

    public List<Ambience> Ambiences = new List<Ambience>();


    /// <summary>
    /// Deep Copies the Approach Data List
    /// </summary>
    /// <returns></returns>
    public List<StateType> DeepCopyApproachData()
    {
        List<StateType> deepCopiedData = new List<StateType>();
        foreach (var data in this.Approach)
        {
            // A new StateType per entry, so the returned list shares no element objects with
            // Approach. An empty Approach yields an empty list.
            StateType newData = new StateType(data);
            deepCopiedData.Add(newData);
        }

        return deepCopiedData;
    }

    /// <summary>
    /// Deep Copies the View Data List
    /// </summary>
    /// <returns></returns>
    public List<StateType> DeepCopyViewData()
    {
        List<StateType> deepCopiedData = new List<StateType>();
        foreach (var data in this.View)
        {
            // Same copying as for Approach, applied to View.
            StateType newData = new StateType(data);
            deepCopiedData.Add(newData);
        }

        return deepCopiedData;
    }

    /// <summary>
    /// Performs a deep copy of the interactable data
    /// </summary>
    /// <returns></returns>
    public List<Interactable> DeepCopyInteractableData()
    {
        List<Interactable> deepCopiedData = new List<Interactable>();
        foreach (var data in this.Interactables)
        {
            // Each interactable goes through Interactable's copy constructor, so the returned list
            // shares no element objects with Interactables.
            Interactable newData = new Interactable(data);
            deepCopiedData.Add(newData);
        }

        return deepCopiedData;
    }
}
