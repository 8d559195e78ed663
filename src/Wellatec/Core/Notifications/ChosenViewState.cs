using System;
using Firebase.Database;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// Notification payload for a change to a view state marker's visibility in a session and
    /// campaign.
    /// </summary>
    [Serializable]
    public class ChosenViewState : INotificationBase
    {
        public string          sessionID;
        public string          campaignID;
        public string          stateID;
        public string          markerID;
        public bool            isVisible;

        public int NotificationType()  { return notificationType; }
        
        public string NotificationMessage() { return "A View State has been updated."; }
       
        public string NotificationTitle() { return "Ardent Roleplay View State Update"; }

        /// <summary>
        /// Kept as an int so the serialized payload carries a plain number the receiver can switch
        /// on.
        /// </summary>
        public int             notificationType = (int)EArdentNotificationType.ChosenViewState; // make sure not to change this var type if you want parsing to work as intended.
    }
}
