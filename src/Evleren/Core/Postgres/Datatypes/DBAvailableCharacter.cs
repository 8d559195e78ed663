/*
 * Row of name, product, character and product version; TableName picks the dev or non-dev table
 * name from AppManager.Instance.isDev.
 */
using System;
using Evleren.Ardent.Data;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBAvailableCharacter : IDBDataType
    {
        public string name;
        public string product;
        public string character;
        public int productversion;

        public string TableName()
        {
            return AppManager.Instance.isDev ? "availabledevcharacters" : "availablecharacters";
        }
    }
}
