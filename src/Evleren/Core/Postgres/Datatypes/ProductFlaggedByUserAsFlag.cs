/*
 * Records that a user flagged a product under a flag category, with a fixed table name.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class ProductFlaggedByUserAsFlag : IDBDataType
    {
        public string flagcategory;
        public string product;
        public string userid;

        public string TableName()
        {
            return "productisflaggedbyuserasflag";
        }
    }
}
