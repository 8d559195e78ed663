/*
 * Several encounter-related row shapes, each reporting its own fixed table name.
 * DBCampaignEncounters and DBSessionEncounter both build an Encounter, joining product and version
 * into a bundle name with a two-digit version. They copy different fields: only the campaign form
 * carries the GM note, and only the session form carries dataset, image target and visibility.
 */
using Evleren.Ardent.Data;

namespace Evleren.Core.Postgres.Datatypes
{
    /// <summary>
    /// Placement of an encounter in a session, with its image target, visibility and order.
    /// </summary>
    public class DBEncounterInSession : IDBDataType
    {
        public string campaign1;
        public string campaign2;
        public string encounter;
        public string session;
        public string dataset;
        public string imagetarget;
        public bool isvisible;
        public int order;

        public string TableName()
        {
            return "encounterinsession";
        }
    }

    public class DBCampaignEncounters : IDBDataType
    {
        public string campaign;
        public string encounter;
        public string encountername;
        public string product;
        public string asset;
        public int usedproductversion;
        public string gmnote;

        public string TableName()
        {
            return "campaignincludesencounter";
        }

        /// <summary>
        /// Version 7 with product "x" yields "x_07"; versions of 100 or more keep all their digits.
        /// </summary>
        public Encounter ToEncounter()
        {
            return new Encounter()
            {
                name = encountername,
                encounterID = encounter,
                assetBundleUsed = string.Format("{0}_{1:D2}", product, usedproductversion),
                prefabUsed = asset,
                campaignID = campaign,
                gmNote = gmnote
            };
        }
    }

    public class DBSessionEncounter : IDBDataType
    {
        public string encounter;
        public string campaign;
        public string encountername;
        public string product;
        public string asset;
        public string session;
        public string dataset;
        public string imagetarget;
        public bool isvisible;
        public int usedproductversion;
        public int order;
        
        public string TableName()
        {
            return "sessionencounter";
        }

        /// <summary>
        /// Builds the same bundle name as the campaign form by string concatenation; session and
        /// order are not copied into the Encounter.
        /// </summary>
        public Encounter ToEncounter()
        {
            return new Encounter()
            {
                encounterID = encounter,
                name = encountername,
                assetBundleUsed = product + "_" + usedproductversion.ToString("D2"),
                prefabUsed = asset,
                datasetName = dataset,
                imageTargetName = imagetarget,
                isVisible = isvisible,
                campaignID = campaign
            };
        }
    }

    /// <summary>
    /// Links an asset to a default encounter within a campaign.
    /// </summary>
    public class DBDefaultState : IDBDataType
    {
        public string asset;
        public string defaultencounter;
        public string campaign;
        
        public string TableName()
        {
            return "defaultencounterstate";
        }
    }
}
