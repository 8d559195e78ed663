using System;
using UnityEngine;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// Notification payload for one named ambience parameter change. The global flag is sent along
    /// with the value.
    /// </summary>
    [Serializable]
    public class AmbienceParameterChange : INotificationBase
    {
        public string ambience;
        public string parameterName;
        public float value;
        public bool global;
        public string NotificationMessage() { return "You have been sent an ambience parameter update by the GM."; }
       
        public string NotificationTitle() { return "Ambience Parameter Update Received"; }

        public int NotificationType() { return notificationType; }

        public int             notificationType = (int)EArdentNotificationType.AmbienceParameterChange; // make sure not to change this var type if you want parsing to work as intended.

        public AmbienceParameterChange(){}
    }
}
