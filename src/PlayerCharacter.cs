/*
 * Represents a player's character: owner, name, visual assets, skin tone, current status effect
 * and the statuses it may take. Its identity comes from six fields, characterID, characterOwner,
 * assetBundleName, characterName, iconName and prefabName, used identically by the equality
 * operators and GetHashCode. Status, skin tone and HP display data can therefore change without
 * the object counting as a different character.
 */
using Evleren.Ardent.Data;
using Evleren.Core.Postgres.Datatypes;
using System.Collections.Generic;

[System.Serializable]
public class PlayerCharacter : IArdentDataType
{
    public string characterOwner;
    public string characterName;
    public string iconName;
    public string assetBundleName;
    public string prefabName;
    /// <summary>
    /// These three strings start empty, while the other string fields stay null until assigned.
    /// </summary>
    public string hpAnimDataName = string.Empty;
    public string hpDisplayName = string.Empty;
    public string skinToneHex;
    public string characterID;
    public string statusEffectName = string.Empty;
    public bool hasStatusEffect;
    public List<CharacterStatuses> availableStatuses = new List<CharacterStatuses>();

    public string GetName()
    {
        return characterName;
    }

    #region EQUALITY
    public override bool Equals(object _obj)
    {
        // The as cast turns any other type into null, which the operator treats as unequal to this
        // non-null instance.
        return this == (_obj as PlayerCharacter);
    }
    public override int GetHashCode()
    {
        return System.HashCode.Combine(characterID, characterOwner, assetBundleName, characterName, iconName, prefabName);
    }

    public static bool operator ==(PlayerCharacter _data1, PlayerCharacter _data2)
    {
        bool firstIsNull = ReferenceEquals(_data1, null);
        bool secondIsNull = ReferenceEquals(_data2, null);
        if (firstIsNull || secondIsNull)
        {
            return firstIsNull && secondIsNull;
        }

        if (_data1.characterID != _data2.characterID)
        {
            return false;
        }
        if (_data1.characterOwner != _data2.characterOwner)
        {
            return false;
        }
        if (_data1.assetBundleName != _data2.assetBundleName)
        {
            return false;
        }
        if (_data1.characterName != _data2.characterName)
        {
            return false;
        }
        if (_data1.iconName != _data2.iconName)
        {
            return false;
        }
        if (_data1.prefabName != _data2.prefabName)
        {
            return false;
        }
        return true;
    }
    public static bool operator !=(PlayerCharacter _data1, PlayerCharacter _data2)
    {
        return !(_data1 == _data2);
    }
    #endregion
}
