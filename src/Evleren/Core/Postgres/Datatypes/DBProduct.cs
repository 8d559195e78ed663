using System;

namespace Evleren.Core.Postgres.Datatypes
{
    /// <summary>
    /// Dev builds read every product; other builds read the date-filtered view.
    /// </summary>
    [Serializable]
    public class DBProduct : IDBDataType
    {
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
            return AppManager.Instance.isDev ? "product" : "datefilteredproduct";
        }
    }
}
