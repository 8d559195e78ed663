using System;
using UnityEngine;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// Notification payload confirming a login by code. It carries no data apart from its type tag.
    /// </summary>
    [Serializable]
    public class LoggedInViaCode : INotificationBase
    {
        public string NotificationMessage() { return "You have successfully logged into Creation Kit via code."; }
       
        public string NotificationTitle() { return "Creation Kit Login Successful"; }

        public int NotificationType() { return notificationType; }

        /// <summary>
        /// Kept as an int so the type tag serializes as a number.
        /// </summary>
        public int             notificationType = (int)EArdentNotificationType.LoggedInViaCode;  // make sure not to change this var type if you want parsing to work as intended.
    }
}
