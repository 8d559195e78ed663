using System;
using UnityEngine;
using Firebase.Database;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// Notification payload that reports an error raised on a user's account.
    /// </summary>
    [Serializable]
    public class ErrorLog : INotificationBase
    {
        public string          accountName;
        public string          errorMessage;
        public int             notificationType = (int)EArdentNotificationType.ErrorLog;  // make sure not to change this var type if you want parsing to work as intended.

        public ErrorLog() {}

        public int NotificationType() { return notificationType; }
        
        public string NotificationMessage() { return errorMessage; }
       
        /// <summary>
        /// The version comes from the app that builds the title, which may not be the one that
        /// raised the error.
        /// </summary>
        public string NotificationTitle() { return accountName + " Threw an Error on Version " + Application.version; }
    }
}
