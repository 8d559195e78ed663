/*
 * Store listing row for a purchasable adventure, holding descriptive text, links, an image,
 * license details and integer prices. The player and session counts are strings and are not parsed
 * here, while the encounter count and both prices are integers.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBPurchasableAdventure : IDBDataType
    {
        public string product;
        public string campaign;
        public string title;
        public string author;
        public string system;
        public string noofplayers;
        public string noofsessions;
        public string downloadlink;
        public string adventurelink;
        public string cardbuttontext;
        public string cardlink;
        public string description;
        public string summaryimage;
        public int price;
        public int subscriberprice;
        public string productcategory;
        public int encounters;
        public string licenseholder;
        public string licensename;
        public string trademarkinfo;
        
        public string TableName()
        {
            return "purchasableadventures";
        }
    }
}
