/*
 * Links an integer message id to one user id under a fixed table name.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBMessageForGroupUser : IDBDataType
    {
        public int messageid;
        public string userid;

        public string TableName()
        {
            return "messageisforgroupuser";
        }
    }
}
