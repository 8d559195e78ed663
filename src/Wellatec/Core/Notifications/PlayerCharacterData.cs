/*
 * Flattens a PlayerCharacter into a serializable notification. The constructor copies the
 * character's fields under message-style names, and the notification methods build the title and
 * the text, which names the character. notificationType identifies the payload when it is parsed.
 */
using System;
using UnityEngine;
using Firebase.Database;

namespace Wellatec.Core.Notifications
{
    [Serializable]
    public class PlayerCharacterData : INotificationBase
    {
        public string          campaignID;
        public string          characterOwner;
        public string          characterID;
        public string          iconNameMessage;
        public string          characterNameMessage;
        public string          assetBundleNameMessage;
        public string          prefabNameMessage;
        public string          animDataName;
        public string          animDisplayName;
        public string          skinToneHex;
        /// <summary>
        /// Copied as they stand from the character. This class sets no link between the flag and
        /// the name.
        /// </summary>
        public bool            hasStatusEffect;
        public string          statusEffectName;
        public int             notificationType = (int)EArdentNotificationType.PlayerCharacterData; // make sure not to change this var type if you want parsing to work as intended.

        public PlayerCharacterData(){}

        /// <summary>
        /// Fills ten fields. campaignID is not set here, so it stays null until the caller sets it.
        /// hpAnimDataName and hpDisplayName land in animDataName and animDisplayName.
        /// </summary>
        public PlayerCharacterData( PlayerCharacter _character )
        {
            characterOwner         = _character.characterOwner;
            iconNameMessage        = _character.iconName;
            characterNameMessage   = _character.characterName;
            assetBundleNameMessage = _character.assetBundleName;
            prefabNameMessage      = _character.prefabName;
            animDataName           = _character.hpAnimDataName;
            animDisplayName        = _character.hpDisplayName;
            skinToneHex            = _character.skinToneHex;
            hasStatusEffect        = _character.hasStatusEffect;
            statusEffectName       = _character.statusEffectName;
            characterID            = _character.characterID;
        }

        public int NotificationType()       { return notificationType; }
        
        /// <summary>
        /// Reads characterNameMessage at call time, so a null name gives "for ." in the text.
        /// </summary>
        public string NotificationMessage() { return "A New Character has been received for " + characterNameMessage + "."; }
       
        public string NotificationTitle() { return "Ardent Roleplay Character Update"; }
    }
}
