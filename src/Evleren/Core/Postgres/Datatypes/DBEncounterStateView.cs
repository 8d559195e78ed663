/*
 * Has the same fields and constructor mapping as DBEncounterState, but reports a different table
 * name and has no conversion back to ChosenStageData. The constructor casts the VisState and the
 * rotation to ints and takes the encounter and campaign ids from the Encounter.
 */
using Evleren.Ardent.Data;

namespace Evleren.Core.Postgres.Datatypes
{
    public class DBEncounterStateView : IDBDataType
    {
        public string text;
        public string stateid;
        public string variant;
        public string campaign;
        public string encounter;
        public string statename;
        public int avrr;
        public int rotation;
        public int variantindex;

        public string TableName()
        {
            return "encounterstate";
        }

        public DBEncounterStateView()
        {
        }

        /// <summary>
        /// Leaves no field unset: all nine come from the two arguments.
        /// </summary>
        public DBEncounterStateView(Encounter _encounter, ChosenStageData _state)
        {
            encounter = _encounter.encounterID;
            statename = _state.stateName;
            text = _state.stateInfo;
            variant = _state.variant;
            avrr = (int)_state.myState;
            rotation = (int)_state.stateRotation;
            stateid = _state.stateID;
            variantindex = _state.chosenIndex;
            campaign = _encounter.campaignID;
        }
    }
}
