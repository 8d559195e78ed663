/*
 * Reports the same table name as DBCharacter but carries different fields: class, bundle, model
 * and image reference.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBTempCharacterHack : IDBDataType
    {
        public string classname;
        public string bundleid;
        public string modelid;
        public string imageref;

        public string TableName()
        {
            return "characterproduct";
        }
    }
}
