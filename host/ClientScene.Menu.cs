/*
 * Builds the menu scene's MenuUIController in code: one panel per menu index up to
 * HideAllWindowsUIIndex, named where known, with only the login panel active. It adds a hidden
 * login blocker, the panel buttons and the settings window handler. Panels are appended in index
 * order, so menu.menuElements[i] is panel i, which the index-based MenuButton relies on.
 * BuildLogin runs last because it wires menu methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.UI;

namespace Host
{
    public partial class ClientScene
    {
        /// <summary>The menu panels by the indices the client switches to (the others are plain panels).</summary>
        public const int LoginPanel = 0, SignUpPanel = 5, PasswordResetPanel = 8;

        public MenuUIController menu;
        public CreationKitUIHandler menuWindows;
        public Button forgotPasswordButton, gmButton, playerButton, eulaButton, settingsButton, quitButton, devButton;

        /// <summary>The menu scene (build index 2, loaded by AppManager.LoadMenu): the login panel shows first.</summary>
        private void BuildMenu(Transform _root)
        {
            menu = Child(_root, "MenuUIController").AddComponent<MenuUIController>();
            // A duplicate key throws ArgumentException, so CharacterSelectionUIIndex and
            // HideAllWindowsUIIndex must differ from 0, 5 and 8 and from each other.
            Dictionary<int, string> names = new Dictionary<int, string>
            {
                { LoginPanel, "Login" }, { SignUpPanel, "SignUp" }, { PasswordResetPanel, "PasswordReset" },
                { MenuUIController.CharacterSelectionUIIndex, "CharacterSelection" }, { MenuUIController.HideAllWindowsUIIndex, "MainMenu" },
            };
            for (int i = 0; i <= MenuUIController.HideAllWindowsUIIndex; i++)
            {
                // Indices without a name get a numbered one; index 3 becomes "MenuElement3".
                GameObject panel = Child(menu.transform, names.TryGetValue(i, out string name) ? name : "MenuElement" + i, true);
                // Only index 0, the login panel, starts active; every other panel starts hidden.
                panel.SetActive(i == LoginPanel);
                // Add appends, so menuElements has to start empty for panel i to land at position
                // i.
                menu.menuElements.Add(panel);
            }
            GameObject blocker = Child(menu.transform, "LoginBlocker", true);
            Child(blocker.transform, "Text", true).AddComponent<Text>();
            blocker.SetActive(false);
            Set(menu, "m_loginBlocker", blocker);
            Fill(menu);

            forgotPasswordButton = MenuButton(LoginPanel, "ForgotPassword", menu.OpenPasswordReset);
            gmButton = MenuButton(MenuUIController.CharacterSelectionUIIndex, "GM", () => menu.IsGM(true));
            playerButton = MenuButton(MenuUIController.CharacterSelectionUIIndex, "Player", () => menu.IsGM(false));
            eulaButton = MenuButton(MenuUIController.HideAllWindowsUIIndex, "EULA", menu.OpenEULA);
            settingsButton = MenuButton(MenuUIController.HideAllWindowsUIIndex, "Settings", menu.OpenSettingsMenu);
            quitButton = MenuButton(MenuUIController.HideAllWindowsUIIndex, "Quit", menu.CloseApplication);
            devButton = MenuButton(MenuUIController.HideAllWindowsUIIndex, "ChangeToDev", menu.ChangeToDev);

            // OpenSettingsMenu opens the settings window through the creation-kit window handler.
            menuWindows = Child(_root, "CreationKitUIHandler").AddComponent<CreationKitUIHandler>();
            Set(menuWindows, "m_settingsMenuWindowScheme", Window<SettingsMenuVM>("SettingsMenu"));
            Fill(menuWindows);

            BuildLogin(_root);
        }

        /// <summary>A button on a menu panel, wired to the handler its press reaches.</summary>
        private Button MenuButton(int _panel, string _name, UnityEngine.Events.UnityAction _handler)
        {
            // The object is named _name plus "Button" and labelled _name, so "GM" gives GMButton
            // showing GM.
            Button button = Child(menu.menuElements[_panel].transform, _name + "Button", true).AddComponent<Button>();
            Child(button.transform, "Text", true).AddComponent<Text>().text = _name;
            // Unlike the Transform overload, this one has no null check on the handler.
            button.onClick.AddListener(_handler);
            return button;
        }
    }
}
