/*
 * Stores a campaign encounter's display and asset data together with four ordered lists of stage
 * data: approach, view, reveal and resolve. ConvertStatesToDBStates and GetAllStates both walk
 * these lists in that same order. The first produces database rows that carry a reference to this
 * encounter, and the second returns a flat list of the stage entries themselves. String fields
 * start empty and lists start allocated, so a new instance needs no null checks before use.
 */
using Evleren.Core.Postgres.Datatypes;
using Evleren.Ardent.Data;
using System.Collections.Generic;

[System.Serializable]
public class Encounter
{
    public bool isVisible = false;
    public string encounterID = string.Empty;

    public string campaignID = string.Empty;

    public string name = string.Empty;
    public string prefabUsed = string.Empty;
    public string assetBundleUsed = string.Empty;
    public string imageTargetName = string.Empty;
    public string datasetName = string.Empty;
    public string gmNote = string.Empty;
    public List<Tag> tags = new List<Tag>();

    public List<ChosenStageData> approachData = new List<ChosenStageData>();
    public List<ChosenStageData> viewData = new List<ChosenStageData>();
    public List<ChosenStageData> revealData = new List<ChosenStageData>();
    public List<ChosenStageData> resolveData = new List<ChosenStageData>();

    /// <summary>
    /// Builds one DBEncounterState per stage entry and passes this encounter along with each one.
    /// With two approach entries and one resolve entry, the result has three items, with the
    /// approach ones first. Empty lists add nothing, so an encounter with no stages yields an empty
    /// list.
    /// </summary>
    public List<DBEncounterState> ConvertStatesToDBStates()
    {
        List<DBEncounterState> encounterStates = new List<DBEncounterState>();

        approachData.ForEach(state =>
        {
            DBEncounterState newState = new DBEncounterState(this, state);
            encounterStates.Add(newState);
        });
        viewData.ForEach(state =>
        {
            DBEncounterState newState = new DBEncounterState(this, state);
            encounterStates.Add(newState);
        });
        revealData.ForEach(state =>
        {
            DBEncounterState newState = new DBEncounterState(this, state);
            encounterStates.Add(newState);
        });
        resolveData.ForEach(state =>
        {
            DBEncounterState newState = new DBEncounterState(this, state);
            encounterStates.Add(newState);
        });

        return encounterStates;
    }

    public List<ChosenStageData> GetAllStates()
    {
        List<ChosenStageData> allStates = new List<ChosenStageData>();
        allStates.AddRange(approachData);
        allStates.AddRange(viewData);
        allStates.AddRange(revealData);
        allStates.AddRange(resolveData);
        return allStates;
    }

    #region Equality
    public override bool Equals(object obj)
    {
        return this == (Encounter)obj;
    }
    /// <summary>
    /// Hashes a subset of the fields compared by the == operator, so equal encounters still get
    /// equal hash codes.
    /// </summary>
    public override int GetHashCode()
	{
		return System.HashCode.Combine(name, prefabUsed, assetBundleUsed);
	}
	public static bool operator ==(Encounter _data1, Encounter _data2)
	{
		bool firstIsNull = ReferenceEquals(_data1, null);
		bool secondIsNull = ReferenceEquals(_data2, null);
		if (firstIsNull || secondIsNull)
		{
			return firstIsNull && secondIsNull;
		}

		// Identity ignores encounterID, campaignID, visibility, notes, tags and the stage lists.
		// Only these five strings are compared, ordinally.
		if(_data1.name != _data2.name)
		{
			return false;
		}
		if(_data1.prefabUsed != _data2.prefabUsed)
		{
			return false;
		}
        if (_data1.assetBundleUsed != _data2.assetBundleUsed)
        {
            return false;
        }
        if (_data1.datasetName != _data2.datasetName)
        {
            return false;
        }
        if (_data1.imageTargetName != _data2.imageTargetName)
        {
            return false;
        }
        
		return true;
	}
    public static bool operator !=(Encounter _data1, Encounter _data2)
    {
        return !(_data1 == _data2);
    }
    #endregion
}
