using UnityEngine;

/// <summary>
/// Component that will be added to each interactable in the scene.
/// </summary>
[DisallowMultipleComponent]
public class InteractableComponent : MonoBehaviour
{
    #region Editor Variables

    /// <summary>
    /// The scriptable object that our data is contained on.
    /// </summary>
    public InteractableScriptable interactableScriptable;
    
    /// <summary>
    /// The name of the Interactable, synced to the GameObject's name
    /// </summary>
    [HideInInspector]
    public string interactableName = string.Empty;
    
    /// <summary>
    /// The selected Interactable. This is a cached value to help us control stuff on the editor
    /// </summary>
    [HideInInspector]
    public GameObject selectedInteractable;

    #endregion
    
    #region Public Methods

    /// <summary>
    /// Method to sync the InteractableComponent's data from the GameObject we're attached too.
    /// </summary>
    public void FillInformation()
    {
        // The name is copied now. Renaming the GameObject later leaves it unchanged until this
        // runs again.
        interactableName = gameObject.name;
        // After this call, selectedInteractable is always this component's own GameObject.
        selectedInteractable = gameObject;
    }

    #endregion
}
