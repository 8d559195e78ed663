using System;
using UnityEngine;

namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// User has been kicked from campaign
    /// </summary>
    [Serializable]
    public class KickedFromCampaign : INotificationBase
    {
        /// <summary>
        /// Name of the campaign the character was removed from.
        /// </summary>
        public string          campaignName;
        public string          characterName;
        public int             notificationType = (int)EArdentNotificationType.KickedFromCampaign;  // make sure not to change this var type if you want parsing to work as intended.

        public KickedFromCampaign() {}

        public int NotificationType() { return notificationType; }
        
        /// <summary>
        /// Example: characterName "Ryn" and campaignName "Dusk" give "Your Character; Ryn has been
        /// removed from the campaign; Dusk".
        /// </summary>
        public string NotificationMessage() { return "Your Character; " + characterName + " has been removed from the campaign; " + campaignName; }
       
        public string NotificationTitle() { return "Removed From Campaign"; }
    }
}
