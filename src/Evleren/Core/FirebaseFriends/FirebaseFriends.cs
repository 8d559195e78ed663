/*
 * Wraps Firebase authentication, Cloud Storage and Realtime Database calls in static methods that
 * report results through callbacks or return values. InitialiseFirebaseAuth has to run first: it
 * fills the shared auth and rootReference fields that sign-in, database path building and most
 * other methods read. Each operation awaits a Firebase task and passes it to one of the
 * TaskOutputHandler helpers, which log any failure and turn a fault or a cancellation into null,
 * so a null result decides whether the success or the failure callback runs. Downloads with
 * progress share the static downloadSize, downloadPercentage and downloadTasks lists, and each
 * download owns one slot by index until ClearDownloadProgress empties the lists once no task is
 * left. The callback form of GetValueFromDatabase stores its result in the shared snapshot field,
 * which GetValuesFromSnapshot and GetKeysFromSnapshot then read, so that read has to happen first.
 */
using Wellatec.Core.Analytics;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Storage;
using System.Threading.Tasks;
using System;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine.Networking;
using System.Linq;
using System.Collections;
using System.Threading;
using Firebase;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using UnityEngine.UI;
using Evleren.Core.Utils;
using Debug = UnityEngine.Debug;

namespace Evleren.Core.FirebaseFriends
{
    /// <summary>
    /// Every member is static and shares the fields below, so calls from anywhere in the app act on
    /// the same auth instance, database root and download progress lists.
    /// </summary>
    public static class FirebaseFriends
    {
        /// <summary>
        /// Stays null until InitialiseFirebaseAuth finds the dependencies available; SignOut and
        /// the user property are the only members that allow for a null auth.
        /// </summary>
        public static FirebaseAuth auth;
        /// <summary>
        /// Root of the default database, assigned in the same step as auth, and the base from which
        /// the array-path database methods build their references.
        /// </summary>
        public static DatabaseReference rootReference;
        /// <summary>
        /// Read fresh from auth on every access, so it follows sign-in and sign-out; it is null
        /// when auth is null or when nobody is signed in.
        /// </summary>
        public static FirebaseUser user
        {
            get { return auth?.CurrentUser; }
        }

        /// <summary>
        /// Starts as UnavailableUpdating so it cannot read as Available before the check has run;
        /// InitialiseFirebaseAuth overwrites it with the real result.
        /// </summary>
        public static Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableUpdating;
        /// <summary>
        /// The default token can never be cancelled, so the progress-monitored uploads that receive
        /// it can only be cancelled if this field is first replaced with a real token.
        /// </summary>
        public static CancellationToken cancelToken = default(System.Threading.CancellationToken);
        /// <summary>
        /// One entry per monitored download, holding 0 to 100, written by that download's progress
        /// callback at the index it took when it started.
        /// </summary>
        public static List<float> downloadPercentage = new List<float>();
        /// <summary>
        /// Total byte count of each monitored download, kept parallel to downloadPercentage at the
        /// same index.
        /// </summary>
        public static List<float> downloadSize = new List<float>();
        /// <summary>
        /// Monitored downloads that are still running; ClearDownloadProgress empties the two lists
        /// only when this list is empty, so the indexes held by running downloads stay valid.
        /// </summary>
        private static List<Task> downloadTasks = new List<Task>();
        /// <summary>
        /// Last result of the callback form of GetValueFromDatabase; it is null after a failed
        /// read.
        /// </summary>
        public static DataSnapshot snapshot;

        #region ################# Firebase Setup #################
        /// <summary>
        /// On failure, auth and rootReference keep their previous values (null on the first run), a
        /// dialog asks the user to restart and the error is reported; nothing is thrown, so callers
        /// have to check dependencyStatus or auth to learn that setup failed.
        /// </summary>
        public static async Task InitialiseFirebaseAuth()
        {
            // Checks the native Firebase dependencies and repairs them where possible; only the
            // Available result lets the default instances be created.
            dependencyStatus = await Firebase.FirebaseApp.CheckAndFixDependenciesAsync();

            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                auth = FirebaseAuth.DefaultInstance;
                rootReference = FirebaseDatabase.DefaultInstance.RootReference;
            }
            else
            {
                // The dialog has no callback, so the app just stays on the current screen without
                // Firebase.
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Firebase Failure", "Ardent Roleplay couldn't resolve dependancies. Please restart the application.\n\nIf this occurs again, please contact support at support@app-support.example", null, "");
                // Sends the status to error reporting wrapped in a new exception, which is never
                // thrown.
                BugsnagUnity.Bugsnag.Notify(new Exception($"Could not Resolve Firebase Dependancies: {dependencyStatus}"));
            }
        }
        #endregion

        #region ################# Callback Handlers #################
        /// <summary>
        /// Object handler for firebase user returning tasks
        /// </summary>
        private static FirebaseUser TaskOutputHandlerFirebaseUser(Task<FirebaseUser> task)
        {
            // Fault and cancellation are checked first, because reading Result on such a task
            // would throw an AggregateException.
            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.Log("Firebase Async Method error: " + task.Exception);
                return null;
            }

            // IsCompleted is also true for faulted and cancelled tasks, but those have already
            // returned above, so here it means success.
            if (task.IsCompleted)
            {
                // A successful task can still carry a null user; both failure outcomes return
                // null, so callers only test for null.
                if (task.Result != null)
                {
                    return task.Result;
                }
                else
                {
                    Debug.Log("Task result is null");
                    return null;
                }
            }
            else
            {
                Debug.Log("Async method returned null");
                return null;
            }
        }

        /// <summary>
        /// Object handler for firebase account creation tasks, with Account Creation Exception handling
        /// </summary>
        private static AccountCreationException GetAccountCreationException(Exception _exception)
        {
            // The full exception is logged before it is classified, so the original error text
            // survives even when it maps to e_none.
            Debug.Log($"{nameof(FirebaseFriends)}: Firebase account creation error: {_exception}");
            // Get firebase auth exception
            var exceptionString = _exception.ToString();

            // Classification matches fixed English message text anywhere in ToString; for example,
            // text containing "The email address is already in use by another account." yields
            // e_emailInUse.
            if (exceptionString.Contains("The given password is invalid."))
            {
                return AccountCreationException.e_invalidPassword;
            }
            else if (exceptionString.Contains("The email address is already in use by another account."))
            {
                return AccountCreationException.e_emailInUse;
            }
            else if (exceptionString.Contains("The email address is badly formatted."))
            {
                return AccountCreationException.e_emailFormatting;
            }
            else
            {
                // Here e_none means an unrecognised failure, the same value
                // CreateUserWithEmailAndPassword keeps when no exception happened, so its success
                // flag tells the two apart.
                return AccountCreationException.e_none;
            }
        }

        /// <summary>
        /// Object handler for firebase database snapshot tasks
        /// </summary>
        [Obsolete]
        private static DataSnapshot TaskOutputHandlerSnapshot(Task<DataSnapshot> task)
        {
            // Logs as errors, unlike the other handlers, and returns null on fault or cancel so
            // that GetValueFromDatabase reports failure.
            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.LogError("Firebase Async Method error: " + task.Exception);
                Debug.LogError("DataSnapshot returned an error, make sure your database reference is correct. Database reference may be missing or incorrect");
                return null;
            }

            // Same order as the user handler: fault and cancel first, then the completed result.
            if (task.IsCompleted)
            {
                if (task != null)
                {
                    if (task.Result != null)
                    {
                        // Success returns the snapshot itself, which callers store or copy values
                        // from.
                        return task.Result;
                    }
                    else
                    {
                        Debug.Log("Task result is null");
                        return null;
                    }

                }
                else
                {
                    Debug.Log("Task is null");
                    return null;
                }
            }

            else
            {
                Debug.Log("Async method returned null");
                return null;
            }
        }

        /// <summary>
        /// Generic handler for firebase tasks
        /// </summary>
        private static Task TaskOutputHandlerGeneric(Task task, Action<bool> _fileNotFoundCallback = null, Action _taskFailed = null)
        {
            // Cancellation is checked before faults and calls neither callback, so callers see it
            // only through the null return.
            if (task.IsCanceled)
            {
                Debug.Log("Firebase File Cancelled: " + task.Exception);
                return null;
            }
            // A faulted task holds an AggregateException; only its first inner exception is
            // inspected for a storage error code.
            if (task.IsFaulted)
            {
                // The as cast yields null when that inner exception is not a StorageException, for
                // example when the task came from the database rather than from storage, and the
                // else branch then handles it.
                StorageException e = task.Exception.InnerExceptions[0] as StorageException;

                //For some reason FILE NOT FOUND error doesn't get reported as an error due to a null reference, but the task passes through as faulted?
                if (e != null && e.ErrorCode == -13010)
                {
                    Debug.Log($"Firebase File Download Error: {e.ErrorCode} - {e.Message}");
                    // Passes true to the not-found callback so callers can tell a missing file
                    // from other failures; the method still returns null.
                    _fileNotFoundCallback?.Invoke(true);
                    return null;
                }
                else
                {
                    // Every inner exception is logged, not only the first.
                    foreach (Exception exception in task.Exception.InnerExceptions)
                    {
                        Debug.Log("Exception List: " + exception.Message);
                    }

                    // e may be null here, so the null-conditional access prints empty values
                    // instead of throwing.
                    Debug.Log($"Firebase File Download Error: {e?.ErrorCode} - {e?.Message}");
                    // _taskFailed runs for every fault other than the code above; the monitored
                    // download uses it to drop its task from downloadTasks.
                    _taskFailed?.Invoke();
                    return null;
                }

            }
            // With cancel and fault already handled, a completed task here has succeeded and is
            // returned as a non-null sign of success.
            if (task.IsCompleted)
            {
                if (task != null)
                {
                    return task;
                }
                else
                {
                    _taskFailed?.Invoke();
                    Debug.Log("Task result is null");
                    return null;
                }
            }
            else
            {
                // A task that has not finished also counts as a failure and triggers _taskFailed.
                _taskFailed?.Invoke();
                Debug.Log("Async method returned null");
                return null;
            }
        }

        /// <summary>
        /// Object handler for firebase storage metadata tasks
        /// </summary>
        private static StorageMetadata TaskOutputHandlerStorageMetadata(Task<StorageMetadata> task)
        {
            // Same fault-and-cancel rule as the other handlers; UploadFileToStorageURL relies on
            // the null return to skip its success path.
            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.Log("Firebase Async Method error: " + task.Exception);
                return null;
            }
            if (task.IsCompleted)
            {
                if (task != null)
                {
                    Debug.Log("Task result is not null");
                    // Returns the upload's metadata; UploadFileToStoragePath calls this only for
                    // its logging and tests task.IsFaulted itself.
                    return task.Result;
                }
                else
                {
                    Debug.Log("Task result is null");
                    return null;
                }
            }
            else
            {
                Debug.Log("Async method returned null");
                return null;
            }
        }

        /// <summary>
        /// Object handler for firebase signin result tasks
        /// </summary>
        private static FirebaseUser TaskOutputHandlerSignInResult(Task<Firebase.Auth.SignInResult> task)
        {
            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.Log($"{nameof(FirebaseFriends)}: Firebase Async Method error: " + task.Exception);
                return null;
            }

            if (task.IsCompleted)
            {
                // Result is read only after fault and cancel have been ruled out; a sign-in result
                // without a user returns null.
                if (task.Result.User != null)
                {
                    return task.Result.User;
                }
                else
                {
                    Debug.Log("Task result is null");
                    return null;
                }
            }
            else
            {
                Debug.Log("Async method returned null");
                return null;
            }
        }
        #endregion

        #region ################# SIGN IN/OUT #################
        /// <summary>
        /// Firebase sign in/out ops
        /// </summary>
        [Obsolete("Please use SignInWithEmailAndPassword for your own threaded purposes")]
        public static async Task SignInWithEmailAndPassword(string _email, string _password, Action<bool> _callbackFunction, Action _onEmailNotVerified)
        {
            // Awaiting the ContinueWith task waits for the lambda to finish, so the method returns
            // only after _callbackFunction or _onEmailNotVerified has run.
            await auth.SignInWithEmailAndPasswordAsync(_email, _password).ContinueWith(task =>
            {
                // The handler is called again on each check; it only reads the finished task, so
                // repeated calls give the same user.
                if (TaskOutputHandlerFirebaseUser(task) != null)
                {
                    if (IsUserEmailVerified(TaskOutputHandlerFirebaseUser(task)))
                    {
                        TaskOutputHandlerFirebaseUser(task);
                        _callbackFunction(true);
                    }
                    else
                    {
                        // An unverified account is signed straight back out, so it never stays as
                        // the current user, and _callbackFunction is not called in this branch.
                        auth.SignOut();
                        _onEmailNotVerified();
                    }
                }
                else
                {
                    Debug.Log("User not set. User is null");
                    // Every failure, including wrong credentials, reports false without giving the
                    // reason.
                    _callbackFunction(false);
                }
            });
        }

        /// <summary>
        /// Returns e_Success only for a verified email, e_Unverified after signing the unverified
        /// user out, and e_Fail for any fault, cancellation or null user.
        /// </summary>
        public static async Task<SignInOutResult> SignInWithEmailAndPassword(string _email, string _password)
        {
            FirebaseUser taskResult = null;
            var signInStatus = SignInOutResult.e_Fail;

            // The continuation only captures the user; the checks run after the await rather than
            // inside the continuation.
            await auth.SignInWithEmailAndPasswordAsync(_email, _password).ContinueWith(task =>
            {
                taskResult = TaskOutputHandlerFirebaseUser(task);
            });

            if (taskResult != null)
            {
                if (IsUserEmailVerified(taskResult))
                {
                    signInStatus = SignInOutResult.e_Success;
                    // Logged only for a verified sign-in; at this point auth.CurrentUser is the
                    // user who just signed in.
                    AnalyticsAccessor.LogUserLoggedIn(auth.CurrentUser);
                }
                else
                {
                    auth.SignOut();
                    // Returns directly, so no login event is logged for the unverified account.
                    return SignInOutResult.e_Unverified;
                }
            }
            else
            {
                Debug.Log("User not set. User is null");
                signInStatus = SignInOutResult.e_Fail;
            }
            return signInStatus;
        }

        public static void SignInWithFacebook(Action<bool> _callbackFunction)
        {
        }

        public static async Task<bool> SignInWithGoogle()
        {
            return false;
        }

        public static void SignInWithApple(Action<bool> _callbackFunction)
        {
        }

        /// <summary>
        /// Firebase Account Creation
        /// </summary>
        public static async Task<(bool success, FirebaseUser user, AccountCreationException exception)> CreateUserWithEmailAndPassword(string _email, string _password, bool _sendEmailVerification)
        {
            bool success = false;
            FirebaseUser newUser = null;
            AccountCreationException accountException = AccountCreationException.e_none;
            try
            {
                // Awaiting a faulted task rethrows its first inner exception, the FirebaseException
                // itself, not an AggregateException.
                newUser = await auth.CreateUserWithEmailAndPasswordAsync(_email, _password);
            }
            catch (FirebaseException exception)
            {
                // Only FirebaseException is caught; its message text decides the enum value, and
                // newUser stays null, so success stays false.
                accountException = GetAccountCreationException(exception);
                success = false;
            }

            // newUser is set only by a create call that did not throw.
            if (newUser != null)
            {
                success = true;
                if (_sendEmailVerification)
                {
                    // SendVerificationEmail reads the user property, which holds the new account
                    // because creating an account also signs it in.
                    await SendVerificationEmail();
                }
                // Analytics records only accounts that were really created, after any verification
                // mail.
                AnalyticsAccessor.LogAccountCreated(newUser);
            }

            // Example: an address already in use gives (false, null, e_emailInUse); a new address
            // gives (true, user, e_none).
            return (success, newUser, accountException);
        }

        public static async Task SendVerificationEmail(bool _signOutAfterSend = false)
        {
            // Needs a signed-in user: the login's Resend signs the unverified account in again first.
            await user.SendEmailVerificationAsync();
            Debug.Log("Email Verification Sent");
            // SignOut is not awaited, but its body has no await and calls auth.SignOut
            // synchronously, so the user is gone by the time this method returns.
            if (_signOutAfterSend)
                SignOut();
        }

        /// <summary>
        /// _onSuccess is required and _onFail optional; both run inside the continuation, before
        /// this method's task completes.
        /// </summary>
        public static async Task SendPasswordReset(string _email, Action _onSuccess, Action _onFail = null)
        {
            await auth.SendPasswordResetEmailAsync(_email).ContinueWith(task =>
            {
                // Cancel is checked before fault; both call _onFail and return, so _onSuccess runs
                // only after a clean send.
                if (task.IsCanceled)
                {
                    Debug.LogWarning("SendPasswordResetEmailAsync was canceled.");
                    _onFail?.Invoke();
                    return;
                }

                if (task.IsFaulted)
                {
                    Debug.LogWarning($"SendPasswordResetEmailAsync encountered an error: {task.Exception}");
                    _onFail?.Invoke();
                    return;
                }

                _onSuccess();
                Debug.Log("Password reset email sent successfully.");
            });

        }

        /// <summary>
        /// Needs a signed-in user, because auth.CurrentUser is used without a check.
        /// </summary>
        public static async Task UpdateUserProfileUsername(string _username, Action _callbackFunction)
        {
            UserProfile newProfile = new UserProfile
            {
                DisplayName = _username
            };

            await auth.CurrentUser.UpdateUserProfileAsync(newProfile);
            // Reloads the user so the DisplayName read below shows the server's updated profile.
            await auth.CurrentUser.ReloadAsync();


            Debug.Log($"Username Changes to: {auth.CurrentUser.DisplayName}");

            // The callback runs only when both awaits succeed; a failure throws out of the method
            // before this line.
            _callbackFunction?.Invoke();
        }

        /// <summary>
        /// Firebase signout method
        /// </summary>
        public static async Task SignOut()
        {
            // Allows for a missing auth instance, so it can run after a failed initialisation.
            if (auth == null)
            {
                return;
            }

            // Signs out only when someone is signed in, so repeated calls do nothing.
            if (auth.CurrentUser != null)
            {
                auth.SignOut();
            }
        }

        /// <summary>
        /// Hook set elsewhere that SignOutMobile runs before the Firebase sign-out, while the user
        /// is still signed in.
        /// </summary>
        public static Action mobileSignOutAction = null;

        /// <summary>
        /// Firebase signout method for mobile specifically, because it's complicated!
        /// </summary>
        public static async Task SignOutMobile()
        {
            mobileSignOutAction?.Invoke();
            await SignOut();
            // App-wide role flags and the selected character are reset after sign-out so the next
            // user does not inherit them.
            AppManager.Instance.isDev = false;
            AppManager.Instance.isTester = false;
            AppManager.Instance.mySelectedChar = null;
            AppManager.Instance.ClearUserDetails();
        }

        /// <summary>
        /// Helper to check if the user has verified their email and is allowed to login
        /// </summary>
        private static bool IsUserEmailVerified(FirebaseUser _userLoggingIn)
        {
            // A null user returns false, the same as an unverified one; both sign-in methods test
            // for null before calling this.
            if (_userLoggingIn != null)
            {
                if (!_userLoggingIn.IsEmailVerified)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                Debug.Log("User is null");
                return false;
            }
        }
        #endregion

        #region ################# STORAGE #################

        /// <summary>
        /// Downloads a file to a local target path.
        /// </summary>
        /// <param name="_targetStoragePath"></param>
        /// <param name="_localTargetPath"></param>
        public static async Task GetFileFromStoragePathAsync(string _targetStoragePath, string _localTargetPath, bool _monitorProgress, Action _callbackFunction, Action _errorCallback, Action _downloadTaskBar, Action _fileNotFoundCallback = null)
        {
            // GetReference takes a path relative to the storage root.
            StorageReference storageReference = FirebaseStorage.DefaultInstance.GetReference(_targetStoragePath);

            // Any existing local file is deleted before the download starts, so the old copy is
            // gone even if the new download fails.
            if (CoreFileIO.CheckFileExists(_localTargetPath))
            {
                CoreFileIO.DeleteFile(_localTargetPath);
            }

            if (_monitorProgress)
            {
                _downloadTaskBar?.Invoke();

                float currentDownloadSize = 0;
                float thisDownloadPercentage = 0;
                // Each monitored download appends one slot to both lists and keeps its index, so
                // concurrent downloads write to separate entries; for example, with two entries
                // already listed this download owns index 2.
                downloadSize.Add(currentDownloadSize);
                downloadPercentage.Add(thisDownloadPercentage);
                var sizeIndex = downloadSize.Count - 1;
                var percentIndex = downloadPercentage.Count - 1;

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                var filePathUri = Uri.UriSchemeFile + "://" + _localTargetPath;
                var downloadFileTask = storageReference.GetFileAsync(filePathUri, new Firebase.Storage.StorageProgress<DownloadState>(downloadState =>
                {
                    // Writes this download's totals into its own slots; for example, 2,500 of
                    // 10,000 bytes stores 10,000 and 25.
                    downloadSize[sizeIndex] = downloadState.TotalByteCount;
                    downloadPercentage[percentIndex] = (float)downloadState.BytesTransferred / (float)downloadState.TotalByteCount * 100;
                }));

                // Registered while it runs, so ClearDownloadProgress leaves the lists alone until
                // every tracked download has been removed.
                downloadTasks.Add(downloadFileTask);

                await downloadFileTask.ContinueWith(task =>
                {
                    // Set by the not-found callback, which runs synchronously inside
                    // TaskOutputHandlerGeneric, so it is already set when the handler returns.
                    var fileNotFound = false;
                    var output = TaskOutputHandlerGeneric(
                    task,
                    (notFound) =>
                    {
                        // Runs only for the storage not-found code: it stops the timer and removes
                        // the task before telling the caller.
                        fileNotFound = notFound;
                        stopWatch.Stop();
                        Debug.Log($"Download FAILED. FILE NOT FOUND ON FIREBASE. File: {_localTargetPath}. Time Taken: {stopWatch.ElapsedMilliseconds}");
                        downloadTasks.Remove(downloadFileTask);
                        if (notFound)
                        {
                            _fileNotFoundCallback?.Invoke();
                        }
                    },
                    () => downloadTasks.Remove(downloadFileTask)
                    );

                    // A missing file returns here without resetting the percentage or calling
                    // _errorCallback; the caller learns of it only through _fileNotFoundCallback.
                    if (fileNotFound)
                    {
                        downloadTasks.Remove(downloadFileTask);
                        return;
                    }
                    // Cancels and faults other than not-found tell the caller here, once.
                    if (output == null)
                    {
                        // The slot is reset to 0 so a failed download does not keep showing its
                        // last partial percentage.
                        downloadPercentage[percentIndex] = 0;
                        stopWatch.Stop();
                        Debug.Log($"Download FAILED. Task is NULL. File: {_localTargetPath}. Time Taken: {stopWatch.ElapsedMilliseconds}");
                        downloadTasks.Remove(downloadFileTask);
                        _errorCallback?.Invoke();
                    }
                    else
                    {
                        if (output.IsCanceled || output.IsFaulted)
                        {
                            downloadPercentage[percentIndex] = 0;
                            stopWatch.Stop();
                            Debug.Log($"Download FAILED. File was cancelled or faulted. File: {_localTargetPath}. Time Taken: {stopWatch.ElapsedMilliseconds}");
                            downloadTasks.Remove(downloadFileTask);
                            _errorCallback?.Invoke();
                        }
                        else
                        {
                            if (!fileNotFound)
                            {
                                stopWatch.Stop();
                                Debug.Log($"Download Finished. File: {_localTargetPath}.\nTime Taken: {stopWatch.ElapsedMilliseconds}");
                                // Only this local variable is zeroed; the list entry keeps the
                                // last value written by the progress callback.
                                thisDownloadPercentage = 0;
                                downloadTasks.Remove(downloadFileTask);
                                // The success callback runs after the task has been removed, so a
                                // ClearDownloadProgress call made from it can empty the lists when
                                // this was the last download.
                                _callbackFunction?.Invoke();
                            }
                        }
                    }
                });
            }
            else
            {
                // With no progress reporting the path is passed as it is, with no file URI prefix.
                // A missing file goes to the not-found callback (the error callback when none is
                // given), any other failure to the error callback; success only when the file came.
                await storageReference.GetFileAsync(_localTargetPath).ContinueWith(task =>
                {
                    // A cancelled download makes the handler return null without calling either
                    // callback, so the only effect is that the success callback is skipped.
                    if (TaskOutputHandlerGeneric(task, (notFound) => (_fileNotFoundCallback ?? _errorCallback)?.Invoke(), _errorCallback) != null)
                    {
                        _callbackFunction?.Invoke();
                    }
                });
            }
        }

        /// <summary>
        /// Clears both progress lists only when no monitored download is running and otherwise does
        /// nothing, because running downloads still write to their saved indexes.
        /// </summary>
        public static void ClearDownloadProgress()
        {
            if (downloadTasks.Count == 0)
            {
                downloadSize.Clear();
                downloadPercentage.Clear();
            }
        }

        /// <summary>
        /// Uploads a file to a storage URL
        /// </summary>
        /// <param name="_targetURL"></param>
        /// <param name="_localTargetPath"></param>
        public static async Task UploadFileToStorageURL(string _targetURL, string _localTargetPath, bool _monitorProgress, Action _callbackFunction)
        {
            // GetReferenceFromUrl takes a full storage URL rather than a root-relative path,
            // unlike UploadFileToStoragePath.
            var storage = Firebase.Storage.FirebaseStorage.DefaultInstance;
            StorageReference storageReference = storage.GetReferenceFromUrl(_targetURL);
            if (_monitorProgress)
            {
                await storageReference.PutFileAsync(_localTargetPath, null, new Firebase.Storage.StorageProgress<UploadState>(uploadState =>
                {
                    // Progress is only logged, not stored in the download lists.
                    Debug.Log(string.Format("Progress: {0}% of bytes transferred.", ((float)uploadState.BytesTransferred / (float)uploadState.TotalByteCount) * 100d));
                }), cancelToken).ContinueWith(task =>
                {
                    // Failures are only logged by the handler; the method has no failure callback,
                    // so a caller sees a failure only as a missing success call.
                    if (TaskOutputHandlerGeneric(task) != null)
                    {
                        _callbackFunction?.Invoke();
                    }
                });
            }
            else
            {
                await storageReference.PutFileAsync(_localTargetPath).ContinueWith(task =>
                {
                    // The callback runs only when the upload succeeded.
                    if (TaskOutputHandlerStorageMetadata(task) == null) return;

                    // Only logged; the value is not passed to the callback.
                    string url = storage.GetReferenceFromUrl(_targetURL).ToString();

                    Debug.Log("Finished uploading...");
                    Debug.Log($"download url = {url}");
                    _callbackFunction?.Invoke();
                }); //storage refers to full url, such as "gs://bucket/{uid}/images/statues/statue-0.png"
            }

        }

        /// <summary>
        /// The path is resolved below the storage root with Child, so a nested path such as
        /// a/b/c.png lands under that root.
        /// </summary>
        public static async Task UploadFileToStoragePath(string _targetStoragePath, string _localTargetPath, bool _monitorProgress, Action _callbackFunction, Action _fileNotFound = null)
        {
            StorageReference storageReference = FirebaseStorage.DefaultInstance.RootReference.Child(_targetStoragePath);

            if (_monitorProgress)
            {
                await storageReference.PutFileAsync(_localTargetPath, null, new Firebase.Storage.StorageProgress<UploadState>(uploadState =>
                {
                    Debug.Log(string.Format("Progress: {0}% of bytes transferred.", ((float)uploadState.BytesTransferred / (float)uploadState.TotalByteCount) * 100d));
                }), cancelToken).ContinueWith(task =>
                {
                    // Called for its logging; its result is ignored.
                    TaskOutputHandlerGeneric(task);
                    // A fault is reported through the _fileNotFound callback, when one is given;
                    // only an upload without a fault runs the success callback.
                    if (task.IsFaulted)
                    {
                        _fileNotFound?.Invoke();
                    }
                    else
                    {
                        _callbackFunction?.Invoke();
                    }
                });
            }
            else
            {
                // Task.WhenAll over a single task simply waits for that continuation to finish.
                await Task.WhenAll(storageReference.PutFileAsync(_localTargetPath).ContinueWith(task =>
                {
                    // Called for its logging only; the fault test below chooses the callback.
                    TaskOutputHandlerStorageMetadata(task);
                    if (task.IsFaulted)
                    {
                        _fileNotFound?.Invoke();
                    }
                    else
                    {
                        _callbackFunction?.Invoke();
                    }
                }));
            }

        }

        /// <summary>
        /// The path is relative to the storage root; the callback runs only after a delete that
        /// neither faulted nor was cancelled.
        /// </summary>
        public static async Task DeleteFileFromStoragePath(string _targetStoragePath, Action _callbackFunction)
        {
            StorageReference storageReference = FirebaseStorage.DefaultInstance.RootReference.Child(_targetStoragePath);

            await storageReference.DeleteAsync().ContinueWith(task =>
            {
                if (TaskOutputHandlerGeneric(task, null, null) != null)
                {
                    _callbackFunction?.Invoke();
                }
            });
        }

        public static IEnumerator GetDownloadURLFromPath(string _path, Action _callback)
        {
            FirebaseStorage storage = FirebaseStorage.DefaultInstance;

            // _callback runs from the continuation only when the URL lookup neither faulted nor
            // was cancelled; the URL itself is logged but not passed on.
            yield return storage.GetReference(_path).GetDownloadUrlAsync().ContinueWith((Task<Uri> task) =>
            {
                if (!task.IsFaulted && !task.IsCanceled)
                {
                    Debug.Log("Download URL: " + task.Result);
                    _callback();
                }
            });
        }
        #endregion

        #region ################# DATABASE #################
        /// <summary>
        /// Returns a snapshot of the data stored in the database for the corresponding node
        /// </summary>
        [Obsolete("Please use GetValueFromDatabase for your own threaded purposes")]
        public static async Task GetValueFromDatabase(string[] _children, Action<bool> _callbackFunction)
        {
            // Example: the path {"users", "abc"} reads the node users/abc.
            var pasteRef = ConvertArrayToReference(_children, rootReference);

            await pasteRef.GetValueAsync().ContinueWith(task =>
            {
                // The shared snapshot field is overwritten on every call, with null on failure, so
                // a later reader sees only the most recent read.
                snapshot = TaskOutputHandlerSnapshot(task);
                if (snapshot == null)
                {
                    foreach (var child in _children)
                    {
                        // One warning per path segment, so a three-part path logs three lines.
                        Debug.LogWarning("Snapshot null. Attempted Children: " + child);
                    }
                }

                // true means the read succeeded and snapshot is ready for GetValuesFromSnapshot or
                // GetKeysFromSnapshot.
                _callbackFunction?.Invoke(snapshot != null);
            });
        }

        /// <summary>
        /// Sets a value to a corresponding node
        /// </summary>
        [Obsolete("Please use SetValueOfDatabase for your own threaded purposes")]
        public static async Task SetValueOfDatabase(string _value, string[] _children, Action<bool> _callbackFunction)
        {
            // The value is written as one string and replaces whatever the node held before,
            // including its children.
            var pasteRef = ConvertArrayToReference(_children, rootReference);

            Debug.Log(pasteRef);

            await pasteRef.SetValueAsync(_value).ContinueWith(task =>
            {
                var output = TaskOutputHandlerGeneric(task);

                // output is non-null only when the write completed without a fault or a
                // cancellation.
                _callbackFunction?.Invoke(output != null);
            });
        }

        /// <summary>
        /// Copies a value, then sets it in another node (Useful for archiving, as copying is done server-side)
        /// </summary>
        [Obsolete("Please use GetThenSetValueOfDatabase for your own threaded purposes")]
        public static async Task GetThenSetValueOfDatabase(string[] _childrenGet, string[] _childrenSet, Action _callbackFunction)
        {
            var copyRef = ConvertArrayToReference(_childrenGet, rootReference);
            var targetSetReference = ConvertArrayToReference(_childrenSet, rootReference);
            DataSnapshot valueSnapshot = null;
            // The continuation stores the snapshot in a local variable rather than the shared
            // snapshot field, so copying leaves that field unchanged.
            await copyRef.GetValueAsync().ContinueWith(task =>
            {
                valueSnapshot = TaskOutputHandlerSnapshot(task);
            });

            // If the read failed, valueSnapshot is null and the next line throws. The copy passes
            // through this client, and nothing here checks its size.
            await Task.Delay(5);

            // Writes the snapshot's plain Value, so nested nodes are written back as the
            // dictionaries and lists that Value returns.
            await targetSetReference.SetValueAsync(valueSnapshot.Value).ContinueWith(task =>
            {
                if (TaskOutputHandlerGeneric(task, null, null) != null)
                {
                    _callbackFunction?.Invoke();
                }
            });
            // Logged after the await whether or not the write succeeded.
            Debug.Log("Value Updated");
        }

        [Obsolete("Please use SetValuesOfDatabaseFromJson for your own threaded purposes")]
        public static async Task SetValuesOfDatabaseFromJson(string _jsonData, string[] _children, Action _callbackFunction)
        {
            // The JSON text replaces the node as structured data rather than as one string value,
            // unlike SetValueOfDatabase.
            var pasteRef = ConvertArrayToReference(_children, rootReference);

            await pasteRef.SetRawJsonValueAsync(_jsonData).ContinueWith(task =>
            {
                if (TaskOutputHandlerGeneric(task) != null)
                {
                    _callbackFunction?.Invoke();
                }
            });

        }

        /// <summary>
        /// Returns a reference to the child node, to be used for editting
        /// </summary>
        [Obsolete("Please use ConvertArrayToReference for your own threaded purposes")]
        private static DatabaseReference ConvertArrayToReference(string[] _children, DatabaseReference rootReference)
        {
            // An empty path returns rootReference itself, which InitialiseFirebaseAuth assigns.
            var tempReference = rootReference;

            // Example: {"a", "b", "c"} walks root, then a, then a/b, then a/b/c.
            for (int i = 0; i < _children.Length; i++)
            {
                tempReference = tempReference.Child(_children[i]);
            }

            return tempReference;
        }

        /// <summary>
        /// Deletes a node from the database
        /// </summary>
        [Obsolete("Please use DeleteValueFromDatabse for your own threaded purposes")]
        public static async Task DeleteValueFromDatabse(string[] _children, Action _callbackFunction)
        {
            // Removes the node and everything below it; the callback runs only on success.
            var deleteRef = ConvertArrayToReference(_children, rootReference);

            await deleteRef.RemoveValueAsync().ContinueWith(task =>
            {
                if (TaskOutputHandlerGeneric(task) != null)
                {
                    _callbackFunction?.Invoke();
                }
            });
        }

        /// <summary>
        /// Creates a database reference starting from the base node in the database, to an element any number of child nodes below it
        /// </summary>
        [Obsolete("Please use CreateDatabaseReference for your own threaded purposes")]
        public static DatabaseReference CreateDatabaseReference(string _child)
        {
            // Starts from the default database instance rather than the stored rootReference and
            // takes a single slash-separated path string.
            return FirebaseDatabase.DefaultInstance.GetReference(_child);
        }

        /// <summary>
        /// Moves the local snapshot into a child node
        /// </summary>
        [Obsolete("Please use ConvertArrayToSnapshotPath for your own threaded purposes")]
        public static DataSnapshot ConvertArrayToSnapshotPath(string[] _children, DataSnapshot _tempSnapshot)
        {
            // Walks an already downloaded snapshot in memory, one child per element, with no
            // database call.
            for (int i = 0; i < _children.Length; i++)
            {
                _tempSnapshot = _tempSnapshot.Child(_children[i]);
            }
            return _tempSnapshot;
        }

        /// <summary>
        /// Returns  all values under a database node, as a string list
        /// </summary>
        [Obsolete("Please use GetValuesFromSnapshot for your own threaded purposes")]
        public static List<string> GetValuesFromSnapshot(string[] _children)
        {
            // The method returns this list in both branches, empty when the node has no children.
            var snapshotList = new List<string>();
            DataSnapshot tempSnapshot;
            // An empty array uses the stored snapshot itself, so the values returned are its
            // direct children.
            if (_children.Length == 0)
            {
                tempSnapshot = snapshot;
            }
            else
            {
                // Both branches read the shared snapshot field, so GetValueFromDatabase has to
                // fill it first.
                tempSnapshot = ConvertArrayToSnapshotPath(_children, snapshot);
            }
            if (tempSnapshot.HasChildren)
            {
                foreach (DataSnapshot item in tempSnapshot.Children)
                {
                    Debug.Log(item.Value.ToString());
                    // Each direct child's Value becomes text through ToString; a child holding
                    // nested data yields the collection's type name rather than its contents.
                    snapshotList.Add(item.Value.ToString());
                }

                return snapshotList;
            }
            else
            {
                Debug.Log("No children found");
                return snapshotList;
            }
        }

        /// <summary>
        /// Returns  all keys under a database node, as a string list
        /// </summary>
        [Obsolete("Please use GetKeysFromSnapshot for your own threaded purposes")]
        public static List<string> GetKeysFromSnapshot(string[] _children)
        {
            var snapshotList = new List<string>();
            DataSnapshot tempSnapshot;
            if (_children.Length == 0)
            {
                tempSnapshot = snapshot;
            }
            else
            {
                tempSnapshot = ConvertArrayToSnapshotPath(_children, snapshot);
            }
            if (tempSnapshot.HasChildren)
            {
                foreach (DataSnapshot item in tempSnapshot.Children)
                {
                    // Only direct child keys are collected; for example, the node {a:{x:1}, b:2}
                    // gives [a, b].
                    snapshotList.Add(item.Key.ToString());
                }

                return snapshotList;
            }
            else
            {
                Debug.Log("No children found");
                return snapshotList;
            }

        }

        /// <summary>
        /// Runs a database transaction (Useful for adding rewards to someones currency, error reporting and telemetry recording)
        /// </summary>
        [Obsolete("Please use RunTransactionUserError for your own threaded purposes")]
        public static void RunTransactionUserError(string _error)
        {
            // Writes to feedback/ followed by the signed-in user's id, so each user has one
            // feedback node that every new report overwrites; a signed-in user is required.
            CreateDatabaseReference("feedback/" + user.UserId).RunTransaction(mutableData =>
            {
                // Set value and report transaction success
                mutableData.Value = _error;
                Debug.Log("Added feeedback");
                // Success commits the new value; the transaction task is not awaited, so the
                // method returns before the write finishes.
                return TransactionResult.Success(mutableData);
            });
        }

        [Obsolete("Please use RunTransaction for your own threaded purposes")]
        public static void RunTransaction(string[] _children, object value)
        {
            // Replaces whatever is at the path without reading the current value in mutableData,
            // and the returned task is not awaited.
            ConvertArrayToReference(_children, rootReference).RunTransaction(mutableData =>
            {
                // Set value and report transaction success
                mutableData.Value = value;
                Debug.LogFormat("Running Database Transaction: {0}", mutableData.Value);
                return TransactionResult.Success(mutableData);
            });
        }
        #endregion

    }

}
