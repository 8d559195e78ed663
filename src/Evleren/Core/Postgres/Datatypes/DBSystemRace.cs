/*
 * Links a race name to a system and a source, under a fixed table name.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBSystemRace : IDBDataType
    {
        public string racename;
        public string systemname;
        public string sourcename;

        public string TableName()
        {
            return "raceinsystem";
        }
    }
}
