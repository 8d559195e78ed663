/*
 * Wraps a chat message so it can travel as a notification. The constructor copies the five message
 * fields out of an ArdentMessage, and ToArdentMessage builds a new one from them, so the two
 * convert back and forth. notificationType travels with them for parsing.
 */
using System;
using UnityEngine;
using Firebase.Database;

namespace Wellatec.Core.Notifications
{
    [Serializable]
    public class ArdentMessageData : INotificationBase
    {
        public string          chatUID;
        public string          senderAlias;
        public string          chatAlias;
        public string          senderCharacter;
        public string          encryptedMessage;
        public int             notificationType = (int)EArdentNotificationType.ArdentMessage; // make sure not to change this var type if you want parsing to work as intended.

        public ArdentMessageData() {}

        public ArdentMessageData( ArdentMessage _message )
        {
            chatUID          = _message.chatUID;
            senderAlias      = _message.senderAlias;
            chatAlias        = _message.chatAlias;
            senderCharacter  = _message.senderCharacter;
            encryptedMessage = _message.encryptedMessage;
        }

        /// <summary>
        /// Only the five message fields come back. notificationType has no place in ArdentMessage
        /// and is left behind.
        /// </summary>
        public ArdentMessage ToArdentMessage()
        {
            return new ArdentMessage
            {
                chatUID          = chatUID,
                senderAlias      = senderAlias,
                chatAlias        = chatAlias,
                senderCharacter  = senderCharacter,
                encryptedMessage = encryptedMessage
            };
        }

        public int NotificationType()       { return notificationType; }
        
        /// <summary>
        /// Built on each call from senderAlias, so a null alias gives text ending in "from .".
        /// </summary>
        public string NotificationMessage() { return "You have received a new message from " + senderAlias + "."; }
       
        public string NotificationTitle() { return "Ardent Roleplay Message"; }
    }
}
