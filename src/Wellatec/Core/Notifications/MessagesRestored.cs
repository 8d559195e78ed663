using System;
using UnityEngine;
using Firebase.Database;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// Notification payload telling a user their messages with another alias were restored.
    /// </summary>
    [Serializable]
    public class MessagesRestored : INotificationBase
    {
        public string          restoringAlias;
        public string          campaign;
        public int             notificationType = (int)EArdentNotificationType.MessagesRestored;  // make sure not to change this var type if you want parsing to work as intended.

        public MessagesRestored() {}

        /// <summary>
        /// The campaign field is carried in the payload but does not appear in the message text.
        /// </summary>
        public string NotificationMessage()     { return "Your messages with " + restoringAlias + " have been restored."; }
       
        public string NotificationTitle()       { return "Ardent Roleplay Message"; }

        public int NotificationType()           { return notificationType; }
    }
}
