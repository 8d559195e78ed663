/*
 * Holds one row of the assethasvarianthasinteractable table as a serializable record with value
 * equality over asset, variant and interactable, so matching rows compare and hash alike.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
	[Serializable]
	public class DBVariantInteractable : IDBDataType
	{
		// DB table columns
		public string variant;
		public string asset;
		public string interactable;

		public string TableName()
		{
			return "assethasvarianthasinteractable";
		}

		public override bool Equals(object _obj)
		{
			return this == (DBVariantInteractable)_obj;
		}

		public override int GetHashCode()
		{
			// Combines exactly the fields that == compares, so instances that compare equal also
			// produce equal hash codes.
			return HashCode.Combine(asset, variant, interactable);
		}

		public static bool operator ==(DBVariantInteractable _data1, DBVariantInteractable _data2)
		{
			var one = (object)_data1 == null;
			var two = (object)_data2 == null;
			if (one || two)
				return one && two;

			if (!string.Equals(_data1.asset, _data2.asset))
				return false;

			if (!string.Equals(_data1.variant, _data2.variant))
				return false;

			// string.Equals does an ordinal, case-sensitive comparison, so names that differ only
			// in letter case count as different rows.
			if (!string.Equals(_data1.interactable, _data2.interactable))
				return false;

			return true;
		}

		public static bool operator !=(DBVariantInteractable _data1, DBVariantInteractable _data2)
		{
			return !(_data1 == _data2);
		}
	}
}
