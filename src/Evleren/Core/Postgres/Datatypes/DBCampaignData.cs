/*
 * Flat row joining user, character, campaign and session details, with TableName fixed to
 * "campaigndata". Three constructors fill it: an empty one for setting fields later, one copying
 * from a recently-run record, and one assembled from a campaign, a session and a user id.
 */
using System;
using Evleren.Ardent.Data;
using UnityEngine;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBCampaignData : IDBDataType
    {
        public string user;
        public string character;
        public string charactername;
        public string product;
        public string healthstate;
        public string campaign;
        public string campaignname;
        public string session;
        public string sessionname;
        public string campaigndescription;
        public bool isactive;
        public string lastrundate;
        
        public DBCampaignData()
        {
            //for convenience when adding later it wants these populated with stuff
        }

        /// <summary>
        /// Copies ten fields from the recently-run record; isactive stays false and lastrundate
        /// stays null.
        /// </summary>
        public DBCampaignData(DBRecentlyRunCampaignData _recentCampaign)
        {
            user = _recentCampaign.user;
            character = _recentCampaign.character;
            charactername = _recentCampaign.charactername;
            product = _recentCampaign.product;
            healthstate = _recentCampaign.healthstate;
            campaign = _recentCampaign.campaign;
            campaignname = _recentCampaign.campaignname;
            session = _recentCampaign.session;
            sessionname = _recentCampaign.sessionname;
            campaigndescription = _recentCampaign.campaigndescription;
        }
 
        /// <summary>
        /// Only the campaign, session and user fields are filled, with the campaign's description
        /// going into campaigndescription; character, charactername, product, healthstate and
        /// lastrundate stay null.
        /// </summary>
        public DBCampaignData(DBCampaign _campaign, DBSession _session, string _userId)
        {
            campaign = _campaign.campaign;
            campaignname = _campaign.campaignname;
            campaigndescription = _campaign.description;
            session = _session.session;
            sessionname = _session.sessionname;
            user = _userId;
        }
        
        public string TableName()
        {
            return "campaigndata";
        }
    }
}
