/*
 * Standard and subscriber prices, as integers, for one product category under a fixed table name.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBProductCategoryPrice : IDBDataType
    {
        public string productcategory;
        public int price;
        public int subscriberprice;
        
        public string TableName()
        {
            return "productcategoryhasprice";
        }
    }
}
