/*
 * Loads and syncs the signed-in user's database row and sets AppManager's user and role flags from
 * it. PullAndValidateUserData chains the steps: PullUserData fetches the row, and UpdateUserData
 * either creates a row on first login or patches changed Firebase name and email fields.
 * UpdateUserData then stores the result with SetCurrentUser and sets the dev and tester flags from
 * the account type. That role check reads AppManager.currentUser, so it must come after
 * SetCurrentUser.
 */
using Wellatec.Core.Analytics;
using System;
using System.Threading.Tasks;
using Evleren.Core;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;
using Evleren.Core.FirebaseFriends;


namespace Wellatec.Core.Utils
{
    public static class UserDataAccessor
    {
        // This is used specifically to determine if we should apply certain restrictions to a developer account type.
        public const string ContentUploaderType = "ContentUploader";

        private const string DeveloperAccountType = "Developer";
        private const string TesterAccountType = "Tester";

        private const string UserAccountType = "User";

        // Methods ---

        public static async Task<DBUser> PullUserData(string _userId)
        {
            // The mismatch check only logs an error, and the query below is still sent.
            if (AppManager.Instance.currentUser != null && _userId != AppManager.Instance.currentUser.user)
            {
                UnityEngine.Debug.LogError("UserDataAccessor: Cannot pull a different user's details!");
            }
            // A null id is escaped as an empty string, so the filter becomes user=eq. with nothing
            // after it.
            string uri = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBUser>()}?user=eq.{Uri.EscapeDataString(_userId ?? string.Empty)}";

            
            return await PostgreSQLAccessor.Instance.GetRequestData<DBUser>(uri);
        }

        public static async Task<DBUser> UpdateUserData(DBUser _returnedUser)
        {
            DBUser fetchedUserData = null;

            // A null row from PullUserData is treated as a first login.
            if (_returnedUser == null)
            {
                // This is the user's first login.
                fetchedUserData = await CreateNewUserData();

                // Log first login
                AnalyticsAccessor.LogFirstLogin(fetchedUserData);
            }
            else
            {
                // User already exists. Check for updates.
                string uri = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBUser>()}?user=eq.{Uri.EscapeDataString(_returnedUser.user ?? string.Empty)}";
                fetchedUserData = await UpdateCurrentUserData(_returnedUser, uri);
            }

            // The new or updated row becomes the current user before the role check reads it.
            AppManager.Instance.SetCurrentUser(fetchedUserData);
            CheckUserIsDevOrTester();
            return fetchedUserData;
        }

        public static async Task<bool> PullAndValidateUserData(string _userId)
        {
            // The role check has already run inside UpdateUserData. It runs again here only to
            // return whether the user has a special role.
            await UpdateUserData(await PullUserData(_userId));
            return CheckUserIsDevOrTester();
        }

        private static bool CheckUserIsDevOrTester()
        {
            // The flags are only ever set to true here, never cleared. ContentUploader accounts
            // are treated the same as Developer accounts.
            bool hasSpecialRole = false;
            // If the user has the dev account type, assign dev access to our AppManager
            if (AppManager.Instance.currentUser.accounttype == UserDataAccessor.DeveloperAccountType ||
                AppManager.Instance.currentUser.accounttype == ContentUploaderType)
            {
                AppManager.Instance.isDev = true;
                hasSpecialRole = true;
            }
            else if (AppManager.Instance.currentUser.accounttype == UserDataAccessor.TesterAccountType)
            {
                AppManager.Instance.isTester = true;
                hasSpecialRole = true;
            }
            return hasSpecialRole;
        }

        private static async Task<DBUser> CreateNewUserData()
        {
            // The new row is built from the Firebase auth user, with the default account type, no
            // subscription period and status "0".
            DBUser newDBUser = new DBUser()
            {
                user = FirebaseFriends.auth.CurrentUser.UserId,
                email = FirebaseFriends.auth.CurrentUser.Email,
                visibleaccountname = FirebaseFriends.auth.CurrentUser.DisplayName,
                accounttype = UserAccountType,
                subscriptionperiod = null,
                subscriptionstatus = "0"
            };
            // The row is posted, and then a Mautic contact is created, before the object is
            // returned. Both awaits must finish before first-login analytics run.
            await PostgreSQLAccessor.Instance.PostRequestData(PostgreSQLAccessor.Instance.GetBaseURI<DBUser>(), null, newDBUser);
            await MauticAccessor.CreateMauticContact(newDBUser.email, newDBUser.visibleaccountname, "6");
            return newDBUser;
        }

        private static async Task<DBUser> UpdateCurrentUserData(DBUser _returnedUser, string _uri)
        {
            // Update DBUser object
            DBUser updatedUser = new DBUser()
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

            // Reloading the Firebase user picks up any email change before the email is read
            // below.
            await FirebaseFriends.auth.CurrentUser.ReloadAsync();
            // The display name comes from AppManager, while the email comes from Firebase.
            updatedUser.visibleaccountname = AppManager.Instance.currentUserDisplayName;
            updatedUser.email = FirebaseFriends.auth.CurrentUser.Email;
            // The patch is sent only when DBUser.Equals reports a difference. The updated object
            // is returned either way.
            if (!updatedUser.Equals(_returnedUser))
            {
                await PostgreSQLAccessor.Instance.PatchRequestData(_uri, () => { UnityEngine.Debug.Log("UserDataAccessor: User's data was updated!"); }, updatedUser);
            }

            return updatedUser;
        }
    }
}
