using System;
using UnityEngine;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// A player has left the campaign
    /// </summary>
    [Serializable]
    public class PlayerLeftCampaign : INotificationBase
    {
        /// <summary>
        /// Name of the campaign the player left.
        /// </summary>
        public string          campaignName;
        public int             notificationType = (int)EArdentNotificationType.PlayerLeftCampaign;  // make sure not to change this var type if you want parsing to work as intended.

        public PlayerLeftCampaign() {}

        public int NotificationType() { return notificationType; }
        
        public string NotificationMessage() { return "A player has left your campaign; " + campaignName; }
       
        public string NotificationTitle() { return "Player Has Left Campaign"; }
    }
}
