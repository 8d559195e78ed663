using System;
using UnityEngine;
using Firebase.Database;
using Evleren.Ardent.Data;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// Notification payload that wraps a whole party message for sending.
    /// </summary>
    [Serializable]
    public class PartyData : INotificationBase
    {
        /// <summary>
        /// The nested message type must stay the same for payloads to deserialize into this class.
        /// </summary>
        public ArdentPartyDataMessage ardentParty; // make sure not to change this var type if you want parsing to work as intended.
        public int                notificationType = (int)EArdentNotificationType.PartyData; // make sure not to change this var type if you want parsing to work as intended.

        public PartyData() {}
     
        public int NotificationType()       { return notificationType; }
        
        public string NotificationMessage() { return "You have received a new batch of party information."; }
       
        public string NotificationTitle() { return "Ardent Roleplay Party Update"; }
    }
}
