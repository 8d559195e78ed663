/*
 * Runs the login screen's sign-in, sign-up, password reset and sign-out flows on top of Firebase
 * Auth, then loads the matching database user record and the creation-kit scene. Each login entry
 * point goes through the same gates in turn: device permissions, network reachability and a remote
 * version check. Only after those does it run a provider sign-in whose success leads to
 * SetupAfterLogin. SetupAfterLogin copies the Firebase user into AppManager, then PullUserData
 * fetches, creates or patches the database record into m_currentUser. Role checks then turn the
 * record's account type into the AppManager isDev and isTester flags. The signIn and signUp
 * buttons are disabled while a flow runs and re-enabled on each failure or exit path.
 */
using System;
using System.Threading.Tasks;
using Wellatec.Core.Postgres;
using Wellatec.Core.Utils;
using Firebase.Auth;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LunarConsolePlugin;

using Wellatec.Core.Audio;
using UnityEngine.Networking;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;

public class FirebaseLogin : MonoBehaviour
{
    #region Properties
    #region public:
    /// <summary>
    /// Single instance set by Awake; other code reaches the login controller through it.
    /// </summary>
    public static FirebaseLogin Instance;
    /// <summary>
    /// The database record for the signed-in user, filled by PullUserData and cleared by SignOut.
    /// </summary>
    public DBUser currentUser { get { return m_currentUser; } }
    #endregion

    #region const:
    /// <summary>
    /// The four account type strings compared against DBUser.accounttype; the role checks treat
    /// ContentUploader the same as Developer.
    /// </summary>
    public const string ContentUploaderType = "ContentUploader";
    public const string DeveloperAccountType = "Developer";
    public const string TesterAccountType = "Tester";
    /// <summary>
    /// Assigned to every record that CreateNewUserData makes.
    /// </summary>
    public const string UserAccountType = "User";
    #endregion

    #region Actions:
    /// <summary>
    /// Invoked at the start of SignOut, before Firebase sign-out and before user data is cleared.
    /// </summary>
    public Action signOutAction;
    #endregion

    #region Assignables:
    public InputField loginEmailInput;
    public InputField loginPasswordInput;
    public InputField createEmailInput;
    public InputField createPasswordInput;
    public InputField createVerifyPassword;
    public InputField usernameInput;
    public InputField resetEmailInput;
    public Text displayNameLabel;
    public Button signIn;
    public Button signUp;
    #endregion

    #region Members:
    private DBUser m_currentUser;

    /// <summary>
    /// Set when a camera permission prompt is shown, so that the next regain of focus reports the
    /// result once and then clears the flag.
    /// </summary>
    private bool m_checkingAndroidCameraPermissions;
    private bool m_checkingiOSCameraPermissions;
    private bool m_firstLogin;

    #endregion
    
    #endregion
    #region Functions:

    #region UnityEvents:
    private void Awake()
    {
        // The first instance claims the singleton. Later ones remove only this component, not
        // their GameObject.
        if (Instance == null)
        {
            Instance = this;
            return;
        }
        Destroy(this);
    }

    private void Start()
    {
        // A Firebase session can persist across launches, so the screen always starts signed out
        // and with both role flags reset.
        if (FirebaseFriends.user != null)
        {
            SignOutCreationKit();
        }

        #region Stats colour changed
        // Guarded because sign-out and the login flows assume these buttons are assigned.
        if (signIn != null && signUp != null)
        {
            signIn.interactable = true;
            signUp.interactable = true;
        }
        #endregion
    }

    #endregion

    #region Login/Registration:
    [Obsolete]
    private async Task AutoLoginMobile()
    {
        // Offline devices stop here with a dialog, before the version check, which needs the
        // network.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("No Internet Connection", "Ardent Requires internet connection to log in.");
            return;
        }

        if (await CheckNewVersionRequired())
        {
            return;
        }
        
        // Default settings are applied before SetupAfterLogin, on the main thread, because both
        // touch Unity objects.
        Dispatcher.RunOnMainThread(() =>
        {
            Evleren.Core.AppManager.Instance.SetDefaultSettings();

            SetupAfterLogin();
        });
    }
    #endregion
    
    #region OnApplicationFocus:
    /// <summary>
    /// Runs when the user returns from the OS permission screen. Losing focus is ignored.
    /// </summary>
    private void OnApplicationFocus(bool _focus)
    {
        if (!_focus)
        {
            return;
        }

        // If access is still missing, it explains why. If access was granted, it offers a restart,
        // and choosing it quits the app, since the new permission is taken up only after a
        // relaunch.
        if(Application.platform == RuntimePlatform.Android && m_checkingAndroidCameraPermissions)
        {
            if(!PermissionUtilities.HasAndroidCameraAccess())
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Camera Access Disabled", "Ardent Roleplay requires access to the Camera to be enabled to use its AR functionality");
            }
            else
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Restart Required", "Ardent Roleplay needs to restart to apply the new Camera permissions", () => Application.Quit(), "Close");
            }

            // Cleared so that later focus changes do not show the dialog again until
            // AppHasAllPermissions asks again.
            m_checkingAndroidCameraPermissions = false;
        }

        if(Application.platform == RuntimePlatform.IPhonePlayer && m_checkingiOSCameraPermissions)
        {
            if(!PermissionUtilities.HasIOSCameraAccess())
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Camera Access Disabled", "Ardent Roleplay requires access to the Camera to be enabled to use its AR functionality");
            } 
            else 
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Restart Required", "Ardent Roleplay needs to restart to apply the new Camera permissions", () => Application.Quit(), "Close");
            }

            m_checkingiOSCameraPermissions = false;
        }
    }
    #endregion


#region Login/Logout Calls:
    [Obsolete]
    public async void LoginWithEmailAndPassword()
    {
        // Both buttons are disabled first so a second press cannot start a parallel login. Every
        // early return below re-enables them, except the version-check return, because
        // CheckNewVersionRequired already re-enables them when it blocks.
        signIn.interactable = false;
        signUp.interactable = false;

        if(!AppHasAllPermissions())
        {
            signIn.interactable = true;
            signUp.interactable = true;
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("No Internet Connection", "Ardent Roleplay Requires an Internet Connection to use. Please connect to the internet to continue.");
            signIn.interactable = true;
            signUp.interactable = true;
            return;
        }

        if (await CheckNewVersionRequired())
        {
            return;
        }

        var email = loginEmailInput.text;
        var password = loginPasswordInput.text;

        // Each empty field gets its own dialog, so if both are empty the user sees two dialogs
        // before the shared return below.
        if (String.IsNullOrEmpty(email))
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Empty field", "Email field is empty.");
        }

        if (String.IsNullOrEmpty(password))
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Empty field", "Password field is empty.");
        }

        if (String.IsNullOrEmpty(email) || String.IsNullOrEmpty(password))
        {
            signIn.interactable = true;
            signUp.interactable = true;
            return;
        }

        // The callbacks may run off the main thread, so both marshal to it. The first gets the
        // sign-in result. The second runs when the account exists but its email is not verified.
        await FirebaseFriends.SignInWithEmailAndPassword(email, password, 
            succeeded => Dispatcher.RunOnMainThread(() =>
            {
                // A success flag without a Firebase user is still treated as a failure. Only the
                // password field is cleared, so the email stays for a retry.
                if (!succeeded || FirebaseFriends.user == null)
                {
                    InterfaceFactory.Instance.CreateDialogueBox().Setup("Login Failure", "Incorrect Email or Password provided. Please try again.");
                    loginPasswordInput.text = "";
                    signIn.interactable = true;
                    signUp.interactable = true;
                    return;
                }
                // Removes the remembered code-login id, so an email login is not followed by a
                // later code login as the earlier user.
                PlayerPrefs.DeleteKey("codeLoginRememberedUserId");
                SetupAfterLogin();
            }),
            () => Dispatcher.RunOnMainThread(() =>
            {
                // The Resend action signs in again with the same credentials before asking for the
                // verification email, since sending it needs a signed-in user.
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Email not Verified", "Your account has been created, but not verified. \nPlease check your emails (including Junk folder), and click the supplied link to verify your account.\nYou may need to wait up to 3 minutes between each verification request.",
                    async () => { await FirebaseFriends.auth.SignInWithEmailAndPasswordAsync(email, password); await FirebaseFriends.SendVerificationEmail(true); },
                    "Resend");
                signIn.interactable = true;
                signUp.interactable = true;
            }));
    }

    [Obsolete]
    public async void LoginWithFacebook()
    {
        // Unlike the email flow, this one checks reachability before permissions and does not
        // disable the buttons until the version check has passed.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("No Internet Connection", "Ardent Requires internet connection to log in.");
            return;
        }

        if(!AppHasAllPermissions())
        {
            return;
        }

        if (await CheckNewVersionRequired())
        {
            return;
        }

        Dispatcher.RunOnMainThread(() =>
        {
            signIn.interactable = false;
            signUp.interactable = false;

            // wait for Facebook auth to complete
            FirebaseFriends.SignInWithFacebook(succeeded =>
            {
                if(succeeded)
                {
                    SetupAfterLogin();
                    return;
                }

                signIn.interactable = true;
                signUp.interactable = true;
            });
        });
    }

    [Obsolete]
    public async void LoginWithGoogle()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("No Internet Connection", "Ardent Requires internet connection to log in.");
            return;
        }

        if(!AppHasAllPermissions())
        {
            return;
        }
        
        // Stops in the Editor with a dialog, because this sign-in needs a device build.
        if (Application.isEditor)
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Currently in Editor!", "Google Login does not work in the Editor. To test Google Login, you need to make a build.");
            return;
        }

        if (await CheckNewVersionRequired())
        {
            return;
        }

        Dispatcher.RunOnMainThread(() =>
        {
            signIn.interactable = false;
            signUp.interactable = false;
        });

        // Awaited directly rather than by callback. The button changes are queued on the main
        // thread because the continuation may resume elsewhere.
        if(await FirebaseFriends.SignInWithGoogle())
        {
            SetupAfterLogin();
            return;
        }
        
        Dispatcher.RunOnMainThread(() =>
        {
            signIn.interactable = true;
            signUp.interactable = true;
        });
    }

    [Obsolete]
    public async void LoginWithApple()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("No Internet Connection", "Ardent Requires internet connection to log in.");
            return;
        }

        if(!AppHasAllPermissions())
        {
            return;
        }

        // Same Editor stop as the Google flow, placed before the version check so that no network
        // call is made.
        if (Application.isEditor)
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Currently in Editor!", "Sign in with Apple does not work in the Editor. To test Apple Login, you need to make a build.");
            return;
        }

        if (await CheckNewVersionRequired())
        {
            return;
        }

        Dispatcher.RunOnMainThread(() =>
        {
            signIn.interactable = false;
            signUp.interactable = false;

            // The failure branch only re-enables the buttons. Success hands off to the shared
            // post-login setup.
            FirebaseFriends.SignInWithApple((succeeded) =>
            {
                if(!succeeded)
                {
                    signIn.interactable = true;
                    signUp.interactable = true;
                    return;
                }
                SetupAfterLogin();
            });
        });
    }

    [Obsolete]
    private async Task<bool> CheckNewVersionRequired()
    {
        // The mandatory check runs first and blocks login. It re-enables the buttons here because
        // the callers return straight away on true.
        if (await Wellatec.Core.Postgres.CheckAppVersion.CheckOutdatedVersion(Wellatec.Core.Postgres.CheckAppVersion.VersionStatus.e_Mandatory))
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Update Required", "An update is required for Ardent Roleplay Creation Kit.\nDownload at\n\nrpgkit.example", () => Application.OpenURL("https://rpgkit.example/creationkit/"), "Download");
            signIn.interactable = true;
            signUp.interactable = true;
            return true;
        }
        
        // An optional update only informs the user. Returning false lets the login go on while the
        // dialog is shown.
        if (await Wellatec.Core.Postgres.CheckAppVersion.CheckOutdatedVersion(Wellatec.Core.Postgres.CheckAppVersion.VersionStatus.e_Optional))
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Update Available", "An update is available for Ardent Roleplay Creation Kit.\nDownload at\n\nrpgkit.example", () => Application.OpenURL("https://rpgkit.example/creationkit/"), "Download");
            return false;
        }

        return false;
    }

    [Obsolete]
    public async void ReSendEmailValidation()
    {
        // A signed-in user gets a new verification email. Without a session, a password reset is
        // sent to the address typed in the sign-up form instead.
        if (FirebaseFriends.user != null)
        {
            await FirebaseFriends.SendVerificationEmail(false);
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Verification Sent", "Email Verification Re-Sent. Check your Spam Folder");
            return;
        }

        if (String.IsNullOrEmpty(createEmailInput.text))
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Email Empty", "Email Field is Empty.");
            return;
        }
        
        await FirebaseFriends.SendPasswordReset(createEmailInput.text,
            () => Dispatcher.RunOnMainThread(() =>
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Password Reset Sent", "As your email was not verified, we have sent a password reset to the given email. Please check your Spam Folder");
            }));
    }

    [Obsolete]
    public void SignOutNoChanges()
    {
        FirebaseFriends.SignOut();
    }
    #endregion

    #region Login Functions:
    [Obsolete]
    public async Task PullUserData(bool _codeLogin = false)
    {
        // Filters the user table on the current Firebase user id held in AppManager, which
        // SetupAfterLogin must set first. For example, the id abc gives the base URI followed by
        // ?user=eq.abc.
        var uri = PostgreSQLAccessor.Instance.GetBaseURI<DBUser>() + "?user=eq." + AppManager.Instance.currentUserId;
        DBUser returnedUser = await PostgreSQLAccessor.Instance.GetRequestData<DBUser>(uri);

        // A missing record is created for normal logins. A code login never creates one: it logs
        // an error and leaves m_currentUser unchanged.
        if (returnedUser == null)
        {
            if (_codeLogin)
            {
                Debug.LogError("FirebaseLogin: Could not find User details but somehow logged in with a code!");
                return;
            }

            await CreateNewUserData();
        }
        else
        {
            await UpdateCurrentUserData(returnedUser, uri, _codeLogin);
        }
    }

    [Obsolete]
    private async Task CreateNewUserData()
    {
        // The new record takes its id, email and display name from the Firebase session. It starts
        // as a plain User with subscription status "0" and no subscription period.
        DBUser newDBUser = new DBUser
        {
            user = FirebaseFriends.auth.CurrentUser.UserId,
            email = FirebaseFriends.auth.CurrentUser.Email,
            visibleaccountname = FirebaseFriends.auth.CurrentUser.DisplayName,
            accounttype = UserAccountType,
            subscriptionperiod = null,
            subscriptionstatus = "0"
        };

        await PostgreSQLAccessor.Instance.PostRequestData<DBUser>(PostgreSQLAccessor.Instance.GetBaseURI<DBUser>(), null, newDBUser);

        // A marketing contact is created with the same email and name once the database insert has
        // been awaited.
        await MauticAccessor.CreateMauticContact(newDBUser.email, newDBUser.visibleaccountname, "6");

        m_currentUser = newDBUser;

        // Set only when the account record has just been created.
        m_firstLogin = true;
    }

    [Obsolete]
    private async Task UpdateCurrentUserData(DBUser _returnedUser, string _uri, bool _codeLogin)
    {
        // Copies the fetched record field by field, so the edits below change m_currentUser and
        // leave _returnedUser as fetched for the comparison.
        m_currentUser = new DBUser
        {
            user = _returnedUser.user,
            accounttype = _returnedUser.accounttype,
            subscriptionperiod = _returnedUser.subscriptionperiod,
            subscriptionstatus = _returnedUser.subscriptionstatus,
            subscriptiontype = _returnedUser.subscriptiontype,
            subscriptiontier = _returnedUser.subscriptiontier,
            visibleaccountname = _returnedUser.visibleaccountname,
            email = _returnedUser.email,
            messagingpublickey = _returnedUser.messagingpublickey,
            wallet = _returnedUser.wallet
        };

        // For normal logins, the display name and email from the Firebase session overwrite the
        // stored ones. Code logins keep the stored values.
        if (!_codeLogin)
        {
            m_currentUser.accounttype = _returnedUser.accounttype;
            m_currentUser.visibleaccountname = AppManager.Instance.currentUserDisplayName;
            m_currentUser.email = AppManager.Instance.currentUserEmail;
        }

        // The record is patched only when the merged record does not Equal the fetched one, so an
        // unchanged login sends no write.
        if (!m_currentUser.Equals(_returnedUser))
        {
            await PostgreSQLAccessor.Instance.PatchRequestData<DBUser>(_uri, () => Debug.Log("FirebaseLogin: User's data was updated!"), m_currentUser);
        }
    }

    public async Task<bool> ValidateUserData()
    {
        // Passing true means a missing record is never created here, and the stored name and email
        // are kept.
        await PullUserData(true);

        return CheckRoleOnCodeLogin();
    }

    [Obsolete]
    private void SetupAfterLogin(bool _changeScenes = true)
    {
        // The Firebase user is copied into AppManager before the dispatch, because PullUserData
        // and UpdateCurrentUserData read the id, email and display name from there.
        AppManager.Instance.SetUserId(FirebaseFriends.user.UserId);
        AppManager.Instance.SetEmail(FirebaseFriends.user.Email);
        AppManager.Instance.SetDisplayName(FirebaseFriends.user.DisplayName);

        Dispatcher.RunOnMainThread(async () =>
        {

            // The order matters: CheckUserIsDevOrTester reads m_currentUser.accounttype, so the
            // record must be loaded first. AppManager then receives the user only after the role
            // flags are set.
            await PullUserData();
            await CheckUserIsDevOrTester();

            AppManager.Instance.SetCurrentUser(m_currentUser);
            FindObjectOfType<FirebaseAuthVerifier>().SetCurrentLoginAuth();

            // On Android and iOS, for users who are not developers, the debug console stays on
            // only in debug builds. It is left as it is on other platforms and for developers.
            if (LunarConsole.instance != null && !AppManager.Instance.isDev)
            {
                if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    LunarConsole.instance.enabled = Debug.isDebugBuild;
                }
            }

            // Passing false refreshes the user and role data without leaving the login scene.
            if (_changeScenes)
            {
                LoadCreationKitScene();

                AppManager.Instance.InitBugsnag();

                AppManager.Instance.InitUserSubscriptionHandler();

                AppManager.Instance.gameObject.GetComponent<EULAHandler>().InitEULA();
            }
        });
    }

    [Obsolete]
    public async Task<bool> CheckUserIsDevOrTester(bool _validatingRole = false)
    {
        // Only the roles read from the record count here. Flags already set on AppManager are not
        // considered, unlike in CheckRoleOnCodeLogin.
        bool canBypassSubRestrictions = false;

        // Re-fetches the record as a normal login, which can create it or overwrite its name and
        // email, before the role is read.
        if (_validatingRole)
        {
            await PullUserData();
            Debug.Log("FirebaseLogin: User's role has been validated as " + m_currentUser.accounttype);
        }

        if(m_currentUser.accounttype == DeveloperAccountType || m_currentUser.accounttype == ContentUploaderType)
        {
            AppManager.Instance.isDev = true;
            canBypassSubRestrictions = true;
        }
        else if(m_currentUser.accounttype == TesterAccountType)
        {
            AppManager.Instance.isTester = true;
            canBypassSubRestrictions = true;
        }

        return canBypassSubRestrictions;
    }

    public bool CheckRoleOnCodeLogin()
    {
        bool canBypassSubRestrictions = false;

        // Sets the flag for the stored role, then returns true if either AppManager flag is set,
        // including one left from earlier in the session.
        if (m_currentUser.accounttype == DeveloperAccountType || m_currentUser.accounttype == ContentUploaderType)
        {
            AppManager.Instance.isDev = true;
        }
        else if (m_currentUser.accounttype == TesterAccountType)
        {
            AppManager.Instance.isTester = true;
        }

        if (AppManager.Instance.isDev || AppManager.Instance.isTester)
        {
            canBypassSubRestrictions = true;
        }

        return canBypassSubRestrictions;
    }

    [Obsolete]
    private void LoadCreationKitScene()
    {
        // The buttons are re-enabled before the swap so they work if the login screen is shown
        // again later.
        signIn.interactable = true;
        signUp.interactable = true;

        // The menu scene is unloaded and the creation kit is loaded additively, so scenes loaded
        // with LoadSceneMode.Single, such as the one holding this component, stay loaded.
        SceneManager.UnloadSceneAsync("PCMenu");
        SceneManager.LoadScene("GMCreationKit", LoadSceneMode.Additive);
    }
    #endregion

    #region SignUp Calls:
    public void ShowCurrentDisplayName()
    {
        usernameInput.text = AppManager.Instance.currentUserDisplayName;
    }

    public async Task SignUpWithEmailAndPassword()
    {
        // Sign-up has the same permission gate as login, but no reachability or version check.
        if(!AppHasAllPermissions())
        {
            return;
        }

        string email = createEmailInput.text;
        string password = createPasswordInput.text;
        string verify = createVerifyPassword.text;

        // All three fields must be filled. The confirmation must then match the password exactly,
        // compared with ordinal string equality.
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(verify))
        {
            Dispatcher.RunOnMainThread(() =>
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Empty fields", "Email or Password fields are empty.");
            });
            return;
        }

        if (!verify.Equals(password))
        {
            Dispatcher.RunOnMainThread(() =>
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Passwords don't Match", "Given Passwords don't match.");
            });
            return;
        }

        (bool success, FirebaseUser user, AccountCreationException exception) = 
            await FirebaseFriends.CreateUserWithEmailAndPassword(email, password, true);

        // Failure dialogs depend on the reported exception kind. A value not listed in the switch
        // shows no dialog.
        Dispatcher.RunOnMainThread(() =>
        {
            if (!success || user == null)
            {
                switch(exception)
                {
                    case AccountCreationException.e_none:
                        InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup("Failed to Create Account", "Something went wrong creating your Ardent Roleplay account.\nPlease check your sign up details and contact our support at support@studio.example if account creation continues to fail.");
                        break;
                    case AccountCreationException.e_emailFormatting:
                        InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup("Failed to Create Account", "The provided email appears to be invalid.\nPlease check your sign up details and contact our support at support@studio.example if account creation continues to fail.");
                        break;
                    case AccountCreationException.e_emailInUse:
                        InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup("Failed to Create Account", "The provided email appears to already be in use. Try using the Forgot Password button to retrieve your account.\nPlease contact our support at support@studio.example if you require further assistance.");
                        break;
                    case AccountCreationException.e_invalidPassword:
                        InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup("Failed to Create Account", "The provided password appears to be invalid. Passwords for Ardent Roleplay must be at least 6 characters.\nPlease use a more secure password, or contact our support at support@studio.example if account creation continues to fail.");
                        break;
                }
            }
            else
            {
                UIAudioController.Instance.PlayUISound(UISounds.e_confirm, true);
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Account Confirmation Sent", "Thanks for signing up to Ardent Roleplay!\nAn email with a confirmation link has been sent. You must confirm your account before logging in.");
            }

            // Both password fields are cleared on success and failure alike. The email is kept.
            createPasswordInput.text = string.Empty;
            createVerifyPassword.text = string.Empty;
        });
    }

    public async Task ContinueWithLogin(bool _changingNameFromSettings = false)
    {
        var _displayName = usernameInput.text;

        // The scene swap runs inside the profile update callback and is skipped when the name is
        // changed from settings.
        await FirebaseFriends.UpdateUserProfileUsername(_displayName, () =>
        {
            if (_changingNameFromSettings == false)
            {
                Dispatcher.RunOnMainThread(() =>
                {
                    SceneManager.UnloadSceneAsync("PCMenu");
                    SceneManager.LoadScene("GMCreationKit", LoadSceneMode.Additive);
                });
            }
        });

        // Needs m_currentUser to be loaded, since the contact is looked up by its email. An
        // existing contact is renamed, and otherwise a new one is created with the new name.
        var returnedJSON = await MauticAccessor.SearchForMauticContact(m_currentUser.email);
        var contactID = MauticAccessor.ExtractContactID(returnedJSON);

        if (!string.IsNullOrEmpty(contactID))
        {
            await MauticAccessor.UpdateMauticContactName(contactID, _displayName);
        }
        else
        {
            await MauticAccessor.CreateMauticContact(m_currentUser.email, _displayName);
        }  
    }
    #endregion

    #region Signout Calls:
    public async void SignOut()
    {
        UIAudioController.Instance.PlayUISound(UISounds.e_deny, true);
        // The listeners run before the session is cleared, so they can still read the current
        // user.
        signOutAction?.Invoke();

        SignOutCreationKit();

        // Cleared after SignOutCreationKit, which does not touch the database record itself.
        m_currentUser = null;
        AppManager.Instance.ClearUserDetails();
    }

    public void SignOutCreationKit()
    {
        FirebaseFriends.SignOut();
        FindObjectOfType<FirebaseAuthVerifier>().CleanData();
        // Both role flags end with the session, so the next account starts without them.
        AppManager.Instance.isDev = false;
        AppManager.Instance.isTester = false;

        signIn.interactable = true;
        signUp.interactable = true;
    }
    #endregion

    #region ForgetPassword Calls:
    public void ResetPassword()
    {
        // Starts the reset without awaiting it. The result reaches the user only through the
        // success or failure dialogs.
        SendPasswordResetEmail();
    }

    private async Task SendPasswordResetEmail()
    {
        // A blank field stops here. Otherwise the typed text is sent as it is, and the service's
        // reply picks which dialog appears.
        if (String.IsNullOrEmpty(resetEmailInput.text))
        {
            Dispatcher.RunOnMainThread(() =>
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Email Blank", "Email Field Blank");
            });
            return;
        }

        await FirebaseFriends.SendPasswordReset(resetEmailInput.text,
            () => Dispatcher.RunOnMainThread(() =>
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Reset Sent", "Your password has been reset, and sent to your email.\nIf it isn't in your inbox, check your junk mail.");
            }),
            () => Dispatcher.RunOnMainThread(() =>
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Reset Failed", "Something went wrong, and we couldn't reset your password.\nCheck your Email is correct and try again.");
            }));
    }
    #endregion

    #region Permissions Calls:
    [Obsolete]
    private bool AppHasAllPermissions()
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // A missing notification permission only produces a warning and does not block login.
            if(!PermissionUtilities.HasIOSNotificationPermission())
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Notifications Disabled", "Ardent Roleplay requires Push Notifications to be enabled to receive live updates to and from the GM.");
            }

            // A missing camera permission blocks login. The OS prompt is started and the focus
            // flag is set, so OnApplicationFocus can report the result.
            if(!PermissionUtilities.HasIOSCameraAccess())
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Camera Disabled", "Ardent Roleplay requires Camera Permissions to be enabled to use its AR functionality!");
                StartCoroutine(PermissionUtilities.ShowIOSCameraPermissionDialogue(() => { }));
                m_checkingiOSCameraPermissions = true;
                return false;
            }
        }

        if(Application.platform == RuntimePlatform.Android)
        {
            // Android shows its native prompt with no extra dialog, and the same focus flag
            // mechanism follows.
            if(!PermissionUtilities.HasAndroidCameraAccess())
            {
                PermissionUtilities.ShowAndroidCameraPermissionDialogue();
                m_checkingAndroidCameraPermissions = true;
                return false;
            }
        }

        // Platforms other than iOS and Android always pass.
        return true;
    }
    #endregion
    #endregion

    #region OnDestroy:
    private void OnDestroy()
    {
    }
    #endregion
}
