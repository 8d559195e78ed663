/*
 * Pairs two product short codes under a fixed table name; the fields do not mark which is the
 * component.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class ProductIsComponentInProduct : IDBDataType
    {
        public string productshortcode1;
        public string productshortcode2;

        public string TableName()
        {
            return "productiscomponentinproduct";
        }
    }
}
