/*
 * Links a product instance to its product and transaction; DBProductInstanceTransaction reports
 * the same table name with the same fields.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBProductInstance : IDBDataType
    {
        public string productinstance;
        public string product;
        public string transaction;

        public string TableName()
        {
            return "productinstancetransaction";
        }
    }
}
