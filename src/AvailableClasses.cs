
/// <summary>
/// Describes a selectable character entry (name, race, class, prefab and asset bundle, plus free
/// and owned flags) whose identity rests on three fields. GetName exposes charName. Equality and
/// hashing both use charName, characterPrefab and assetBundle, so two entries that differ only in
/// race, class or the isFree and isOwned flags compare equal.
/// </summary>
[System.Serializable]
public class AvailableClasses : IArdentDataType 
{
	public string charName;
	public string raceName;
	public string className;
	public string characterPrefab;
	public string assetBundle;
	public bool isFree;
	public bool isOwned;

	#region EQUALITY
	public string GetName()
	{
        return charName;
	}
    public override bool Equals(object _obj)
    {
        return this == (AvailableClasses)_obj;
    }
    public override int GetHashCode()
    {
        return System.HashCode.Combine(charName, characterPrefab, assetBundle);
    }
    /// <summary>
    /// Two nulls are equal, and one null never equals a non-null entry.
    /// </summary>
    public static bool operator ==(AvailableClasses _data1, AvailableClasses _data2)
    {
        bool firstIsNull = ReferenceEquals(_data1, null);
        bool secondIsNull = ReferenceEquals(_data2, null);
        if (firstIsNull || secondIsNull)
        {
            return firstIsNull && secondIsNull;
        }

        if (_data1.charName != _data2.charName)
        {
            return false;
        }
        if (_data1.characterPrefab != _data2.characterPrefab)
        {
            return false;
        }
        if (_data1.assetBundle != _data2.assetBundle)
        {
            return false;
        }

        return true;
    }
    public static bool operator !=(AvailableClasses _data1, AvailableClasses _data2)
    {
        return !(_data1 == _data2);
    } 
    #endregion
}
