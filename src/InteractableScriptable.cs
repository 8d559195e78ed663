/*
 * Asset holding a serialized list of Interactable entries, editable as one object.
 */
using System.Collections.Generic;
using Evleren.Ardent.Data;
using UnityEngine;

[System.Serializable]
public class InteractableScriptable : ScriptableObject
{
    public List<Interactable> localInteractableData = new List<Interactable>();
}
