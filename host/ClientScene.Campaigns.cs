/*
 * Builds the creation kit's campaign and session editors in code. It creates both managers with
 * their panels, lists, fields and buttons, and hands the panels to the creation kit controller.
 * Buttons get runtime listeners to manager methods, and text fields mark the owning editor unsaved
 * once an edit ends. Explicit assignments come before each manager's Fill, and creationKit must
 * already exist because its methods are wired and its fields set here. The static helpers at the
 * end build the shared pieces: list-item prefabs, labelled buttons, input fields and self-sizing
 * scroll lists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public partial class ClientScene
    {
        public CampaignManager campaignManager;
        public SessionManager sessionManager;

        /// <summary>
        /// The creation kit's campaign and session editors: the campaign select, edit campaign (with the campaign's
        /// sessions) and edit session panels that CreationKitUIController switches, their lists, fields and buttons.
        /// </summary>
        private void BuildCampaigns(Transform _root)
        {
            campaignManager = Child(_root, "CampaignManager").AddComponent<CampaignManager>();
            sessionManager = Child(_root, "SessionManager").AddComponent<SessionManager>();
            // These are short local names for the two managers; the lambdas below capture these
            // locals, which keep pointing at the same managers.
            CampaignManager campaigns = campaignManager;
            SessionManager sessions = sessionManager;

            Transform sidebar = Child(campaigns.transform, "Sidebar", true).transform;
            Set(campaigns, "m_sidebarHeader", Child(sidebar, "SidebarHeader", true).AddComponent<Text>());
            // creationKit.CheckBeforeCampaignSelect is bound here, so BuildCreationKit has to
            // create and fill creationKit before calling this method.
            MenuButton(sidebar, "BackToCampaignsButton", creationKit.CheckBeforeCampaignSelect);

            Transform select = Child(campaigns.transform, "CampaignSelectMenu", true).transform;
            campaigns.campaignMenuSelect = select.gameObject;
            campaigns.campaignScrollRect = ListScroll(select, "CampaignScroll");
            campaigns.campaignSelectPrefab = ButtonPrefab("CampaignSelectPrefab");
            // A null handler leaves the button with no listener; only the button reference is
            // passed to the manager.
            Set(campaigns, "m_newCampaignButton", MenuButton(select, "NewCampaignButton", null));
            Set(campaigns, "m_selectedCampaignDescription", Child(select, "CampaignDescription", true).AddComponent<Text>());
            MenuButton(select, "EditCampaignButton", campaigns.OpenCampaignToEdit);
            MenuButton(select, "DuplicateCampaignButton", campaigns.DuplicateCampaign);
            MenuButton(select, "DeleteCampaignButton", campaigns.DeleteCampaignFromMenu);

            Transform edit = Child(campaigns.transform, "EditCampaignMenu", true).transform;
            campaigns.editCampaignMenu = edit.gameObject;
            // onEndEdit fires when an edit finishes, not on every keystroke, so the unsaved flag
            // is set once per finished edit.
            campaigns.editCampaignName = Field(edit, "CampaignNameField", () => campaigns.campaignUnsaved = true);
            campaigns.editCampaignDescription = Field(edit, "CampaignDescriptionField", () => campaigns.campaignUnsaved = true);
            campaigns.saveCampaign = MenuButton(edit, "SaveCampaignButton", () => campaigns.EditCampaign());
            MenuButton(edit, "DeleteOpenCampaignButton", campaigns.DeleteCampaign);
            Fill(campaigns);

            // The open campaign's panel also lists its sessions: it is the controller's session select menu too.
            sessions.sessionScrollRect = ListScroll(edit, "SessionScroll");
            sessions.playerSessionButtonPrefab = ButtonPrefab("PlayerSessionButtonPrefab");
            sessions.createSessionButtonPrefab = ButtonPrefab("CreateSessionButtonPrefab");
            Set(sessions, "m_sessionDescriptionText", Child(edit, "SessionDescription", true).AddComponent<Text>());
            // The buttons that act on the selected session start off, with no session selected.
            Button[] sessionButtons =
            {
                MenuButton(edit, "EditSessionButton", sessions.EditSelectedSession),
                MenuButton(edit, "DuplicateSessionButton", sessions.DuplicateSelectedSession),
                MenuButton(edit, "DeleteSessionButton", sessions.DeleteSelectedSession)
            };
            foreach (Button button in sessionButtons) button.interactable = false;
            // The array holds the same button objects that were just disabled, so m_sessionButtons
            // and the panel refer to one set of buttons.
            Set(sessions, "m_sessionButtons", sessionButtons);

            Transform editSession = Child(sessions.transform, "EditSessionMenu", true).transform;
            sessions.editSessionMenu = editSession.gameObject;
            sessions.editSessionName = Field(editSession, "SessionNameField", () => sessions.sessionUnsaved = true);
            // The name field has two listeners. onEndEdit marks the session unsaved, while
            // onValueChanged runs the illegal-character check on every change of the text.
            sessions.editSessionName.onValueChanged.AddListener(_text => sessions.CheckSessionNameForIllegalChars());
            sessions.editSessionDescription = Field(editSession, "SessionDescriptionField", () => sessions.sessionUnsaved = true);
            sessions.editSessionScrollRect = ListScroll(editSession, "SessionEncounterScroll");
            sessions.saveSession = MenuButton(editSession, "SaveSessionButton", sessions.SaveSessionButtonBehaviour);
            MenuButton(editSession, "RemoveSessionButton", sessions.RemoveSession);
            MenuButton(editSession, "BackToSessionsButton", creationKit.CheckBeforeEditSession);
            Fill(sessions);

            // The same edit panel goes into both m_editCampaignMenu and m_sessionSelectMenu, so
            // the controller's two menus are one object.
            Set(creationKit, "m_editCampaignMenu", edit.gameObject);
            Set(creationKit, "m_sessionSelectMenu", edit.gameObject);
            Set(creationKit, "m_editSessionMenu", editSession.gameObject);
            // includeInactive true lets the search reach an inactive screen; if there is none,
            // .gameObject throws a NullReferenceException.
            creationKit.GetComponentInChildren<UnsavedChangesScreen>(true).gameObject.SetActive(false);
        }

        /// <summary>A list-item prefab: a Button with its Image and a Text label child.</summary>
        private GameObject ButtonPrefab(string _name)
        {
            // Unlike MenuButton, this leaves the label's text unset.
            GameObject prefab = Prefab(_name, typeof(Button), typeof(Image));
            Child(prefab.transform, "Text", true).AddComponent<Text>();
            return prefab;
        }

        /// <summary>A labelled button in a panel, wired to the handler the scene's persistent listener calls.</summary>
        private static Button MenuButton(Transform _panel, string _name, UnityAction _handler)
        {
            // The compiler picks this overload by its Transform first argument, unlike the Menu
            // file's overload that takes a panel index.
            Button button = Child(_panel, _name, true).AddComponent<Button>();
            button.gameObject.AddComponent<Image>();
            Child(button.transform, "Text", true).AddComponent<Text>();
            // A null handler is allowed and simply adds no listener, as with NewCampaignButton.
            if (_handler != null) button.onClick.AddListener(_handler);
            return button;
        }

        /// <summary>An input field whose finished edits call the handler (the scene marks its editor unsaved).</summary>
        private static InputField Field(Transform _panel, string _name, UnityAction _onEdited)
        {
            InputField field = Child(_panel, _name, true).AddComponent<InputField>();
            // The entered text is discarded; the handler only learns that an edit ended.
            field.onEndEdit.AddListener(_text => _onEdited());
            return field;
        }

        /// <summary>A scroll view whose content lays out its children and sizes itself to them.</summary>
        private static ScrollRect ListScroll(Transform _panel, string _name)
        {
            ScrollRect scroll = Child(_panel, _name, true).AddComponent<ScrollRect>();
            GameObject content = Child(scroll.transform, "Content", true);
            // VerticalLayoutGroup stacks the entries top to bottom and SetContentSize sizes the
            // content to them, so the list grows as entries are added.
            content.AddComponent<VerticalLayoutGroup>();
            content.AddComponent<SetContentSize>();
            scroll.content = content.GetComponent<RectTransform>();
            return scroll;
        }
    }
}
