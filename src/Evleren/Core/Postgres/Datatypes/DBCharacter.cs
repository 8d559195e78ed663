/*
 * Converts between a PlayerCharacter and a flat character row. The constructors split the asset
 * bundle name into product and version and pack the two health names into one comma-joined string.
 * ToCharacter reverses both steps, so a round trip rebuilds the bundle name with a two-digit
 * version.
 */
using System;
using System.Text.RegularExpressions;
using Evleren.Ardent.Data;

namespace Evleren.Core.Postgres.Datatypes
{
    //user, product, character, class, name, race, skintone, avatarimage, productversion
    [Serializable]
    public class DBCharacter : IDBDataType
    {
        public string name;
        public string race;
        public string user;
        public string product;
        public string character;
        public string avatarimage;
        public string healthstate;
        public string skintonehex;
        public string prefab;
        public int hascurrenthealth;
        public int hasmaximumhealth;
        public int productversion;
        public string campaign;

        public string TableName()
        {
            return "characterproduct";
        }
        
        public DBCharacter()
        {
            //for convenience when adding later it wants these populated with stuff
        }
        
        public DBCharacter(PlayerCharacter _char)
        {
            // Splits at an underscore that follows word characters and is followed by a digit. For
            // example, "a_b_03" gives ["a_b", "03"], so product is "a_b" and the version parses to
            // 3. A name without such an underscore leaves no second element, and indexing [1]
            // throws.
            string[] _subStrings = Regex.Split(_char.assetBundleName, @"(?<=\w+\d*)_(?=\d)");
            product = _subStrings[0];
            name = _char.characterName;
            user = AppManager.Instance.currentUserId;
            character = _char.characterID;
            skintonehex = _char.skinToneHex;
            healthstate = _char.hpAnimDataName + "," + _char.hpDisplayName;
            productversion = int.Parse(_subStrings[1]);
            prefab = _char.prefabName;
        }
        
        /// <summary>
        /// Same as the one-argument constructor, plus the campaign id.
        /// </summary>
        public DBCharacter(PlayerCharacter _char, string _campaign)
        {
            string[] _subStrings = Regex.Split(_char.assetBundleName, @"(?<=\w+\d*)_(?=\d)");
            product = _subStrings[0];
            name = _char.characterName;
            user = AppManager.Instance.currentUserId;
            character = _char.characterID;
            skintonehex = _char.skinToneHex;
            healthstate = _char.hpAnimDataName + "," + _char.hpDisplayName;
            productversion = int.Parse(_subStrings[1]);
            prefab = _char.prefabName;
            campaign = _campaign;
        }
        
        public PlayerCharacter ToCharacter()
        {
            // Version 3 formats as "03", giving back "a_b_03". healthstate is split at commas, so
            // an anim name that contains a comma shifts the parts. A non-empty value with no comma
            // makes index [1] throw.
            return new PlayerCharacter()
            {
                characterOwner = user,
                assetBundleName = product + "_" + productversion.ToString("D2"),
                characterName = name,
                skinToneHex = skintonehex,
                characterID = character,
                prefabName = prefab,
                hpAnimDataName =
                    !string.IsNullOrEmpty(healthstate) ? Regex.Split(healthstate, @",")[0] : string.Empty,
                hpDisplayName = !string.IsNullOrEmpty(healthstate) ? Regex.Split(healthstate, @",")[1] : string.Empty
            };
        }
    }
}
