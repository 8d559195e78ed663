/*
 * Stateless query helpers for session data. Each method appends a filter string to the base URI
 * that PostgreSQLAccessor.Instance gives for a row type, then awaits GetRequestData to deserialize
 * the result list. IDs and filter expressions are concatenated into the URI as given.
 * SessionDataHandler builds the OR expressions these methods receive.
 */
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Wellatec.Core.Data
{
    public static class SessionDataAccessor
    {
        /// <summary>
        /// Each row is converted with ToEncounter, and the list is sorted by encounterID in
        /// ascending order, so callers always get the encounters in ID order whatever order the
        /// rows come back in.
        /// </summary>
        public static async Task<List<Encounter>> GetSessionEncounters(string _campaignID, string _sessionID)
        {
            var encounters = new List<Encounter>();
            var queryURI = PostgreSQLAccessor.Instance.GetBaseURI<DBSessionEncounter>()
                            + "?and=(session.eq." + _sessionID + ", campaign.eq." + _campaignID + ")";
            List<DBSessionEncounter> dbEncounters = await PostgreSQLAccessor.Instance.GetRequestData<List<DBSessionEncounter>>(queryURI);
            dbEncounters
                .ForEach((DBSessionEncounter dbEncounter) =>
                {
                    encounters.Add(dbEncounter.ToEncounter());

                });
            encounters.Sort((Encounter item1, Encounter item2) => { return item1.encounterID.CompareTo(item2.encounterID); });
            return encounters;
        }

        /// <summary>
        /// Returns the raw rows for the whole campaign; SessionDataHandler matches them to
        /// encounters by encounter ID.
        /// </summary>
        public static async Task<List<DBCampaignEncounters>> GetSessionEncounterGMNotes(string _campaignID)
        {
            var queryURI = PostgreSQLAccessor.Instance.GetBaseURI<DBCampaignEncounters>()
                            + "?and=(campaign.eq." + _campaignID + ", gmnote.gt.\"\")";
            return await PostgreSQLAccessor.Instance.GetRequestData<List<DBCampaignEncounters>>(queryURI);
        }

        /// <summary>
        /// The expression must be the comma-separated list of and(...) clauses built by
        /// ConstructEncounterOrCommand; the handler only calls this when at least one encounter
        /// exists.
        /// </summary>
        public static async Task<List<DBEncounterStateActiveInteractable>> GetSessionEncountersActiveInteractables(string _encounterOrCommand, string _campaignID)
        {
            var queryURI = PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterStateActiveInteractable>()
                            + "?or=(" + _encounterOrCommand + ")";
            return await PostgreSQLAccessor.Instance.GetRequestData<List<DBEncounterStateActiveInteractable>>(queryURI);
        }
        /// <summary>
        /// Uses the same OR expression to fetch the state rows of the session's encounters.
        /// </summary>
        public static async Task<List<DBEncounterState>> GetSessionEncounterStates(string _encounterOrCommand)
        {
            var queryURI = PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterState>()
                            + "?or=(" + _encounterOrCommand + ")";
            return await PostgreSQLAccessor.Instance.GetRequestData<List<DBEncounterState>>(queryURI);
        }
    }
}
