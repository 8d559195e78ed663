/*
 * Purchase-related row shapes, each with its own fixed table name. DBTransaction records currency,
 * value, time, subscription, user and store. The subscription and product purchase rows repeat
 * user, transaction, store, product instance and product, and the subscription one adds period,
 * status and an appletransaction field. Only DBTransaction carries [Serializable].
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{

    [Serializable]
    public class DBTransaction : IDBDataType
    {
        public string transaction;
        public string fiatcurrency;
        /// <summary>
        /// The money amount is held as a string, so no numeric rounding happens in this type.
        /// </summary>
        public string fiatcurrencyvalue;
        public string pointintime;
        public string subscription;
        public string user;
        public string store;

        public string TableName()
        {
            return "transaction";
        }
    }

    public class DBSubscriptionPurchase : IDBDataType
    {
        public string user;
        public string transaction;
        public string store;
        public string productinstance;
        public string product;
        public string subscriptionperiod;
        public string subscriptionstatus;
        public string appletransaction;

        public string TableName()
        {
            return "subscriptionpurchase";
        }
    }

    public class DBProductPurchase : IDBDataType
    {
        public string user;
        public string transaction;
        public string store;
        public string productinstance;
        public string product;

        public string TableName()
        {
            return "productpurchase";
        }
    }

    /// <summary>
    /// Same table name and fields as DBProductInstance.
    /// </summary>
    public class DBProductInstanceTransaction : IDBDataType
    {
        public string product;
        public string transaction;
        public string productinstance;
        
        public string TableName()
        {
            return "productinstancetransaction";
        }
    }

    /// <summary>
    /// Flash sale tier with Android and iOS product ids, an integer subscriber cap and count, and
    /// the price as a string.
    /// </summary>
    public class DBFlashSale : IDBDataType
    {
        public string flashsaletier;
        public string androidproduct;
        public string androidproductid;
        public string iosproduct;
        public string iosproductid;
        public int maxsubscribers;
        public int totalsubscribers;
        public string priceusd;
        
        public string TableName()
        {
            return "flashsales";
        }
    }
}
