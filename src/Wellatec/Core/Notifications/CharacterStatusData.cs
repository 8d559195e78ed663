using System;
using UnityEngine;
using Firebase.Database;
using System.Collections.Generic;
using Evleren.Ardent.Data;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// Notification payload listing the status effects for one character owner.
    /// </summary>
    [Serializable]
    public class CharacterStatusData : INotificationBase
    {
        public string                 characterStatusOwner;
        /// <summary>
        /// Starts as an empty list, so a payload without statuses serializes as an empty array
        /// rather than null.
        /// </summary>
        public List<CharacterStatuses> statusEffects = new List<CharacterStatuses>();   // make sure not to change this var type if you want parsing to work as intended.
        public int                    notificationType = (int)EArdentNotificationType.CharacterStatus; // make sure not to change this var type if you want parsing to work as intended.

        public CharacterStatusData( ){}
      
        public int NotificationType()           { return notificationType; }
        
        public string NotificationMessage()     { return "A Character Status List has been received."; }
       
        public string NotificationTitle()       { return "Ardent Roleplay Character Status Update"; }
    }
}
