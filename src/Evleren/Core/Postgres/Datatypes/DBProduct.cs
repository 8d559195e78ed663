/*
 * Store product row. TableName returns "product" when AppManager.Instance.isDev is true and
 * "datefilteredproduct" otherwise, so the same type reads from either source.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBProduct : IDBDataType
    {
        /// <summary>
        /// Product categories the store lists; the names are the productcategory values.
        /// </summary>
        public enum CATEGORIES { Subscription, Currency }

        public string product;
        public string genre;
        public string date;
        public string name;
        public string productcategory;
        public int productversion;
        public string setting;
        public bool isfree;
        public string description;

        public string TableName()
        {
            // isDev is read on every call, so the name follows the flag's current value.
            return AppManager.Instance.isDev ? "product" : "datefilteredproduct";
        }
    }
}
