/*
 * Links a character to one class name; TableName returns a fixed string.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBCharacterClass : IDBDataType
    {
        public string character;
        public string classname;

        public string TableName()
        {
            return "characterhasclass";
        }
    }
}
