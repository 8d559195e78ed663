/*
 * Wires the two buttons of an unsaved-changes prompt. Either choice clears the unsaved flags of
 * the session, encounter and campaign managers, hides the prompt and then runs the caller's
 * actions in list order. Discard first reloads campaigns from the database and refreshes the
 * current one; save writes the edits first.
 */
using Wellatec.Core.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnsavedChangesScreen : MonoBehaviour
{
    public Button discardChanges;
    public Button saveAndContinue;

    public void GiveDiscardActions(List<Action> _actions)
    {
        // Listeners are cleared first, so calling this again replaces the earlier actions instead
        // of running both sets.
        discardChanges.onClick.RemoveAllListeners();
        saveAndContinue.onClick.RemoveAllListeners();

        discardChanges.onClick.AddListener(() =>
        {
            // The flags are cleared and the actions run only inside the load callback, so nothing
            // continues until the reload has finished.
            CreationKitUIController.Instance.campaignManager.DatabaseLoadCampaigns(() =>
            {
                CreationKitUIController.Instance.campaignManager.RefreshCurrentCampaing();
                CreationKitUIController.Instance.sessionManager.sessionUnsaved = false;
                CreationKitUIController.Instance.encounterManager.encounterUnsaved = false;
                CreationKitUIController.Instance.campaignManager.campaignUnsaved = false;
                gameObject.SetActive(false);
                _actions.ForEach((action) => { action.Invoke(); });
            });
        });

        saveAndContinue.onClick.AddListener(async () =>
        {
            EncounterManager encounterManager = CreationKitUIController.Instance.encounterManager;
            // The session, campaign and encounter saves are awaited before the actions run.
            await CreationKitUIController.Instance.sessionManager.EditSession(); 
            await CreationKitUIController.Instance.campaignManager.EditCampaign();
            // The encounter is saved only when there is a manager with a current encounter; the
            // session and campaign saves happen regardless.
            if (encounterManager !=null && encounterManager.currentEncounter != null)
            {
                await encounterManager.DatabaseSaveExistingEncounter(encounterManager.currentEncounter);
            }
            gameObject.SetActive(false);
            CreationKitUIController.Instance.sessionManager.sessionUnsaved = false;
            CreationKitUIController.Instance.encounterManager.encounterUnsaved = false;
            CreationKitUIController.Instance.campaignManager.campaignUnsaved = false;
            // If any awaited save throws, the handler stops there: the prompt stays open, the
            // flags stay set and no action runs.
            _actions.ForEach((action) => { action.Invoke(); });
        });
    }
}
