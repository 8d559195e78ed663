using Wellatec.Ardent.Utils;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable Data Class. Shows how to editor can add new material(s) to Gameobject's renderer
/// </summary>
[System.Serializable]
public class MaterialsAdded
{
    #region Editor Variables

    /// <summary>
    /// The material the user wants to add to the gameobjects' renderer
    /// </summary>
    public Material materialToAdd;

    /// <summary>
    /// The gameobjects GUID's that are available to add the material to.
    /// </summary>
    public List<string> selectedRenderersGUID = new List<string>();

    #endregion

    #region Runtime Variables

    /// <summary>
    /// Since we're at runtime, we need to save off the original renders and their materials. This will allow us to reset the materials back.
    /// </summary>
    [HideInInspector]
    public Dictionary<Renderer, Material[]> originalRendersAndMaterials = new Dictionary<Renderer, Material[]>();

    #endregion

    #region Public Methods

    /// <summary>
    /// Default constructor
    /// </summary>
    public MaterialsAdded() { }

    /// <summary>
    /// Copy Constructor
    /// </summary>
    /// <param name="_copiedData">MaterialsAdded object thats being copied</param>
    public MaterialsAdded(MaterialsAdded _copiedData)
    {
        materialToAdd = _copiedData.materialToAdd;
        // The GUID list is copied as a new list. The captured originals are not copied, so a copy
        // must run FillMaterialsData before Reset or Apply.
        selectedRenderersGUID = new List<string>(_copiedData.selectedRenderersGUID);
    }

    /// <summary>
    /// This restores the arrays captured by FillMaterialsData and does nothing until that has run.
    /// </summary>
    public void ResetMaterials()
    {
        foreach (KeyValuePair<Renderer, Material[]> originalRendersAndMaterial in originalRendersAndMaterials)
        {
            Renderer render = originalRendersAndMaterial.Key;
            // A destroyed Renderer is skipped here too, as ApplyMaterials skips it.
            if (render == null)
            {
                continue;
            }
            Material[] materials = originalRendersAndMaterial.Value;
            render.materials = materials;
        }
    }
    public void ApplyMaterials()
    {
        // Resetting first keeps repeated calls from stacking. A renderer with 2 materials has 3
        // after any number of calls.
        ResetMaterials();
        foreach (var key in originalRendersAndMaterials.Keys)
        {
            // A destroyed Renderer compares equal to null through Unity's overloaded ==.
            if(key == null)
            {
                continue;
            }
            List<Material> currentMaterials = new List<Material>();
            key.GetMaterials(currentMaterials);
            currentMaterials.Add(materialToAdd);
            key.materials = currentMaterials.ToArray();
        }
    }

    /// <summary>
    /// Method to fill the Gameobjects stored in the renderAndMaterialsDictionary, so that it can be reset any time. Stored using dictionary, so if it already has one, do NOT add it.
    /// </summary>
    public void FillMaterialsData(GameObject _parent)
    {
        // Clearing discards the saved originals. Filling while the added material is applied would
        // capture it as an original.
        originalRendersAndMaterials.Clear();
        foreach (var renderGUID in selectedRenderersGUID)
        {
            GameObject objectToAddMaterial = GameObjectGUIDUtils.FindGameObjectFromGUID(_parent.transform, renderGUID);
            if(objectToAddMaterial == null)
            {
                continue;
            }

            if(!objectToAddMaterial.TryGetComponent<Renderer>(out var renderer))
            {
                continue;
            }

            // Duplicate GUIDs, or several GUIDs on one renderer, keep only the first capture.
            if (originalRendersAndMaterials.ContainsKey(renderer))
            {
                Debug.LogWarning("Render Already has key stored: " + renderer.name);
                continue;
            }

            // A separate array is stored so later assignments to renderer.materials do not alter
            // the saved originals.
            Material[] currentMaterials = new Material[renderer.materials.Length];
            for(int i = 0; i < renderer.materials.Length; ++i)
            {
                currentMaterials[i] = renderer.materials[i];
            }
            originalRendersAndMaterials.Add(renderer, currentMaterials);
        }
    }

    #endregion
}
