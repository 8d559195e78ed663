/*
 * Holds one row of the assethasvariant table as a serializable record with value equality over
 * asset, variant and isapproach.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
	[Serializable]
	public class DBVariant : IDBDataType
	{
		// DB table columns
		public string variant;
		public string asset;
		public bool isapproach;

		public string TableName()
		{
			return "assethasvariant";
		}

		public override bool Equals(object _obj)
		{
			return this == (DBVariant)_obj;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(asset, variant, isapproach);
		}

		public static bool operator ==(DBVariant _data1, DBVariant _data2)
		{
			// Casting to object keeps these null tests from calling this operator again; two nulls
			// compare equal, and one null against a non-null compares unequal.
			var one = (object)_data1 == null;
			var two = (object)_data2 == null;
			if (one || two)
				return one && two;

			if (!string.Equals(_data1.asset, _data2.asset))
				return false;

			if (!string.Equals(_data1.variant, _data2.variant))
				return false;

			if (_data1.isapproach != _data2.isapproach)
				return false;

			return true;
		}

		public static bool operator !=(DBVariant _data1, DBVariant _data2)
		{
			return !(_data1 == _data2);
		}
	}
}
