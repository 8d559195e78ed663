/*
 * Singleton that holds app-wide state: the signed-in user and their subscription flags, the
 * current campaign and session, the GM or player data objects, and helpers for platform names and
 * unique IDs. Awake keeps the first instance and initialises it. That dispatches the
 * required-asset update to the main thread, clears the temporary asset bundle folder and stops the
 * screen from sleeping. Start then loads the menu scene and, when the internet is reachable,
 * starts Firebase auth. The user ID and email come from Firebase when it has a signed-in user;
 * otherwise they come from fields set by SetCurrentUser and cleared by ClearUserDetails.
 */
using Evleren.Ardent.Data;
using Evleren.Core.FirebaseFriends;
using Evleren.Core.Postgres.Datatypes;
using Wellatec.Ardent.Networking;
using Wellatec.Core.Utils;
using BugsnagUnity;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;
using UnityEngine;
using Evleren.Core.Utils;
using System;
using System.IO;
using Wellatec.Ardent.Data;
using System.Diagnostics;

namespace Evleren.Core
{
    public class AppManager : MonoBehaviour
    {
        /// <summary>
        /// Set only in Awake, and only by the first instance.
        /// </summary>
        public static AppManager Instance { get; private set; }

        #region AppManager NonSerialized Variables

        /// <summary>
        /// Shown as is until a renew date is set.
        /// </summary>
        private string m_subscriptionRenewDateTime = "N/A";

        /// <summary>
        /// Returns a bool determining whether the Recommended Assets have been downloaded
        /// </summary>
        public bool hasLoadedCatalog { get; set; } = false;
        public Session activeSession { get; set; }
        public DownloadManager downloadManager { get; set; }
        public Wellatec.Core.IAP.UserSubscriptionHandler userSubscriptionHandler { get; private set; }

        #endregion

        [Header("Beta Variables")]
        public bool isBeta;

        #region Non-Account Variables

        [HideInInspector]
        public string playerName;
        [HideInInspector]
        public string currentCampaignID;
        [HideInInspector]
        public string currentCampaignName;

        #endregion

        #region AppManager Variables

        [Header("AppMan Variables")]
        public ObjectPooler objectPooler;

        public GameObject gmDataPrefab;
        public GameObject playerDataPrefab;

        private GameObject m_gmDataInstance;
        private GameObject m_playerDataInstance;

        [HideInInspector]
        public PlayerCharacter mySelectedChar;

        private bool m_isDev = false;
        [HideInInspector]
        public bool isDev
        {
            get => m_isDev;
            set
            {
                // On iPhone and Android, setting this also enables or disables the Lunar Console,
                // through the main-thread dispatcher. The backing field changes on every platform.
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                {
                    Dispatcher.RunOnMainThread(() => {
                        if (LunarConsolePlugin.LunarConsole.instance != null)
                        {
                            LunarConsolePlugin.LunarConsole.instance.enabled = value;
                        }
                    });
                }

                m_isDev = value;
            }
        }

        [HideInInspector]
        public bool isTester = false;

        private bool m_hasGmPartySub = false;
        /// <summary>
        /// Whether the user has GM Party Premium
        /// </summary>
        public bool hasGmPartySub { get { return m_hasGmPartySub; } set { m_hasGmPartySub = value; } }

        private bool m_hasGmSub = false;
        /// <summary>
        /// Whether the user has GM Solo Premium
        /// </summary>
        public bool hasGmSub { get { return m_hasGmSub; } set { m_hasGmSub = value; } }
        private bool m_hasPlayerSub = false;
        /// <summary>
        /// Whether the user has Player Premium
        /// </summary>
        public bool hasPlayerSub { get { return m_hasPlayerSub; } set { m_hasPlayerSub = value; } }

        public string SubscriptionRenewDateTime { get { return m_subscriptionRenewDateTime; } set { m_subscriptionRenewDateTime = value; } }
        /// <summary>
        /// A string that parses as a date comes back as day, short month name and four-digit year.
        /// Anything else, including the default "N/A", passes through unchanged. Setting it writes
        /// the full value.
        /// </summary>
        public string SubscriptionRenewDateTimeShortHand
        {
            get
            {
                if (DateTime.TryParse(this.SubscriptionRenewDateTime, out DateTime time))
                {
                    return time.ToString("dd MMM yyyy");
                }
                else
                {
                    return this.SubscriptionRenewDateTime;
                }
            }
            set => this.SubscriptionRenewDateTime = value;
        }

        private void OnApplicationFocus(bool _focus)
        {
        }

        #endregion

        #region Getters & Setters

        public string persistentDataPath { get; private set; }

        public string UnityVersion
        {
            get
            {
                // Every dot is removed from Unity's version string.
                return Application.unityVersion.Replace(".", string.Empty);
            }
        }

        public DBUser currentUser { get; private set; }

        private string m_currentUserId = string.Empty;
        /// <summary>
        /// The Firebase user wins whenever one exists; the cached field filled by SetCurrentUser is
        /// used only when Firebase has no user. The email getter below works the same way.
        /// </summary>
        public string currentUserId { get => FirebaseFriends.FirebaseFriends.user == null ? m_currentUserId : FirebaseFriends.FirebaseFriends.user.UserId; }

        private string m_currentUserEmail = string.Empty;
        public string currentUserEmail { get => FirebaseFriends.FirebaseFriends.user == null ? m_currentUserEmail : FirebaseFriends.FirebaseFriends.user.Email; }

        private string m_currentUserDisplayName = string.Empty;
        public string currentUserDisplayName
        {
            // Unlike the ID and email, the display name also falls back to the cached field when
            // the Firebase name is blank or whitespace. The setter writes only the cached field,
            // so it has no visible effect while Firebase supplies a name.
            get => !string.IsNullOrWhiteSpace(FirebaseFriends.FirebaseFriends.user?.DisplayName) ? FirebaseFriends.FirebaseFriends.user?.DisplayName : m_currentUserDisplayName;
            set => m_currentUserDisplayName = value;
        }

        #endregion

        private void Awake()
        {
            // Set before the singleton check, so a duplicate instance also caches the path before
            // it destroys itself.
            persistentDataPath = Application.persistentDataPath;

            // The first instance becomes the singleton. A later one destroys only this component,
            // not its GameObject, and leaves the initialisation to the first.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this);
                return;
            }

            InitAppManager();
        }

        private void Start()
        {
            // The menu scene loads before Firebase auth starts, and auth is skipped entirely when
            // the internet check fails.
            LoadMenu();

            if (PermissionUtilities.CanReachInternet(false))
            {
                FirebaseFriends.FirebaseFriends.InitialiseFirebaseAuth();
            }
        }

        private void OnApplicationQuit()
        {
            // Outside the editor the process is killed at once, so later shutdown steps such as
            // OnDestroy and its Bugsnag.StopSession may not run. In the editor, quitting goes on
            // normally.
            if (!Application.isEditor)
                Process.GetCurrentProcess().Kill();
        }

        private void InitAppManager()
        {
            // The asset update is started through the dispatcher and not awaited, so the temp
            // folder cleanup and the rest of initialisation go on without waiting for it.
            Dispatcher.RunOnMainThread(async () => {
                await InitRequiredAssetsHandler();
            });

            // clean up anything left in the tmp folder
            string _tempFolder = System.IO.Path.Combine(Application.persistentDataPath, AssetBundleHandler.TempAssetBundleFolderName);
            // The folder is deleted recursively with all its contents when present; a missing
            // folder is simply skipped.
            if (Directory.Exists(_tempFolder))
                Directory.Delete(_tempFolder, true);

            // Keeps the device screen from dimming or locking while the app runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        public void LoadMenu()
        {
            // Caps rendering at 30 frames per second, then adds build index 2 alongside the loaded
            // scenes instead of replacing them, so the scene holding this manager stays loaded.
            Application.targetFrameRate = 30;
            SceneManager.LoadScene(2, LoadSceneMode.Additive);
        }

        private void OnDestroy()
        {
            Bugsnag.StopSession();
        }

        #region Session Account Management Methods

        public async Task CreateGM()
        {
            // Parented under this manager so ResetData can find and destroy it. A second call
            // overwrites the field with the newer instance.
            this.m_gmDataInstance = Instantiate(gmDataPrefab, this.transform);
            await GetActiveSessionData();
        }

        public async Task CreatePlayer()
        {
            this.m_playerDataInstance = Instantiate(playerDataPrefab, this.transform);
            await GetActiveSessionData();
        }

        public async Task GetActiveSessionData()
        {
            // The handler gets the current campaign ID and the existing session, and its result
            // replaces activeSession.
            Wellatec.Core.Data.SessionDataHandler _sessionData = new Wellatec.Core.Data.SessionDataHandler(currentCampaignID, activeSession);
            activeSession = await _sessionData.GetActiveSessionData();
        }

        public void ResetData()
        {
            // Pools are removed first, then whichever data instances exist are destroyed. Unity's
            // null check treats the fields as null once the objects are gone.
            objectPooler.RemoveAllPools();

            if (this.m_gmDataInstance != null)
                Destroy(this.m_gmDataInstance);

            if (this.m_playerDataInstance != null)
                Destroy(this.m_playerDataInstance);
        }

        #endregion

        /// <summary>
        /// Initialises & Updates the Required Assets Handler. This should get any new assets that we need, as well as update any old versions.
        /// </summary>
        private async Task InitRequiredAssetsHandler()
        {
            RequiredAssetsHandler _requiredAssetsHandler = new RequiredAssetsHandler();
            await _requiredAssetsHandler.BeginUpdateProcess();
        }

        public async Task InitUserSubscriptionHandler()
        {
            // The handler receives this manager, and the subscription check is awaited, so
            // whatever the check sets is in place when this task completes.
            userSubscriptionHandler = new Wellatec.Core.IAP.UserSubscriptionHandler(this);
            await userSubscriptionHandler.CheckUserSubscription();
        }

        public void InitBugsnag()
        {
            // Empty values are replaced with "Not Logged In" so that Bugsnag always receives some
            // text for each user field.
            string _userId = currentUserId == string.Empty ? "Not Logged In" : currentUserId;
            string _email = currentUserEmail == string.Empty ? "Not Logged In" : currentUserEmail;
            string _displayName = currentUserDisplayName == string.Empty ? "Not Logged In" : currentUserDisplayName;
            Bugsnag.SetUser(_userId, _email, _displayName);
        }

        /// <summary>
        /// Matches the current player's operating platform to a string that can be used across the system.
        /// </summary>
        public static string PlatformSwitch()
        {
            // Matches on the platform enum's name as a string. For example, WindowsEditor and
            // WindowsPlayer both give "standalonewindows". An unlisted platform such as
            // WebGLPlayer logs a warning and returns "webglplayer".
            switch (Application.platform.ToString())
            {
                case "WindowsEditor":
                case "WindowsPlayer":
                    return "standalonewindows";

                case "OSXPlayer":
                case "OSXEditor":
                    return "standaloneosx";

                case "IPhonePlayer":
                    return "ios";

                case "Android":
                    return "android";

                case "LinuxEditor":
                case "LinuxPlayer":
                    return "standalonelinux64";

                default:
                    UnityEngine.Debug.LogWarningFormat("No valid platform given. Using default value of: {0}", Application.platform.ToString());
                    return Application.platform.ToString().ToLower();
            }
        }

        /// <summary>
        /// Sets the <c>currentUser</c> and associated Ids
        /// </summary>
        public void SetCurrentUser(DBUser _user)
        {
            // Stores the user and caches its ID, email and display name, which the getters use
            // when Firebase has no user.
            this.currentUser = _user;

            m_currentUserId = this.currentUser.user;
            m_currentUserEmail = this.currentUser.email;
            m_currentUserDisplayName = this.currentUser.visibleaccountname;
        }

        /// <summary>
        /// Sets the user Id. <b>Will be deprecated.</b>
        /// </summary>
        [Obsolete] public void SetUserId(string _userId) { m_currentUserId = _userId; }
        /// <summary>
        /// Sets the user email. <b>Will be deprecated.</b>
        /// </summary>
        [Obsolete] public void SetEmail(string _email) { m_currentUserEmail = _email; }
        /// <summary>
        /// Sets the display name. <b>Will be deprecated.</b>
        /// </summary>
        [Obsolete] public void SetDisplayName(string _displayName) { m_currentUserDisplayName = _displayName; }

        /// <summary>
        /// Clears the user details associated with the logged in user.
        /// </summary>
        public void ClearUserDetails()
        {
            this.currentUser = null;

            m_currentUserId = string.Empty;
            m_currentUserEmail = string.Empty;
            m_currentUserDisplayName = string.Empty;

            // Subscription flags are reset as well, so the next user starts with none of the
            // previous user's premium access.
            this.hasGmSub = false;
            this.hasPlayerSub = false;
            this.hasGmPartySub = false;
        }

        /// <summary>
        /// Creates a unique ID based on the current user and time.
        /// </summary>
        public string GenerateUniqueIDUsingUserID()
        {
            // The user ID and the tick count are joined with no separator: ID "abc" and 1234 ticks
            // give "abc1234". With no user, the result is just the ticks.
            return currentUserId + DateTime.Now.Ticks.ToString();
        }

        public string GenerateUniqueIDUsingUserID(long _timeNowInTicks)
        {
            return currentUserId + _timeNowInTicks.ToString();
        }

        public void SetDefaultSettings()
        {
            // Reads the saved quality index, falling back to level 2 when none is saved, and
            // applies expensive changes such as anti-aliasing immediately.
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("m_qualityIndex", 2), true);
        }
    }
}
