/*
 * Converts between a chosen stage of an encounter and a flat state row. The constructor takes ids
 * from the Encounter and the rest from ChosenStageData, storing the state and rotation as ints.
 * ToChosenStageData restores them but drops encounter and campaign, which ChosenStageData does not
 * receive.
 */
using Evleren.Ardent.Data;

namespace Evleren.Core.Postgres.Datatypes
{
    public class DBEncounterState : IDBDataType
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
            return "stateinencounter";
        }

        public DBEncounterState()
        {
        }

        public DBEncounterState(Encounter _encounter, ChosenStageData _state)
        {
            encounter = _encounter.encounterID;
            statename = _state.stateName;
            text = _state.stateInfo;
            variant = _state.variant;
            // The VisState value is kept as its underlying integer and turned back into the enum
            // by the reverse cast in ToChosenStageData.
            avrr = (int)_state.myState;
            rotation = (int)_state.stateRotation;
            stateid = _state.stateID;
            variantindex = _state.chosenIndex;
            campaign = _encounter.campaignID;
        }

        public ChosenStageData ToChosenStageData()
        {
            return new ChosenStageData()
            {
                stateName = statename,
                stateInfo = text,
                myState = (VisState)avrr,
                stateRotation = rotation,
                variant = variant,
                stateID = stateid,
                chosenIndex = variantindex
            };
        }
    }
}
