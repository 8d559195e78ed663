using System;
using System.Collections.Generic;

using UnityEngine;

//This script handles the various options for aura'd colours and various fx in AR
public class MaterialOptionsScriptable : ScriptableObject
{
    /// <summary>
    /// Preset materials and particle effects chosen by name for AR.
    /// </summary>
    public List<MaterialOptions> premadeMaterialOptions = new List<MaterialOptions>();
}

[Serializable]
public class MaterialOptions
{
    public string name;
    public Material chosenMaterial;
    public GameObject particlePrefabToAdd;
}
