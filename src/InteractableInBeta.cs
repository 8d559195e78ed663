/*
 * On Start, sets the assigned Button and Toggle to interactable or not, using enabledInBeta when
 * AppManager reports a beta build and enabledOutOfBeta otherwise. Controls left unassigned are
 * skipped.
 */
using UnityEngine;
using UnityEngine.UI;

using Evleren.Core;

public class InteractableInBeta : MonoBehaviour
{
    [Tooltip("If we're in beta, this bool determines if given UI elements are interactable or not")]
    public bool enabledInBeta = true;

    /// <summary>
    /// Read only when AppManager does not report a beta build.
    /// </summary>
    [Tooltip("If we're in beta, this bool determines if given UI elements are interactable or not")]
    public bool enabledOutOfBeta = true;

    public Button button;
    public Toggle toggle;

    private void Start()
	{
        // Read once in Start, so a later change to the beta state does not update the controls.
        if(AppManager.Instance.isBeta)
		{
            if (button != null)
            {
                button.interactable = enabledInBeta;
            }

            if (toggle != null)
            {
                toggle.interactable = enabledInBeta;
            }
			return;
		}

        if(button != null)
		{
            button.interactable = enabledOutOfBeta;
        }

        if (toggle != null)
        {
            toggle.interactable = enabledOutOfBeta;
        }
	}
}
