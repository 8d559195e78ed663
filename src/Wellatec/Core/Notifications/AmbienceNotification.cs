/*
 * Carries an ambience sent by the GM as a serializable notification. The five string fields are
 * copied from a DBAmbienceState record, and the notification methods return fixed title and
 * message text plus the type number held in notificationType.
 */
using System;
using System.Runtime.Serialization.Formatters;
using Evleren.Core.Postgres.Datatypes;
using Newtonsoft.Json;
using UnityEngine;

namespace Wellatec.Core.Notifications
{
    [Serializable]
    public class AmbienceNotification : INotificationBase
    {
        public string campaign;
        public string session;
        public string character;
        public string ambience;
        public string parameters;

        public string NotificationMessage() { return "You have been sent an ambience by the GM."; }
       
        public string NotificationTitle() { return "Ambience Received"; }

        public int NotificationType() { return notificationType; }

        public int             notificationType = (int)EArdentNotificationType.Ambience; // make sure not to change this var type if you want parsing to work as intended.

        public AmbienceNotification(){}

        /// <summary>
        /// Copies each field one to one. The type number keeps its initializer value, so it needs
        /// no assignment here.
        /// </summary>
        public AmbienceNotification( DBAmbienceState _ambienceState ){
            campaign    = _ambienceState.campaign;
            session     = _ambienceState.session;
            character   = _ambienceState.character;
            ambience    = _ambienceState.ambience;
            parameters  = _ambienceState.parameters;
        }
    }
}
