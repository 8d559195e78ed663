/*
 * Drives the client's account flow from end to end. A scene is stepped frame by frame while
 * accounts are created directly on the sign-in service and "User" rows are written by SQL. Buttons
 * and view-model methods are then invoked inside Do, and results are awaited with RunUntil. The
 * helpers must be used in order: the account and any row first, then WaitForMenu, then a sign-in,
 * and only after a service sign-in a pull of the row. Results are read back from dialogue headers
 * found in the scene, database rows, the engine log, the realtime database, storage files and the
 * mailing list's HTTP query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using Evleren.Core.Postgres.Datatypes;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.UI.ViewModels;
using Wellatec.Core.Utils;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Accounts: sign-up, e-mail login and its gates, the user row and roles, verification and reset mails,
/// sign-out, the display name and mailing list, the remembered e-mail, one device per account, the developer panel,
/// and the realtime-database and storage helpers.</summary>
public class LoginTests : ClientTest
{
    /// <summary>
    /// Every account made by Account gets this password, so PressSignIn and SignInToService can
    /// default to it. The sign-up test needs it long enough to pass the length check that "short"
    /// fails.
    /// </summary>
    private const string Password = "secret1";
    /// <summary>
    /// Eight hex digits of a new Guid make the address unique for each test, because xUnit builds a
    /// new instance per test. Further accounts add a prefix such as "new." or "tess." so they stay
    /// distinct within one test.
    /// </summary>
    private readonly string m_email = "ann." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

    public LoginTests(BackendFixture _backend) : base(_backend) { }

    public override void Dispose()
    {
        // LoginGatesStopBeforeSigningIn sets Application.version to "1.2". It is put back to "1.0"
        // before the base teardown so the version gate starts from the same value each time.
        Application.version = "1.0";
        base.Dispose();
    }

    #region Helpers

    /// <summary>
    /// scene.login is read again on every access. After SignIn has waited for the login screen to
    /// unload, this property is therefore null.
    /// </summary>
    private FirebaseLogin Login { get { return scene.login; } }

    /// <summary>Waits for the menu scene, signed-in service and the login screen's Start.</summary>
    private void WaitForMenu()
    {
        // Both must hold: the login screen exists once the menu scene is loaded, and the auth
        // object exists once the service is up.
        RunUntil(() => scene.login != null && FirebaseFriends.auth != null);
        // The two extra frames let the login screen's Start run. Without them, values Start fills
        // in, such as the remembered e-mail the PC menu test reads, would not be there yet.
        EngineLoop.RunFrames(2);
    }

    /// <summary>An account made on the sign-in service (verified: its mailed link clicked); gives its id.</summary>
    private static string Account(string _email, bool _verified = true, string _displayName = null)
    {
        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        // .Result blocks the test thread until the account exists. Creating an account signs it in
        // on the service, which is why SignOut follows before any scene code sees a user.
        FirebaseUser user = auth.CreateUserWithEmailAndPasswordAsync(_email, Password).Result;
        // The profile name is set only when one is given. LoginUpdatesAnExistingRow relies on
        // "Ann" differing from the row's "Old name".
        if (_displayName != null) user.UpdateUserProfileAsync(new UserProfile { DisplayName = _displayName }).Wait();
        auth.SignOut();
        // Accounts made with _verified false stay unverified. Signing in with them then gives
        // e_Unverified, or the "Email not Verified" dialogue on the login screen.
        if (_verified) FirebaseAuth.VerifyEmail(_email);
        // The returned id is the key tests use for the row's "user" column and for
        // realtime-database paths such as users/<id>/LoginToken.
        return user.UserId;
    }

    private static void UserRow(string _uid, string _email, string _accountType, string _name = null, int _wallet = 0)
    {
        // $1 to $5 bind in order to id, account type, name, e-mail and wallet, while
        // subscriptionstatus is fixed to '0'. For example, (uid, m_email, "Developer", "Old name",
        // 50) gives a developer row whose wallet of 50 a later login must keep.
        Rows("insert into \"User\" (\"user\", accounttype, subscriptionstatus, visibleaccountname, email, wallet) values ($1, $2, '0', $3, $4, $5)",
            _uid, _accountType, _name, _email, _wallet);
    }

    /// <summary>Types the e-mail and password and presses Sign In.</summary>
    private void PressSignIn(string _email, string _password = Password)
    {
        // Both fields are filled and the button clicked within one Do, so the click handler reads
        // the new text. The sign-in itself goes on over later frames, which callers wait for.
        Do(() =>
        {
            Login.loginEmailInput.text = _email;
            Login.loginPasswordInput.text = _password;
            Login.signIn.onClick.Invoke();
        });
    }

    /// <summary>Signs in through the Sign In button and waits until the user is set up and the login screen is gone.</summary>
    private void SignIn(string _email)
    {
        PressSignIn(_email);
        // Both conditions are needed: the app's user carries this e-mail, and the login screen has
        // unloaded. The null-conditional covers the frames before any user is set.
        RunUntil(() => AppManager.Instance.currentUser?.email == _email && scene.login == null);
    }

    /// <summary>Signs in on the sign-in service only (FirebaseFriends' own call): the menu stays.</summary>
    private static void SignInToService(string _email)
    {
        // The call runs on the service only, so no row is written and no scene loads. Asserting
        // e_Success stops the test at once if the account is unverified or the password is wrong.
        Assert.Equal(SignInOutResult.e_Success, Run(() => FirebaseFriends.SignInWithEmailAndPassword(_email, Password)));
    }

    /// <summary>An account with a row of the type, signed in on the service and its row pulled (the menu stays); gives its id.</summary>
    private string SignedInWithRow(string _accountType)
    {
        string uid = Account(m_email);
        UserRow(uid, m_email, _accountType);
        WaitForMenu();
        SignInToService(m_email);
        // The expected result depends on the type. For example, "Tester" expects true and "User"
        // expects false, so callers with a role row also check that the pull went through.
        Assert.Equal(_accountType != "User", Run(() => UserDataAccessor.PullAndValidateUserData(uid)));
        return uid;
    }

    /// <summary>The creation kit's settings window's Sign Out: the kit unloads and the login screen loads again.</summary>
    private void SignOutThroughSettings()
    {
        // Opens the settings window through the interface factory and presses Sign Out on its view
        // model in the same step.
        Do(() => scene.interfaceFactory.CreateNewInterface(scene.Window<SettingsMenuVM>("SettingsMenu")).GetComponent<SettingsMenuVM>().OnSignOutButtonPressed());
        // Waits until the login screen is back and the service user is cleared. Callers rely on
        // both before signing in again.
        RunUntil(() => scene.login != null && FirebaseFriends.user == null);
    }

    /// <summary>Runs frames until a dialogue with the header is open; gives its view model.</summary>
    private static DialogueBoxVM WaitForDialogue(string _header)
    {
        RunUntil(() => Dialogue(_header) != null);
        // The lookup is repeated after the wait; it returns the first open dialogue with this
        // header.
        return Dialogue(_header);
    }

    private static DialogueBoxVM Dialogue(string _header)
    {
        // Gives null when no open dialogue has the header, and the first one found when several
        // share it.
        return Object.FindObjectsOfType<DialogueBoxVM>().FirstOrDefault(_d => _d.headerText == _header);
    }

    private static string[] Headers()
    {
        // The order follows FindObjectsOfType. Tests compare whole sequences, such as two "Empty
        // field" headers.
        return Object.FindObjectsOfType<DialogueBoxVM>().Select(_d => _d.headerText).ToArray();
    }

    private static void CloseDialogues()
    {
        Do(() => { foreach (DialogueBoxVM dialogue in Object.FindObjectsOfType<DialogueBoxVM>()) dialogue.OnCloseButtonPressed(); });
        // One frame lets the closed dialogues go away before the next Headers or Dialogue lookup.
        EngineLoop.RunFrames(1);
    }

    private static bool Logged(string _text)
    {
        // The log is locked because entries can be added while the test reads it. A match is any
        // message containing the text.
        lock (EngineLoop.log) return EngineLoop.log.Any(_l => _l.message.Contains(_text));
    }

    private static string MailingList(string _email)
    {
        using (HttpClient client = new HttpClient())
        {
            // The e-mail is escaped before it goes into the query string. The raw JSON reply is
            // returned, and tests search it with Contains.
            return client.GetStringAsync(BackendFixture.MailUri + "/get/?contacts?search=email:" + Uri.EscapeDataString(_email)).Result;
        }
    }

    private static object Node(string _path)
    {
        // .Result waits for the read. Value is null when nothing is stored at the path, which
        // RealtimeDatabaseHelpers uses to check a delete.
        return FirebaseDatabase.DefaultInstance.GetReference(_path).GetValueAsync().Result.Value;
    }

    #endregion

    [Fact]
    public void SignUpChecksThePasswordsThenSendsTheVerificationMail()
    {
        WaitForMenu();
        // The finish button is fetched by its field name on the password-check component, since
        // the login screen gives no direct access to it.
        Button finish = Host.ClientScene.Get<Button>(scene.checkPassword, "m_finishButton");
        Do(() =>
        {
            Login.createEmailInput.text = m_email;
            Login.createPasswordInput.text = "short";
            Login.createVerifyPassword.text = "short";
            // Too short: "short" has five characters and gives "Password too Short".
            finish.onClick.Invoke();
            Login.createPasswordInput.text = Password;
            Login.createVerifyPassword.text = "Secret1";
            // Same length, but "Secret1" differs from "secret1" in case, so the passwords don't
            // match. Both dialogues stay open together, in this order.
            finish.onClick.Invoke();
        });
        Assert.Equal(new[] { "Password too Short", "Passwords Don't Match" }, Headers());
        Assert.Null(FirebaseFriends.user);
        CloseDialogues();

        Do(() =>
        {
            Login.createVerifyPassword.text = Password;
            finish.onClick.Invoke();
        });
        // The button is disabled as soon as the creation starts and is enabled again only after
        // the confirmation dialogue, as the next two lines wait for.
        Assert.False(finish.interactable);
        WaitForDialogue("Account Confirmation Sent");
        RunUntil(() => finish.interactable);
        Assert.Equal(new[] { m_email }, FirebaseAuth.verificationEmailsSent);
        // After a sign-up both password fields are emptied while the e-mail stays, ready for
        // signing in.
        Assert.Equal(string.Empty, Login.createPasswordInput.text + Login.createVerifyPassword.text);
        Assert.Equal(m_email, Login.createEmailInput.text);
        CloseDialogues();

        // Until the mailed link is clicked the account cannot sign in, and is signed out again.
        PressSignIn(m_email);
        DialogueBoxVM unverified = WaitForDialogue("Email not Verified");
        Assert.Null(FirebaseFriends.user);
        Assert.True(Login.signIn.interactable);
        // No row is written, because the login stops before the user is set up.
        Assert.Empty(Rows("select 1 from \"User\""));

        // Resend signs the account in for the mail, then out again; once verified, it signs in.
        Do(() => unverified.OnConfirmButtonPressed());
        // Waits for both the second mail and the service user being cleared again, since Resend
        // signs in only long enough to send.
        RunUntil(() => FirebaseAuth.verificationEmailsSent.Count == 2 && FirebaseFriends.user == null);
        Assert.Equal(new[] { m_email, m_email }, FirebaseAuth.verificationEmailsSent);
        FirebaseAuth.VerifyEmail(m_email);
        SignIn(m_email);
    }

    [Fact]
    public void SignUpShowsTheDialogueOfEachCreationError()
    {
        Account(m_email);
        WaitForMenu();
        Button finish = Host.ClientScene.Get<Button>(scene.checkPassword, "m_finishButton");
        string[] messages = new string[3];
        // Three failures in turn: an address already taken (Account made it above), one with no
        // '@', and an empty one.
        string[] emails = { m_email, "ann.example.com", "" };
        for (int i = 0; i < emails.Length; i++)
        {
            // The lambda captures the shared loop variable i. It reads the intended value only
            // because Do runs the body before the loop moves on.
            Do(() =>
            {
                Login.createEmailInput.text = emails[i];
                Login.createPasswordInput.text = Password;
                Login.createVerifyPassword.text = Password;
                finish.onClick.Invoke();
            });
            // Waiting for exactly one dialogue and a usable button ties each message to its own
            // attempt.
            RunUntil(() => Headers().Length == 1 && finish.interactable);
            messages[i] = Object.FindObjectOfType<DialogueBoxVM>().headerText + ": " + Object.FindObjectOfType<DialogueBoxVM>().bodyText;
            CloseDialogues();
        }
        Assert.Contains("already be in use", messages[0]);
        Assert.Contains("email appears to be invalid", messages[1]);
        Assert.StartsWith("Empty fields", messages[2]);
        // A failed creation sends no verification mail.
        Assert.Empty(FirebaseAuth.verificationEmailsSent);
    }

    [Fact]
    public void FirstLoginCreatesTheUserRowAndOpensTheCreationKit()
    {
        string uid = Account(m_email);
        WaitForMenu();
        Do(() => PlayerPrefs.SetString("codeLoginRememberedUserId", "someone"));
        SignIn(m_email);

        // coalesce turns a null wallet into 0, so the row matches whether the login wrote 0 or
        // left the wallet null.
        Assert.Equal(new object[] { "User", "0", m_email, 0 }, Rows("select accounttype, subscriptionstatus, email, coalesce(wallet, 0) from \"User\" where \"user\" = $1", uid).Single());
        Assert.Equal(uid, AppManager.Instance.currentUser.user);
        Assert.Contains("GMCreationKit", SceneManager.loadedScenes);
        Assert.False(AppManager.Instance.isDev || AppManager.Instance.isTester);
        Assert.False(PlayerPrefs.HasKey("codeLoginRememberedUserId"));
        Assert.NotNull(Dialogue("End User Licence Agreement"));
        // A first login also adds the address to the mailing list, in the segment the login code
        // passes.
        Assert.Contains("\"segments\":[\"6\"]", MailingList(m_email));
        // Role assignment logs later than the sign-in; waiting keeps the test alive until it has
        // run.
        RunUntil(() => Logged("UserSubscriptionHandler: After assigning roles"));
    }

    [Fact]
    public void LoginGatesStopBeforeSigningIn()
    {
        Account(m_email);
        WaitForMenu();

        Application.platform = RuntimePlatform.Android;
        PressSignIn(m_email);
        // RunUntil with a limit returns false when the condition never held in time. So on Android
        // no sign-in happens and both buttons stay usable.
        Assert.False(EngineLoop.RunUntil(() => FirebaseFriends.user != null, 1));
        Assert.True(Login.signIn.interactable && Login.signUp.interactable);
        // The platform is put back so the following gates can be reached.
        Application.platform = RuntimePlatform.LinuxPlayer;

        Application.internetReachability = NetworkReachability.NotReachable;
        PressSignIn(m_email);
        WaitForDialogue("No Internet Connection");
        Assert.True(Login.signIn.interactable);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        CloseDialogues();

        // The app is at "1.0", older than the mandatory "1.2", so the next press is stopped with
        // "Update Required".
        Rows("insert into appversion (appversion, status) values ('1.2', 'Mandatory'), ('1.3', 'Optional')");
        PressSignIn(m_email);
        DialogueBoxVM update = WaitForDialogue("Update Required");
        Assert.True(Login.signIn.interactable);
        Do(() => update.OnConfirmButtonPressed());
        // Confirming the dialogue opens the kit's download page instead of signing in.
        Assert.Equal("https://rpgkit.example/creationkit/", Application.lastOpenedURL);

        // A newer optional version only tells; a listed older mandatory version does not stop the login.
        Application.version = "1.2";
        SignIn(m_email);
        Assert.Equal(new[] { "Update Available", "End User Licence Agreement" }, Headers());
    }

    [Fact]
    public void LoginRefusesEmptyFieldsAndAWrongPassword()
    {
        Account(m_email);
        WaitForMenu();
        PressSignIn("", "");
        // Each empty field raises its own dialogue, so two open.
        RunUntil(() => Headers().Length == 2);
        Assert.Equal(new[] { "Empty field", "Empty field" }, Headers());
        Assert.True(Login.signIn.interactable);
        CloseDialogues();

        PressSignIn(m_email, "secret2");
        WaitForDialogue("Login Failure");
        // After a failed login the password is cleared and the e-mail kept.
        Assert.Equal(string.Empty, Login.loginPasswordInput.text);
        Assert.Equal(m_email, Login.loginEmailInput.text);
        Assert.True(Login.signIn.interactable);
        Assert.Null(FirebaseFriends.user);
        Assert.Null(AppManager.Instance.currentUser);

        // The service call itself: a wrong password fails, an unverified account is signed out again.
        Assert.Equal(SignInOutResult.e_Fail, Run(() => FirebaseFriends.SignInWithEmailAndPassword(m_email, "secret2")));
        // A second, unverified account, used to check the e_Unverified result and the sign-out
        // that goes with it.
        Account("new." + m_email, false);
        Assert.Equal(SignInOutResult.e_Unverified, Run(() => FirebaseFriends.SignInWithEmailAndPassword("new." + m_email, Password)));
        Assert.Null(FirebaseFriends.user);
    }

    [Fact]
    public void LoginUpdatesAnExistingRowAndSetsTheRoleFlags()
    {
        string uid = Account(m_email, true, "Ann");
        // The row holds an older name and a wallet of 50, so that this login must rename the row
        // without touching its wallet.
        UserRow(uid, m_email, "Developer", "Old name", 50);
        string testerEmail = "tess." + m_email;
        string tester = Account(testerEmail, true, "Tess");
        // The tester's profile name already matches its row, so its login has nothing to update.
        UserRow(tester, testerEmail, "Tester", "Tess");
        string plainEmail = "paul." + m_email;
        UserRow(Account(plainEmail, true, "Paul"), plainEmail, "User", "Paul");
        WaitForMenu();

        // The name changed on the sign-in service: the row takes it and keeps its wallet.
        SignIn(m_email);
        Assert.True(AppManager.Instance.isDev);
        // The name comes from the service profile ("Ann"), while the wallet (50) and the type stay
        // as stored.
        Assert.Equal(new object[] { "Ann", 50, "Developer" }, Rows("select visibleaccountname, wallet, accounttype from \"User\" where \"user\" = $1", uid).Single());
        Assert.True(Logged("FirebaseLogin: User's data was updated!"));

        SignOutThroughSettings();
        Assert.False(AppManager.Instance.isDev);
        lock (EngineLoop.log) EngineLoop.log.Clear();
        SignIn(testerEmail);
        Assert.True(AppManager.Instance.isTester);
        Assert.False(AppManager.Instance.isDev);
        Assert.False(Logged("FirebaseLogin: User's data was updated!"));

        // A role ends with its account's session.
        SignOutThroughSettings();
        Assert.False(AppManager.Instance.isTester);
        SignIn(plainEmail);
        Assert.False(AppManager.Instance.isDev || AppManager.Instance.isTester);
        // Signing other users in and out leaves the tester's row as it was.
        Assert.Equal(new object[] { "Tester", "Tess" }, Rows("select accounttype, visibleaccountname from \"User\" where \"user\" = $1", tester).Single());
    }

    [Fact]
    public void ResendVerificationAndResetPassword()
    {
        Account(m_email);
        WaitForMenu();
        // With the reset field empty, "Email Blank" opens. An unknown address gives "Reset
        // Failed", and the account's address gives "Reset Sent" and one recorded mail.
        Do(() => Login.ResetPassword());
        WaitForDialogue("Email Blank");
        Do(() => { Login.resetEmailInput.text = "nobody@example.com"; Login.ResetPassword(); });
        WaitForDialogue("Reset Failed");
        Do(() => { Login.resetEmailInput.text = m_email; Login.ResetPassword(); });
        WaitForDialogue("Reset Sent");
        Assert.Equal(new[] { m_email }, FirebaseAuth.passwordResetEmailsSent);
        CloseDialogues();

        // With no one signed in, Resend on the sign-up screen sends a password reset to the typed address.
        Button resend = Host.ClientScene.Get<Button>(scene.checkPassword, "m_resendButton");
        Do(() => resend.onClick.Invoke());
        WaitForDialogue("Email Empty");
        Do(() => { Login.createEmailInput.text = m_email; resend.onClick.Invoke(); });
        WaitForDialogue("Password Reset Sent");
        // Two resets in all: one from ResetPassword and one from Resend.
        Assert.Equal(2, FirebaseAuth.passwordResetEmailsSent.Count);

        // Signed in after sign-up, it sends the verification mail again.
        string other = "new." + m_email;
        Do(() =>
        {
            Login.createEmailInput.text = other;
            Login.createPasswordInput.text = Password;
            Login.createVerifyPassword.text = Password;
            // SignUpWithEmailAndPassword is called directly, skipping the finish button's password
            // checks.
            Login.SignUpWithEmailAndPassword();
        });
        WaitForDialogue("Account Confirmation Sent");
        Do(() => resend.onClick.Invoke());
        WaitForDialogue("Verification Sent");
        // The same address is listed twice: once from the sign-up and once from Resend.
        Assert.Equal(new[] { other, other }, FirebaseAuth.verificationEmailsSent);
    }

    [Fact]
    public void SignOutClearsTheUserAndItsFlags()
    {
        string uid = SignedInWithRow("Tester");
        bool told = false;
        Do(() =>
        {
            // The action records whether the service user still exists when it runs. true shows
            // SignOut calls it before leaving the service.
            Login.signOutAction = () => told = FirebaseFriends.user != null;
            Login.signIn.interactable = false;
            Login.SignOut();
        });
        Assert.True(told);
        Assert.Null(FirebaseFriends.user);
        Assert.Null(AppManager.Instance.currentUser);
        // The stored id becomes an empty string, not null.
        Assert.Equal(string.Empty, AppManager.Instance.currentUserId);
        Assert.False(AppManager.Instance.isTester);
        Assert.True(Login.signIn.interactable);

        // SignOutNoChanges only leaves the sign-in service; the mobile sign-out clears the app's user too.
        SignInToService(m_email);
        Assert.True(Run(() => UserDataAccessor.PullAndValidateUserData(uid)));
        Do(() => Login.SignOutNoChanges());
        Assert.Null(FirebaseFriends.user);
        // SignOutNoChanges keeps the app's user and its tester flag, as these checks show.
        Assert.Equal(uid, AppManager.Instance.currentUser.user);
        Assert.True(AppManager.Instance.isTester);
        bool mobileTold = false;
        // The mobile action is static, so it is cleared right after the call to keep it out of
        // other tests.
        FirebaseFriends.mobileSignOutAction = () => mobileTold = true;
        Run(() => FirebaseFriends.SignOutMobile());
        FirebaseFriends.mobileSignOutAction = null;
        Assert.True(mobileTold);
        Assert.Null(AppManager.Instance.currentUser);
        Assert.False(AppManager.Instance.isTester);
    }

    [Fact]
    public void DisplayNameAndMailingListContact()
    {
        string uid = Account(m_email);
        UserRow(uid, m_email, "User");
        WaitForMenu();
        SignInToService(m_email);
        // This account has no display name, and ValidateUserData returns false.
        Assert.False(Run(() => Login.ValidateUserData()));
        // No mailing-list contact exists before a name is given.
        Assert.Contains("\"total\":0", MailingList(m_email));

        // The first name given makes the contact, and the kit opens.
        Do(() => Login.usernameInput.text = "Ann");
        // Without an argument, ContinueWithLogin loads the creation kit and not the PC menu.
        Run(() => Login.ContinueWithLogin());
        Assert.Equal("Ann", FirebaseFriends.user.DisplayName);
        Assert.Contains("GMCreationKit", SceneManager.loadedScenes);
        Assert.DoesNotContain("PCMenu", SceneManager.loadedScenes);
        Assert.Contains("\"firstname\":\"Ann\"", MailingList(m_email));

        // From the settings: the contact is renamed, no scene change; the name field shows the current name.
        SignOutThroughSettings();
        SignInToService(m_email);
        Assert.False(Run(() => Login.ValidateUserData()));
        Do(() => Login.usernameInput.text = "Annie");
        Run(() => Login.ContinueWithLogin(true));
        Do(() => { Login.usernameInput.text = ""; Login.ShowCurrentDisplayName(); });
        Assert.Equal("Annie", Login.usernameInput.text);
        Assert.DoesNotContain("GMCreationKit", SceneManager.loadedScenes);
        string contact = MailingList(m_email);
        // A total of 1 shows the contact was renamed, not added again.
        Assert.Contains("\"total\":1", contact);
        Assert.Contains("\"firstname\":\"Annie\"", contact);

        Run(() => MauticAccessor.AddToDoNotContact(m_email));
        Assert.Contains("\"donotcontact\":true", MailingList(m_email));

        // A name with quotes is kept as typed, on a rename and on a new contact (the list's JSON writes " as \u0022).
        Do(() => Login.usernameInput.text = "Ann \"Nan\"");
        Run(() => Login.ContinueWithLogin(true));
        Assert.Contains("\"firstname\":\"Ann \\u0022Nan\\u0022\"", MailingList(m_email));
        Run(() => MauticAccessor.CreateMauticContact("new" + m_email, "Ann \"Nan\"", "6"));
        Assert.Contains("\"firstname\":\"Ann \\u0022Nan\\u0022\"", MailingList("new" + m_email));
    }

    [Fact]
    public void UserDataAccessorPullsAndValidatesTheRow()
    {
        string uid = Account(m_email, true, "Ann");
        WaitForMenu();
        SignInToService(m_email);

        // No row yet: it is made (with the mailing-list contact); then an unchanged row is not written again.
        Assert.Null(Run(() => UserDataAccessor.PullUserData(uid)));
        Assert.False(Run(() => UserDataAccessor.PullAndValidateUserData(uid)));
        Assert.Equal(new object[] { "User", "0", "Ann" }, Rows("select accounttype, subscriptionstatus, visibleaccountname from \"User\" where \"user\" = $1", uid).Single());
        Assert.Contains("\"segments\":[\"6\"]", MailingList(m_email));
        Assert.Equal(uid, AppManager.Instance.currentUser.user);
        // A second pull finds the row unchanged, returns false and writes nothing, as the missing
        // log line shows.
        Assert.False(Run(() => UserDataAccessor.PullAndValidateUserData(uid)));
        Assert.False(Logged("UserDataAccessor: User's data was updated!"));

        Rows("update \"User\" set accounttype = 'Tester', wallet = 30 where \"user\" = $1", uid);
        FirebaseFriends.user.UpdateUserProfileAsync(new UserProfile { DisplayName = "Annie" }).Wait();
        // The type and wallet were changed in the database and the name on the service. The pull
        // takes the new name, keeps wallet 30 and sets the tester flag.
        Assert.True(Run(() => UserDataAccessor.PullAndValidateUserData(uid)));
        Assert.True(AppManager.Instance.isTester);
        Assert.Equal(new object[] { "Annie", 30 }, Rows("select visibleaccountname, wallet from \"User\" where \"user\" = $1", uid).Single());

        // A pull for another id is refused with null and a log line.
        Assert.Null(Run(() => UserDataAccessor.PullUserData("someone-else")));
        Assert.True(Logged("Cannot pull a different user's details!"));

        // A code login keeps the stored name and takes the role from the row.
        Rows("update \"User\" set accounttype = 'Developer', visibleaccountname = 'Stored' where \"user\" = $1", uid);
        // A code login keeps "Stored" instead of the service's "Annie", and CheckRoleOnCodeLogin
        // sets the developer flag from the row's type.
        Assert.True(Run(() => Login.ValidateUserData()));
        Assert.True(Login.CheckRoleOnCodeLogin());
        Assert.True(AppManager.Instance.isDev);
        Assert.Equal("Stored", Login.currentUser.visibleaccountname);
        Assert.Equal("Stored", Rows("select visibleaccountname from \"User\" where \"user\" = $1", uid).Single()[0]);
    }

    [Fact]
    public void PCMenuLoginRemembersTheEmailAndMovesBetweenFields()
    {
        // The preferences are written before the menu loads, so the login screen finds them when
        // it starts.
        Do(() => { PlayerPrefs.SetInt("rememberEmail", 1); PlayerPrefs.SetString("savedEmail", m_email); });
        WaitForMenu();
        Assert.Equal(m_email, Login.loginEmailInput.text);
        Assert.True(scene.pcLogin.saveEmailToggle.isOn);

        // Disabling the PC login panel saves whatever e-mail is typed at that moment.
        Do(() => { Login.loginEmailInput.text = "b@example.com"; scene.pcLogin.gameObject.SetActive(false); });
        Assert.Equal("b@example.com", PlayerPrefs.GetString("savedEmail"));
        Do(() => { scene.pcLogin.gameObject.SetActive(true); scene.pcLogin.saveEmailToggle.isOn = false; });
        // The default of 9 shows a value of 0 was actually written, not merely missing.
        Assert.Equal(0, PlayerPrefs.GetInt("rememberEmail", 9));
        Assert.Equal(string.Empty, PlayerPrefs.GetString("savedEmail"));

        // Tab in the e-mail field moves to the password field without pressing Sign In; Enter there signs in.
        Do(() => { Login.loginEmailInput.text = ""; EventSystem.current.SetSelectedGameObject(Login.loginEmailInput.gameObject); });
        Input.PressKey(KeyCode.Tab);
        // Three frames let the key press reach the field and move the focus.
        EngineLoop.RunFrames(3);
        Assert.Same(Login.loginPasswordInput.gameObject, EventSystem.current.currentSelectedGameObject);
        // No dialogue yet shows that Tab moved the focus without starting a sign-in.
        Assert.Empty(Headers());
        Input.PressKey(KeyCode.KeypadEnter);
        // Enter signs in with both fields empty, which gives the two "Empty field" dialogues.
        RunUntil(() => Headers().Length == 2);
        Assert.Equal("Empty field", Headers()[0]);
    }

    [Fact]
    public void AuthVerifierSignsOutWhenAnotherDeviceSignsIn()
    {
        string uid = Account(m_email);
        UserRow(uid, m_email, "User");
        WaitForMenu();
        FirebaseAuthVerifier verifier = scene.authVerifier;
        SignIn(m_email);
        RunUntil(() => verifier.loggedIn);
        // On signing in, the verifier writes its token under the account's LoginToken node.
        Assert.Equal(verifier.currentLoginToken, Node("users/" + uid + "/LoginToken"));

        // Checked every 5 s in the creation kit: the same token keeps the session, another device's token ends it.
        EngineLoop.RunFrames(700);
        Assert.NotNull(FirebaseFriends.user);
        // A different value in the node is read the way another device's login would be.
        FirebaseDatabase.DefaultInstance.GetReference("users/" + uid + "/LoginToken").SetValueAsync("another device").Wait();
        WaitForDialogue("Logged Out");
        Assert.Null(FirebaseFriends.user);
        Assert.Null(AppManager.Instance.currentUser);
        Assert.False(verifier.loggedIn);

        // A sign-out from the settings window ends the checks.
        SignOutThroughSettings();
        CloseDialogues();
        SignIn(m_email);
        RunUntil(() => verifier.loggedIn);
        SignOutThroughSettings();
        FirebaseDatabase.DefaultInstance.GetReference("users/" + uid + "/LoginToken").SetValueAsync("another device").Wait();
        EngineLoop.RunFrames(700);
        Assert.Null(Dialogue("Logged Out"));

        // Developers are not checked.
        Rows("update \"User\" set accounttype = 'Developer' where \"user\" = $1", uid);
        SignIn(m_email);
        RunUntil(() => verifier.loggedIn);
        FirebaseDatabase.DefaultInstance.GetReference("users/" + uid + "/LoginToken").SetValueAsync("another device").Wait();
        EngineLoop.RunFrames(700);
        // A developer stays signed in although the token changed.
        Assert.NotNull(FirebaseFriends.user);
    }

    [Fact]
    public void DeveloperPanelIsForDevelopersAndSetsTheCampaignType()
    {
        string uid = Account(m_email);
        UserRow(uid, m_email, "User");
        Rows("insert into campaign (campaign, campaignname, campaigntype) values ($1, 'Camp', 'User')", uid + "1");
        WaitForMenu();
        SignIn(m_email);
        RunUntil(() => scene.campaignManager != null && scene.campaignManager.currentCampaign != null);

        DeveloperSessionCreator panel = scene.developerPanel;
        Do(() => panel.ToggleButtonsVisible());
        WaitForDialogue("DENIED");
        // A "User" account gets "DENIED", and the panel's parent object is turned off.
        Assert.False(panel.transform.parent.gameObject.activeSelf);

        Rows("update \"User\" set accounttype = 'ContentUploader' where \"user\" = $1", uid);
        // Once the row says ContentUploader, turning the parent back on leads to the developer
        // flag, which the following RunUntil waits for.
        Do(() => panel.transform.parent.gameObject.SetActive(true));
        RunUntil(() => AppManager.Instance.isDev);
        EngineLoop.RunFrames(2);
        Do(() => panel.betaButton.onClick.Invoke());
        // The beta button writes the campaign type later, so the test polls the row until it reads
        // "beta".
        RunUntil(() => "beta".Equals(Rows("select campaigntype from campaign where campaign = $1", uid + "1").Single()[0]));
        Assert.True(panel.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void RealtimeDatabaseHelpers()
    {
        string uid = Account(m_email);
        WaitForMenu();
        SignInToService(m_email);
        bool ok = false;
        // The path array names nested nodes, here games/g1/colour, and the callback gets the
        // write's success.
        Run(() => FirebaseFriends.SetValueOfDatabase("red", new[] { "games", "g1", "colour" }, _ok => ok = _ok));
        Assert.True(ok);
        Run(() => FirebaseFriends.SetValuesOfDatabaseFromJson("{\"name\":\"Ann\",\"level\":3}", new[] { "games", "g1", "hero" }, null));
        // GetValueFromDatabase keeps the read snapshot that GetKeysFromSnapshot and
        // GetValuesFromSnapshot work on. An empty path array means the snapshot's root.
        Run(() => FirebaseFriends.GetValueFromDatabase(new[] { "games", "g1" }, _ok => ok = _ok));
        Assert.True(ok);
        Assert.Equal(new[] { "colour", "hero" }, FirebaseFriends.GetKeysFromSnapshot(new string[0]));
        // The children come back ordered by key, so level (3) comes before name (Ann).
        Assert.Equal(new[] { "3", "Ann" }, FirebaseFriends.GetValuesFromSnapshot(new[] { "hero" }));

        Run(() => FirebaseFriends.GetThenSetValueOfDatabase(new[] { "games", "g1" }, new[] { "archive", "g1" }, null));
        Assert.Equal("Ann", Node("archive/g1/hero/name"));
        Run(() => FirebaseFriends.DeleteValueFromDatabse(new[] { "games", "g1" }, null));
        // Deleting g1 empties its parent, so "games" reads back as null.
        Assert.Null(Node("games"));
        // A rejected write (the root holds only children) runs no callback.
        bool written = false;
        // A bare number cannot be written at the root, and "Ann" cannot be copied there either, so
        // neither callback sets written.
        Run(() => FirebaseFriends.SetValuesOfDatabaseFromJson("3", new string[0], () => written = true));
        Run(() => FirebaseFriends.GetThenSetValueOfDatabase(new[] { "archive", "g1", "hero", "name" }, new string[0], () => written = true));
        Assert.False(written);
        Run(() => FirebaseFriends.GetValueFromDatabase(new[] { "games", "g1" }, _ok => ok = _ok));
        // After the delete, the snapshot has no keys.
        Assert.Empty(FirebaseFriends.GetKeysFromSnapshot(new string[0]));

        Do(() => FirebaseFriends.RunTransaction(new[] { "archive", "g1", "hero", "level" }, 4L));
        Do(() => FirebaseFriends.RunTransactionUserError("it broke"));
        // The transaction and the feedback write are not awaited inside Do, so the test polls
        // until both values are stored.
        RunUntil(() => Equals(4L, Node("archive/g1/hero/level")) && "it broke".Equals(Node("feedback/" + uid)));
    }

    [Fact]
    public void StorageUploadUrlAndDelete()
    {
        string uid = Account(m_email);
        WaitForMenu();
        SignInToService(m_email);
        // The local file is named "f00d" in persistentDataPath. The handler uploads it under
        // userData/<uid>/notes.txt, which the test then reads from the storage root on disk.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "f00d"), "notes");
        bool uploaded = false;
        Do(() => scene.uploadFileHandler.UploadFileToFirebase(null, "notes.txt", "f00d", () => uploaded = true));
        RunUntil(() => uploaded);
        string stored = Path.Combine(FirebaseStorage.root, "userData", uid, "notes.txt");
        Assert.Equal("notes", File.ReadAllText(stored));

        bool found = false;
        // GetDownloadURLFromPath is a coroutine, so it is started on a MonoBehaviour already in
        // the scene.
        Do(() => scene.uploadFileHandler.StartCoroutine(FirebaseFriends.GetDownloadURLFromPath("userData/" + uid + "/notes.txt", () => found = true)));
        RunUntil(() => found);

        bool missing = false;
        // With monitoring on, a local file that does not exist calls the failure callback, the
        // fifth argument.
        Run(() => FirebaseFriends.UploadFileToStoragePath("userData/x", "/no/such/file", true, null, () => missing = true));
        Assert.True(missing);
        // Failed uploads and downloads never report success; a failed download reports its error once.
        bool succeeded = false;
        int failures = 0;
        foreach (bool monitored in new[] { false, true })
        {
            Run(() => FirebaseFriends.UploadFileToStoragePath("userData/x", "/no/such/file", monitored, () => succeeded = true));
            Run(() => FirebaseFriends.UploadFileToStorageURL("gs://" + FirebaseStorage.bucket + "/userData/x", "/no/such/file", monitored, () => succeeded = true));
        }
        // The target lies below the stored file, which is a file and not a folder, so the download
        // fails. failures counts how often its error is reported.
        Run(() => FirebaseFriends.GetFileFromStoragePathAsync("userData/" + uid + "/notes.txt", Path.Combine(stored, "copy"), true, () => succeeded = true, () => failures++, null));
        Assert.False(succeeded);
        Assert.Equal(1, failures);
        bool deleted = false;
        Run(() => FirebaseFriends.DeleteFileFromStoragePath("userData/" + uid + "/notes.txt", () => deleted = true));
        Assert.True(deleted);
        Assert.False(File.Exists(stored));
    }
}
