/*
 * Loads one session's encounters and their state data from the database and attaches them to the
 * Session passed in. GetActiveSessionData is the entry point. It fetches the encounters and
 * returns null if there are none. It then fetches the active interactables and the states with an
 * OR filter over those encounters, adds GM notes, and turns each state into ChosenStageData filed
 * under a visibility stage. Last, it registers each encounter on the session by its image target
 * name. The fields carry the results from one step to the next, so the private helpers depend on
 * the order GetActiveSessionData calls them in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evleren.Core.Postgres.Datatypes;
using Evleren.Ardent.Data;

namespace Wellatec.Core.Data
{
    public class SessionDataHandler
    {
        private Session m_session = null;
        private string m_campaignID = string.Empty;
        private List<Encounter> m_sessionEncounters = new List<Encounter>();
        private List<DBEncounterStateActiveInteractable> m_activeInteractables = new List<DBEncounterStateActiveInteractable>();
        private List<DBEncounterState> m_encounterStates = new List<DBEncounterState>();
        /// <summary>
        /// Both arguments are required; a null value throws ArgumentNullException.
        /// </summary>
        public SessionDataHandler(string _campaignID, Session _session)
        {
            m_campaignID = _campaignID ?? throw new ArgumentNullException(nameof(_campaignID));
            m_session = _session ?? throw new ArgumentNullException(nameof(_session));
        }
        public async Task<Session> GetActiveSessionData()
        {
            m_sessionEncounters = await SessionDataAccessor.GetSessionEncounters(m_campaignID, m_session.sessionID);
            // Stopping here also keeps the OR-filter queries from being built with no encounters.
            if (m_sessionEncounters.Count <= 0) { return null; }
            m_activeInteractables = await SessionDataAccessor.GetSessionEncountersActiveInteractables(ConstructEncounterOrCommand(m_sessionEncounters), m_campaignID);
            m_encounterStates = await SessionDataAccessor.GetSessionEncounterStates(ConstructEncounterOrCommand(m_sessionEncounters));
            // Notes and states are added to the same Encounter objects before CreateEncounter
            // receives them, so this order must stay.
            await MatchEncounterToGMNote();
            ConsolidateEncounterWithStates();
            m_sessionEncounters.ForEach((Encounter encounter) => { m_session.CreateEncounter(encounter.imageTargetName, encounter); });
            return m_session;
        }
        /// <summary>
        /// Notes for encounters outside this session are skipped, and if two notes match one
        /// encounter, the later one overwrites the earlier.
        /// </summary>
        private async Task MatchEncounterToGMNote()
        {
            var gmNotes = await SessionDataAccessor.GetSessionEncounterGMNotes(m_campaignID);
            foreach (DBCampaignEncounters encounterNote in gmNotes)
            {
                // Get encounter that matches the gmNote.
                var encounterToAddNoteTo = m_sessionEncounters.Find((item) => { return item.encounterID == encounterNote.encounter; });
                if (encounterToAddNoteTo != null) { encounterToAddNoteTo.gmNote = encounterNote.gmnote; }
            }
        }
        /// <summary>
        /// This relies on every state belonging to a loaded encounter; if Find returns null, the
        /// name access throws.
        /// </summary>
        private void ConsolidateEncounterWithStates()
        {
            foreach (var state in m_encounterStates)
            {
                var encounterToUpdate = m_sessionEncounters.Find((foundEncounter) => foundEncounter.encounterID == state.encounter);
                var convertedState = state.ToChosenStageData();
                convertedState.stageTransformName = encounterToUpdate.name;

                // Interactables are filtered by state ID and then by encounter, so only those of
                // this state within this encounter are added.
                m_activeInteractables
                    .FindAll((interactable) => interactable.stateid == convertedState.stateID)
                    .ForEach((interactable) =>
                    {
                        if (interactable.encounter == encounterToUpdate.encounterID)
                        {
                            convertedState.interactableIndexes.Add(interactable.interactable);
                        }
                    });
                CategorizeState(encounterToUpdate, convertedState);
            }
        }

        /// <summary>
        /// States with any other VisState value are silently dropped.
        /// </summary>
        private void CategorizeState(Encounter _encounterToUpdate, ChosenStageData _convertedState)
        {
            switch (_convertedState.myState)
            {
                case VisState.e_Approach:
                    _encounterToUpdate.approachData.Add(_convertedState);
                    return;
                case VisState.e_View:
                    _encounterToUpdate.viewData.Add(_convertedState);
                    return;
                case VisState.e_Reveal:
                    _encounterToUpdate.revealData.Add(_convertedState);
                    return;
                case VisState.e_Resolve:
                    _encounterToUpdate.resolveData.Add(_convertedState);
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// For campaign c1 and encounters e1 and e2, this yields and(campaign.eq.c1,
        /// encounter.eq."e1"),and(campaign.eq.c1, encounter.eq."e2"); the trailing comma is
        /// trimmed, and only the encounter IDs are quoted.
        /// </summary>
        private string ConstructEncounterOrCommand(List<Encounter> _sessionEncounters)
        {
            string encounterOrCommand = string.Empty;
            _sessionEncounters.ForEach((encounter) =>
                encounterOrCommand += "and(campaign.eq." + m_campaignID + ", encounter.eq.\"" + encounter.encounterID + "\"),"
                );
            encounterOrCommand = encounterOrCommand.TrimEnd(',');
            return encounterOrCommand;
        }
    }
}
