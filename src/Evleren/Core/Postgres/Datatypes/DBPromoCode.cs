/*
 * Promo code row tied to a product, with start and end dates as strings, a float discount and a
 * text discount type.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBPromoCode : IDBDataType
    {
        public string promocode;
        public string product;
        public string startdate;
        public string enddate;
        public float discount;
        public string discounttype;
        public string xsollaplanid;
        
        public string TableName()
        {
            return "promocodehasproduct";
        }
    }
}
