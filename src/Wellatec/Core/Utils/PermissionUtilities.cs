using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Android;


namespace Wellatec.Core.Utils
{
    public static class PermissionUtilities
    {
#if UNITY_IOS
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
#else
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
#endif

        public static bool HasIOSCameraAccess()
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

        public static bool HasAndroidCameraAccess()
        {
            return false;
        }

        public static void ShowAndroidCameraPermissionDialogue()
        {
        }

        public static bool CanReachInternet(bool _createDialogueBox = true)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (_createDialogueBox == true)
                {
                    InterfaceFactory.Instance.CreateDialogueBox().Setup("No Internet Connection", "Ardent Roleplay requires an internet connection. Please confirm your Internet connection and restart Ardent Roleplay.", null, "");
                }

                return false;
            }

            return true;
        }

        public static void CheckPermissionsOnApplicationFocus(bool _focus)
        {
            if (_focus == false)
            {
                return;
            }

            if (Application.platform == RuntimePlatform.Android && HasAndroidCameraAccess() == true)
            {
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Restart Required", "Ardent Roleplay needs to restart to apply the new Camera permissions", () => { Application.Quit(); }, "Close");
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (HasIOSCameraAccess() == true)
                {
                    InterfaceFactory.Instance.CreateDialogueBox().Setup("Restart Required", "Ardent Roleplay needs to restart to apply the new Camera permissions", () => { Application.Quit(); }, "Close");
                }

                if (HasIOSNotificationPermission() == true)
                {
                    InterfaceFactory.Instance.CreateDialogueBox().Setup("Restart Required", "Ardent Roleplay needs to restart to apply the new Notification permissions", () => { Application.Quit(); }, "Close");
                }
            }
        }
    }
}
