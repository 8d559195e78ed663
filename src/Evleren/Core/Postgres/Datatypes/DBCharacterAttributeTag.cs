/*
 * One tag name and value attached to a character, reported under a single fixed table name.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBCharacterAttributeTag : IDBDataType
    {
        public string character;
        public string tagname;
        public string tagvalue;

        public string TableName()
        {
            return "characterhasattributetagnamewithtagvalue";
        }
    }
}
