using System;
using System.Collections;

namespace Wellatec.Core.Utils
{
    /// <summary>
    /// Every member here returns a fixed value or does nothing, on all platforms, so callers always
    /// see camera granted and every other access as absent.
    /// </summary>
    public static class PermissionsUtilities
    {
        public static bool HasCameraPermissions()
        {
            return true;
        }

        public static void ShowCameraPermissionDialogue()
        {
        }

        public static bool HasIOSNotificationPermission()
        {
            return false;
        }

        public static bool HasAndroidFileAccess()
        {
            return false;
        }

        public static void ShowAndroidFileAccessPermissionDialogue()
        {
        }

        public static bool HasIOSCameraAccess()
        {
            return false;
        }

        public static bool HasAndroidCameraAccess()
        {
            return false;
        }

        /// <summary>
        /// Yields one frame and returns; the callback is never invoked, so callers waiting on it
        /// will not be resumed through it.
        /// </summary>
        public static IEnumerator ShowIOSCameraPermissionDialogue(Action _onFinish)
        {
            yield return null;
        }

        public static void ShowAndroidCameraPermissionDialogue()
        {
        }
    }
}
