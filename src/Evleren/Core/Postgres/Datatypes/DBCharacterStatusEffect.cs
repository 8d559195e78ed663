/*
 * Row pairing a character with its active status effects in a campaign; every field starts as an
 * empty string rather than null.
 */
using System;
using Evleren.Ardent.Data;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBCharacterStatusEffect : IDBDataType
    {
        public string character = string.Empty;
        public string activestatuseffects = string.Empty;
        public string campaign = string.Empty;

        public DBCharacterStatusEffect()
        {
        }
        
        /// <summary>
        /// Fills the character and its effects from the PlayerCharacter; campaign stays empty.
        /// </summary>
        public DBCharacterStatusEffect(PlayerCharacter _char)
        {
            character = _char.characterID;
            activestatuseffects = _char.statusEffectName;
        }

        public string TableName()
        {
            return "characterhasactivestatuseffectsincampaign";
        }
    }
}
