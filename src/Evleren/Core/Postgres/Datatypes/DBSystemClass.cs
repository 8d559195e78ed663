/*
 * Links a class name to a system and a source. The only constructor needs all three values, since
 * declaring it removes the implicit parameterless one.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBSystemClass : IDBDataType
    {
        public string classname;
        public string systemname;
        public string sourcename;

        public DBSystemClass(string _className, string _systemName, string _sourceName)
        {
            classname = _className;
            systemname = _systemName;
            sourcename = _sourceName;
        }
        
        public string TableName()
        {
            return "classinsystem";
        }
    }
}
