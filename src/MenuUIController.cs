/*
 * Drives the front-end menu screens. It keeps one static instance, switches which entry of
 * menuElements is visible, and passes button clicks on to other singletons for login forms, the
 * EULA, the database target, UI sounds and settings. Screen switching is by index, so the numbered
 * screens used here (5, 8, 9, 15) only match if the scene keeps that order in menuElements. The
 * login blocker update is queued onto the main thread, so it can be requested from code running
 * elsewhere.
 */
using Evleren.Core;
using Evleren.Core.Postgres;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Wellatec.Core.UI;

public class MenuUIController : MonoBehaviour
{
    /// <summary>
    /// These are positions in menuElements and only hold while the scene's list keeps that order.
    /// </summary>
    public const int CharacterSelectionUIIndex = 9;
    public const int HideAllWindowsUIIndex = 15;
    /// <summary>
    /// Set by the first Awake; later copies leave it pointing at the first one.
    /// </summary>
    public static MenuUIController Instance;

    [SerializeField, Tooltip("A blocker that visually shows when we're logging the user in and can't be doing stuff")]
    private GameObject m_loginBlocker;

    public List<GameObject> menuElements = new List<GameObject>();
    public List<Button> toDisable = new List<Button>();

    public byte[] dataToSend;
    private bool m_showStoreLoadingOverlay = true;

    /// <summary>
    /// Keeps a single instance; when one exists, this later component destroys itself.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        Instance = this;
    }

    void Start()
    {
    }

    private void OnEnable()
    {
        // Runs each time the menu is enabled. It releases assets nothing references any more and
        // forces a garbage collection, which can cost a noticeable frame.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Set the blocker active and change its text
    /// </summary>
    public void SetLoginBlockerActive(bool _val, string _blockerText = "")
    {
        // Unity objects may only be touched on the main thread, so the text change and the
        // activation are queued through the dispatcher together.
        Dispatcher.RunOnMainThread( () => {
            // An empty text, the default, keeps whatever the blocker already shows. Passing true
            // lets the Text be found even under an inactive child.
            if (_blockerText != string.Empty)
            {
                var text = m_loginBlocker.GetComponentInChildren<Text>(true);
                if (text != null)
                {
                    text.text = _blockerText;
                }
            }
            m_loginBlocker.SetActive(_val);
        });
    }
    public void EnableMenuElement(int _elementNum)
    {
        // Only the upper bound is checked. Every element is hidden first and then only the chosen
        // one is shown; for example, 8 leaves just menuElements[8] active.
        if (_elementNum >= menuElements.Count)
        {
            Debug.LogError("Index out of array range");
            return;
        }
        for (int i = 0; i < menuElements.Count; ++i)
        {
            if (menuElements[i] != null)
            {
                menuElements[i].SetActive(false);
            }
        }

        menuElements[_elementNum].SetActive(true);
    }

    public void EnableMenuElement(GameObject _element)
    {
        // Shows the entry that is the same object as _element and hides the rest. If _element is
        // not in the list, every entry is hidden.
        foreach (var go in menuElements)
        {
            go.SetActive(_element == go);
        }
    }

    /// <summary>
    /// Called when a button saying wether the player is a GM should be clicked
    /// </summary>
    public void IsGM(bool _isGM)
    {
        if (_isGM)
        {
            AppManager.Instance.CreateGM();
        }
        else
        {
            AppManager.Instance.CreatePlayer();
        }
        // Runs after either branch, so both GMs and players take the current user's display name
        // as their player name.
        AppManager.Instance.playerName = AppManager.Instance.currentUserDisplayName;
    }

    /// <summary>
    /// Called when the Play Game button is clicked
    /// </summary>
    public async void StartGame()
    {
    }

    public void CloseApplication()
    { 
        Application.Quit();
    }

    public void OpenEULA()
    {
        AppManager.Instance.GetComponent<EULAHandler>().ShowEULAMobile(true);
    }

    public void OpenMainMenu()
    {
        // Uses the hide-all index rather than a main menu screen of its own, so this hides every
        // window in the list.
        EnableMenuElement(HideAllWindowsUIIndex);
    }

    public void OpenPasswordReset()
    {
        // Copies the typed login email into the reset form before screen 8 is shown, so the user
        // need not type it again.
        FirebaseLogin.Instance.resetEmailInput.SetValue(FirebaseLogin.Instance.loginEmailInput.text);
        EnableMenuElement(8);
    }

    public void OpenSignUp()
    {
        // As with password reset, the login email is carried into the sign-up form before screen 5
        // is shown.
        FirebaseLogin.Instance.createEmailInput.SetValue(FirebaseLogin.Instance.loginEmailInput.text);
        EnableMenuElement(5);
    }

    public void RemovePlayerInSessionPrefabs()
    {

    }

    public void ChangeToProd()
    {
    }

    public void ChangeToDev()
    {
        // Points database access at the development target for the calls that follow.
        PostgreSQLAccessor.Instance.SetDatabaseTarget(PostgreSQLAccessor.TargetDatabase.e_development);
    }

    public void OnCreationKitLoginButtonPressed()
    {
    }

    public async void LoadNewsFeed()
    {
    }

    public void OpenChangeNameMenu(bool _openedFromSettings)
    {
    }

    /// <summary>
    /// Directly called from button
    /// </summary>
    public void PlayConfirmUISound()
    {
        Wellatec.Core.Audio.UIAudioController.Instance.PlayUISound(Wellatec.Core.Audio.UISounds.e_confirm, true);
    }

    /// <summary>
    /// Directly called from button
    /// </summary>
    public void PlayDenyUISound()
    {
        Wellatec.Core.Audio.UIAudioController.Instance.PlayUISound(Wellatec.Core.Audio.UISounds.e_deny, true);
    }

    public void OpenLandingPage()
    {
    }

    public void OpenSettingsMenu()
    {
        // Builds a new settings menu on the front interface layer on each call and runs
        // Setup(false) on it straight away.
        CreationKitUIHandler.Instance.CreateSettingsMenu(InterfaceLayer.e_front, null).Setup(false);
    }
}
