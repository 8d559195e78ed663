// Stand-in for Firebase Authentication (namespace Firebase.Auth): e-mail/password accounts kept in the memory of the
// process. Sending an e-mail records it and sends nothing; the stand-in-only VerifyEmail does what the mailed link does.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public sealed class UserProfile
    {
        /// <summary>The new display name; null leaves it as it is.</summary>
        public string DisplayName { get; set; }
    }

    public sealed class SignInResult
    {
        public FirebaseUser User { get; }
    }

    /// <summary>One account as the service keeps it.</summary>
    internal sealed class Account
    {
        public string uid;
        public string email;
        public string password;
        public string displayName = string.Empty;
        public bool verified;
    }

    public sealed class FirebaseAuth
    {
        private const string BadEmail = "The email address is badly formatted.";
        private const string EmailInUse = "The email address is already in use by another account.";
        private const string WeakPassword = "The given password is invalid. Passwords must be at least 6 characters.";
        private const string NoUser = "There is no user record corresponding to this email.";
        private const string WrongPassword = "The password is invalid.";
        private const int MinPasswordLength = 6;

        private static readonly Regex s_emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        internal static readonly object sync = new object();
        private static readonly Dictionary<string, Account> s_accounts = new Dictionary<string, Account>();
        private static FirebaseAuth s_default;

        /// <summary>Stand-in only: the addresses a verification mail was "sent" to, in order.</summary>
        public static readonly List<string> verificationEmailsSent = new List<string>();
        /// <summary>Stand-in only: the addresses a password reset mail was "sent" to, in order.</summary>
        public static readonly List<string> passwordResetEmailsSent = new List<string>();

        private FirebaseUser m_currentUser;

        public static FirebaseAuth DefaultInstance
        {
            get { lock (sync) return s_default ?? (s_default = new FirebaseAuth()); }
        }

        public FirebaseUser CurrentUser
        {
            get { lock (sync) return m_currentUser; }
        }

        /// <summary>Creates an unverified account and signs it in.</summary>
        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string _email, string _password)
        {
            return Task.Run(() =>
            {
                lock (sync)
                {
                    string key = CheckedEmail(_email);
                    if (s_accounts.ContainsKey(key)) throw new FirebaseException(EmailInUse);
                    if (_password == null || _password.Length < MinPasswordLength) throw new FirebaseException(WeakPassword);
                    Account account = new Account { uid = NewUid(), email = key, password = _password };
                    s_accounts.Add(key, account);
                    return m_currentUser = new FirebaseUser(account);
                }
            });
        }

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string _email, string _password)
        {
            return Task.Run(() =>
            {
                lock (sync)
                {
                    Account account = Find(_email);
                    if (account.password != _password) throw new FirebaseException(WrongPassword);
                    return m_currentUser = new FirebaseUser(account);
                }
            });
        }

        public Task SendPasswordResetEmailAsync(string _email)
        {
            return Task.Run(() =>
            {
                lock (sync) passwordResetEmailsSent.Add(Find(_email).email);
            });
        }

        public void SignOut()
        {
            lock (sync) m_currentUser = null;
        }

        /// <summary>Stand-in only: what clicking the link in the verification mail does. False when there is no such account.</summary>
        public static bool VerifyEmail(string _email)
        {
            lock (sync)
            {
                if (_email == null || !s_accounts.TryGetValue(_email.ToLowerInvariant(), out Account account)) return false;
                account.verified = true;
                return true;
            }
        }

        /// <summary>Stand-in only: forgets every account and sent mail and signs out.</summary>
        public static void Reset()
        {
            lock (sync)
            {
                s_accounts.Clear();
                verificationEmailsSent.Clear();
                passwordResetEmailsSent.Clear();
                if (s_default != null) s_default.m_currentUser = null;
            }
        }

        /// <summary>The account of a user object, or a fault when it no longer exists.</summary>
        internal static Account Live(Account _account)
        {
            if (!s_accounts.TryGetValue(_account.email, out Account account) || account != _account) throw new FirebaseException(NoUser);
            return account;
        }

        private static Account Find(string _email)
        {
            if (!s_accounts.TryGetValue(CheckedEmail(_email), out Account account)) throw new FirebaseException(NoUser);
            return account;
        }

        private static string CheckedEmail(string _email)
        {
            if (_email == null || !s_emailPattern.IsMatch(_email)) throw new FirebaseException(BadEmail);
            return _email.ToLowerInvariant();
        }

        private static string NewUid()
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] uid = new char[28];
            for (int i = 0; i < uid.Length; i++) uid[i] = letters[RandomNumberGenerator.GetInt32(letters.Length)];
            return new string(uid);
        }
    }

    /// <summary>A signed-in user: a copy of the account's profile taken at sign-in, refreshed by ReloadAsync.</summary>
    public sealed class FirebaseUser
    {
        private readonly Account m_account;

        internal FirebaseUser(Account _account)
        {
            m_account = _account;
            UserId = _account.uid;
            Copy();
        }

        public string UserId { get; }
        public string Email { get; private set; }
        public string DisplayName { get; private set; }
        public bool IsEmailVerified { get; private set; }
        /// <summary>The provider of the user object itself (each e-mail/password user is a Firebase user).</summary>
        public string ProviderId { get { return "firebase"; } }

        /// <summary>Records the mail; nothing is sent. FirebaseAuth.VerifyEmail stands for the click on its link.</summary>
        public Task SendEmailVerificationAsync()
        {
            return Task.Run(() =>
            {
                lock (FirebaseAuth.sync) FirebaseAuth.verificationEmailsSent.Add(FirebaseAuth.Live(m_account).email);
            });
        }

        public Task UpdateUserProfileAsync(UserProfile _profile)
        {
            if (_profile == null) throw new ArgumentNullException(nameof(_profile));
            string displayName = _profile.DisplayName;
            return Task.Run(() =>
            {
                lock (FirebaseAuth.sync)
                {
                    Account account = FirebaseAuth.Live(m_account);
                    if (displayName != null) account.displayName = DisplayName = displayName;
                }
            });
        }

        public Task ReloadAsync()
        {
            return Task.Run(() =>
            {
                lock (FirebaseAuth.sync)
                {
                    FirebaseAuth.Live(m_account);
                    Copy();
                }
            });
        }

        private void Copy()
        {
            Email = m_account.email;
            DisplayName = m_account.displayName;
            IsEmailVerified = m_account.verified;
        }
    }
}
