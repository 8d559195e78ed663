using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Evleren.Core;
using Evleren.Core.Postgres;
using Evleren.Core.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Evleren.Ardent.Data
{
    /// <summary>
    /// Campaign class which stores all of the necessary information about a campaign and its sessions.
    /// </summary>
    [Serializable]
    public class CampaignClass
    {
        /// <summary>
        /// This Tooltip attribute does not show the dictionary, because Unity does not serialize
        /// Dictionary fields.
        /// </summary>
        [Tooltip("A list of all of the sessions in the current campaign")]
        Dictionary<string, Session> m_sessionList;
        private string m_campaignID { get; set; }
        private string m_campaignName { get; set; }
        private string m_campaignDescription { get; set; }
        private string m_campaignType { get; set; }
        public long timeCreated = 0;
        public List<Encounter> encounters = new List<Encounter>();
        public string unityVersion = string.Empty;

        public CampaignClass(string _campaignName, string _campaignDescription, string _unityVersion, string _campaignID)
        {
            m_campaignName = _campaignName;
            m_campaignDescription = _campaignDescription;
            unityVersion = _unityVersion;
            m_sessionList = new Dictionary<string, Session>();
            // Local-time ticks, which are 100 ns units since 0001-01-01.
            timeCreated = System.DateTime.Now.Ticks;
            m_campaignID = _campaignID;
            m_campaignType = "User";
        }
        /// <summary>
        /// Constructor for the campaign class
        /// </summary>
        /// <param name="_campaignName"></param>
        /// <param name="_campaignDescription"></param>
        /// <param name="_unityVersion"></param>
        public CampaignClass(string _campaignName, string _campaignDescription, string _unityVersion)
        {
            m_campaignName = _campaignName;
            m_campaignDescription = _campaignDescription;
            unityVersion = _unityVersion;
            m_sessionList = new Dictionary<string, Session>();
            timeCreated = System.DateTime.Now.Ticks;
            // The ID is derived from the creation ticks, so this needs AppManager.Instance to
            // exist.
            m_campaignID = AppManager.Instance.GenerateUniqueIDUsingUserID(timeCreated);
            m_campaignType = "User";
        }

        public CampaignClass(string _campaignName, string _campaignDescription, string _unityVersion, string _campaignID, string _dateCreated)
        {
            m_campaignName = _campaignName;
            m_campaignDescription = _campaignDescription;
            unityVersion = _unityVersion;
            m_sessionList = new Dictionary<string, Session>();
            // Empty or null date gives 0. A non-empty string that cannot be parsed throws
            // FormatException. Parsing depends on the current culture.
            timeCreated = !string.IsNullOrEmpty(_dateCreated) ? System.DateTime.Parse(_dateCreated).Ticks : 0;
            m_campaignID = _campaignID;
            m_campaignType = "User";
        }

        public CampaignClass(string _campaignName, string _campaignDescription, string _unityVersion, string _campaignID, string _dateCreated, string _campaignType)
        {
            m_campaignName = _campaignName;
            m_campaignDescription = _campaignDescription;
            unityVersion = _unityVersion;
            m_sessionList = new Dictionary<string, Session>();
            timeCreated = !string.IsNullOrEmpty(_dateCreated) ? System.DateTime.Parse(_dateCreated).Ticks : 0;
            m_campaignID = _campaignID;
            m_campaignType = _campaignType;
        }

        public CampaignClass(CampaignClass _templateCampaign)
        {
            m_campaignName = _templateCampaign.CampaignName;
            m_campaignDescription = _templateCampaign.CampaignDescription;
            unityVersion = _templateCampaign.unityVersion;
            // Copies the dictionary, but the Session objects are shared with the template. The
            // encounters list is not copied.
            m_sessionList = new Dictionary<string, Session>(_templateCampaign.m_sessionList);
            timeCreated = _templateCampaign.timeCreated;
            m_campaignID = _templateCampaign.CampaignID;
            m_campaignType = _templateCampaign.CampaignType;
        }

        /// <summary>
        /// Function to get the name of the Campaign. 
        /// </summary>
        public string CampaignName { get { return m_campaignName; }  set { m_campaignName = value; } }
        /// <summary>
        /// Function to gete the description of the campaign.
        /// </summary>
        public string CampaignDescription { get { return m_campaignDescription; }  set { m_campaignDescription = value; } }
        /// <summary>
        /// Function to get the type of the campaign
        /// </summary>
        public string CampaignType { get { return m_campaignType; }  set { m_campaignType = value; } }
        /// <summary>
        /// Function to get the ID of the campaign
        /// </summary>
        public string CampaignID { get { return m_campaignID; }  set { m_campaignID = value; } }
        /// <summary>
        /// Function to request shortcode
        /// </summary>
        public async Task<int> GetCampaignShortCode()
        {
            var retval = 0;
            // Posts to the database function generatecampaignshortcode with the campaign ID as
            // JSON. The ID is not escaped.
            var uri = PostgreSQLAccessor.Instance.GetBaseURI() + "rpc/generatecampaignshortcode";
            await PostgreSQLAccessor.Instance.CallDatabaseFunction(uri,"{ \"campaignid\" : \"" + CampaignID + "\"}",(returnedValue) =>
            {
                // Removes every non-digit from the reply before parsing.
                returnedValue = System.Text.RegularExpressions.Regex.Replace(returnedValue, @"\D","");
                Debug.LogWarning("Use this value to connect to a campaign: " + returnedValue);
                // Throws if no digits remain or the number exceeds int range.
                retval = int.Parse(returnedValue); 
            }
                );
            // Stays 0 if the callback never ran before the awaited call finished.
            return retval;
        }

        /// <summary>
        /// Function to add a new session
        /// </summary>
        /// <param name="_sessionToAdd">The session to add</param>
        /// <returns>A flag as to whether or not the session was added</returns>
        public bool AddNewSession(Session _sessionToAdd)
        {
            // Keyed by sessionID. A duplicate ID is rejected and false is returned, so the stored
            // session is kept.
            if (!m_sessionList.ContainsKey(_sessionToAdd.sessionID))
            {
                m_sessionList.Add(_sessionToAdd.sessionID, _sessionToAdd);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Function to remove a session from the campaign
        /// </summary>
        /// <param name="_sessionToRemove">The session to remove</param>
        public void RemoveSession(Session _sessionToRemove)
        {
            if (m_sessionList.ContainsKey(_sessionToRemove.sessionID))
            {
                m_sessionList.Remove(_sessionToRemove.sessionID);
            }
        }
        /// <summary>
        /// Function to remove a session from the campaign
        /// </summary>
        /// <param name="_sessionkey">The session key in the list to remove</param>
        public void RemoveSession(string _sessionkey)
        {
            if (m_sessionList.ContainsKey(_sessionkey))
            {
                m_sessionList.Remove(_sessionkey);
            }
        }
        /// <summary>
        /// Function to get a certain session
        /// </summary>
        /// <param name="_toFind"></param>
        /// <returns>The stored session, or null if it was not found</returns>
        public Session GetSession(Session _toFind)
        {
            Session retVal = null;
            // Throws if _toFind or its sessionID is null.
            m_sessionList.TryGetValue(_toFind.sessionID,out retVal);
            return retVal;
        }
        /// <summary>
        /// Function to get the session list
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Session> GetSessionList()
        {
            // Returns the live dictionary, so callers' changes alter the campaign.
            return m_sessionList;
        }
        /// <summary>
        /// Function to overwrite session data
        /// </summary>
        /// <param name="_session"></param>
        public void OverwriteSessionData(Session _session)
        {
            if (m_sessionList.ContainsKey(_session.sessionID))
                m_sessionList[_session.sessionID] = _session;
        }
    }
    /// <summary>
    /// Class to store information about a session within a campaign
    /// </summary>
    [Serializable]
    public class Session
    {
        public Session() 
        { 

        }

        public Session(string _sessionName, string _sessionDescription, string _unityVersion, string _sessionId, long _timeCreated)
        {
            sessionName = _sessionName;
            sessionDescription = _sessionDescription;
            sessionUnityVersion = _unityVersion;
            sessionID = _sessionId;
            timeCreated = _timeCreated;
        }

        public Session (string _sessionName, string _sessionDescription, string _unityVersion, long _timeCreated)
        {
            sessionName = _sessionName;
            sessionDescription = _sessionDescription;
            sessionUnityVersion = _unityVersion;
            timeCreated = _timeCreated;
            // ID is built from the supplied ticks, so equal times give equal IDs unless the
            // generator adds something else.
            sessionID = AppManager.Instance.GenerateUniqueIDUsingUserID(_timeCreated);
        }

        public Session(string _sessionName, string _sessionDescription, string _unityVersion)
        {
            sessionName = _sessionName;
            sessionDescription = _sessionDescription;
            sessionUnityVersion = _unityVersion;
            timeCreated = System.DateTime.Now.Ticks;
            sessionID = AppManager.Instance.GenerateUniqueIDUsingUserID(timeCreated);
        }

        public string sessionName { get; set;}
        public string sessionID { get; set; }
        public string sessionDescription { get; set; }
        public long timeCreated = 0;

        private Dictionary<string, Encounter> m_storedEncounters = new Dictionary<string, Encounter>();
        public string sessionUnityVersion = string.Empty;

        /// <summary>
        /// Used to create a new encounter(markerbased) and store it in the encounter list.
        /// </summary>
        /// <param name="_markerName">The marker name that is used to find the encounter</param>
        /// <param name="_toCreate">The encounter to copy into the session</param>
        public void CreateEncounter(string _markerName, Encounter _toCreate)
        {
            // Shallow copy. The stage lists and tags are shared with _toCreate, so the sorts below
            // also reorder the caller's lists.
            var successfullyCreated = new Encounter()
            {
                encounterID = _toCreate.encounterID,
                campaignID = _toCreate.campaignID,
                approachData = _toCreate.approachData,
                viewData = _toCreate.viewData,
                revealData = _toCreate.revealData,
                resolveData = _toCreate.resolveData,
                assetBundleUsed = _toCreate.assetBundleUsed,
                datasetName = _toCreate.datasetName,
                imageTargetName = _toCreate.imageTargetName,
                isVisible = _toCreate.isVisible,
                name = _toCreate.name,
                prefabUsed = _toCreate.prefabUsed,
                tags = _toCreate.tags,
                gmNote = _toCreate.gmNote
            };

            successfullyCreated.approachData.Sort(delegate (ChosenStageData item1, ChosenStageData item2)
            {
                // Throws on a null stateID. The lists end up ordered by culture-sensitive string
                // comparison of stateID.
                return item1.stateID.CompareTo(item2.stateID);
            });

            successfullyCreated.viewData.Sort(delegate (ChosenStageData item1, ChosenStageData item2)
            {
                return item1.stateID.CompareTo(item2.stateID);
            });

            successfullyCreated.revealData.Sort(delegate (ChosenStageData item1, ChosenStageData item2)
            {
                return item1.stateID.CompareTo(item2.stateID);
            });

            successfullyCreated.resolveData.Sort(delegate (ChosenStageData item1, ChosenStageData item2)
            {
                return item1.stateID.CompareTo(item2.stateID);
            });

            Debug.LogFormat("Storing name: {0}.",_markerName);
            // The first encounter stored for a marker is kept. Later calls with the same marker
            // are ignored without notice.
            if(!m_storedEncounters.ContainsKey(_markerName))
                m_storedEncounters.Add(_markerName, successfullyCreated);
        }
        /// <summary>
        /// Function to find the encounter specified with the marker name
        /// </summary>
        /// <param name="_markerId">Marker name to search with</param>
        /// <returns>The encounter, or null if it was not found</returns>
        public Encounter GetEncounter(string _markerId)
        {
            Encounter temp = null;
            m_storedEncounters.TryGetValue(_markerId, out temp);
            return temp;
        }

        /// <summary>
        /// Function to get an encounter from an encounter name
        /// </summary>
        /// <param name="_encounterName"></param>
        /// <returns></returns>
        public Encounter GetEncounterFromEncounterName(string _encounterName)
        {
            foreach(var kvp in m_storedEncounters)
            {
                // Case-insensitive match. Returns the first hit in dictionary order if names
                // repeat.
                if(string.Compare(kvp.Value.name,_encounterName,true) == 0)
                {
                    return kvp.Value;
                }
            }
            // The message says "stage transform" but the lookup is by encounter name.
            Debug.LogErrorFormat("Unable to find stage transform with stage name: {0}", _encounterName);
            return null;
        }
        /// <summary>
        /// Function to get an encounter from an encounter ID
        /// </summary>
        /// <param name="_encounterID"></param>
        /// <returns></returns>
        public Encounter GetEncounterFromEncounterID(string _encounterID)
        {
            foreach (var kvp in m_storedEncounters)
            {
                if (string.Compare(kvp.Value.encounterID, _encounterID, true) == 0)
                {
                    return kvp.Value;
                }
            }
            Debug.LogErrorFormat("Unable to find Encounter with EncounterID: {0}", _encounterID);
            return null;
        }

        /// <summary>
        /// Function to set the visibility of an encounter(marker)
        /// </summary>
        /// <param name="_markerID">The marker ID to search with</param>
        /// <param name="_value">The value to set it to</param>
        public void SetEncounterVisibility(string _markerID, bool _value)
        {
            Encounter temp;
            m_storedEncounters.TryGetValue(_markerID, out temp);
            // An unknown marker is ignored.
            if (temp != null)
                temp.isVisible = _value;       
        }

        /// <summary>
        /// Function to get all of the encounters
        /// </summary>
        /// <returns>List of encounters</returns>
        public Dictionary<string, Encounter> GetEncounters()
        {
            // Returns the live dictionary, not a copy.
            return m_storedEncounters;
        }

        /// <summary>
        /// Function to get all of the encounters
        /// </summary>
        /// <returns>List of encounters</returns>
        public List<Encounter> GetEncountersAsList()
        {
            var retList = new List<Encounter>();
            foreach(var encounter in m_storedEncounters)
            {
                retList.Add(encounter.Value);
            }
            return retList;
        }
        /// <summary>
        /// Function to get the first stored encounter
        /// </summary>
        /// <returns>The first encounter, or null if there is none</returns>
        public Encounter GetFirstEncounter()
        {
            // Dictionary order is not guaranteed to be insertion order after removals.
            foreach (var encounter in m_storedEncounters)
            {
                return encounter.Value;
            }

            return null;
        }
        /// <summary>
        /// Function to get all of the encounter names
        /// </summary>
        /// <returns></returns>
        public List<string> GetEncounterNames()
        {
            var retVal = new List<string>();
            foreach (var encounter in m_storedEncounters)
            {
                retVal.Add(encounter.Value.name);
            }

            return retVal;
        }
        /// <summary>
        /// Function to get a list of all the asset bundles used in creation of the encounter(s)
        /// </summary>
        /// <returns>List of asset bundle names</returns>
        public List<string> GetEncounterAssetBundles()
        {
            var retVal = new List<string>();
            foreach (var encounter in m_storedEncounters)
            {
                // Bundle and dataset names go into one list, with duplicates removed across both
                // kinds.
                if (!retVal.Contains(encounter.Value.assetBundleUsed))
                {
                    retVal.Add(encounter.Value.assetBundleUsed);
                }
                if(!retVal.Contains(encounter.Value.datasetName))
                {
                    retVal.Add(encounter.Value.datasetName);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Function to get Marker name(Name of the image target in a dataset) from the current state 
        /// </summary>
        /// <param name="_state">Current state to use to search in Encounters</param>
        /// <returns>Name of the an image target</returns>
        public string GetMarkerNameFromState(ChosenStageData _state)
        {
            // Contains uses ChosenStageData.Equals, so any state with matching compared fields
            // counts, not only this exact instance.
            var result = GetEncountersAsList().Find(matchedEncounter => matchedEncounter.GetAllStates().Contains(_state));
            if (result != null)
                return result.imageTargetName;
            else
            {
                Debug.LogFormat("Couldn't find Marker match with state: {0}", _state.stateName);
                return null;
            }
        }
        /// <summary>
        /// Function to get the prefab name required to be loaded into the stage from the encounter name
        /// </summary>
        /// <param name="_stageName">The encounter name to search with</param>
        /// <returns>The name of the prefab to load from the stage</returns>
        public string GetPrefabNameFromEncounterName(string _stageName)
        {
            foreach (var kvp in m_storedEncounters)
            {
                if (string.Compare(kvp.Value.name,_stageName,true) == 0)
                {
                    return kvp.Value.prefabUsed;
                }
            }
            Debug.LogFormat("Couldn't find Prefab match with stage name: {0}", _stageName);
            return null;
        }

        public List<string> GetDataSetsRequired()
        {
            var retVal = new List<string>();

            foreach(var encounter in m_storedEncounters)
            {
                if (!retVal.Contains(encounter.Value.datasetName))
                {
                    retVal.Add(encounter.Value.datasetName);
                }
            }

            return retVal;
        }

        public List<string> GetMarkersInSession()
        {
            var retVal = new List<string>();

            foreach (var encounter in m_storedEncounters)
            {
                // Returns keys (marker names), not encounter names.
                retVal.Add(encounter.Key);
            }

            return retVal;
        }

        public bool DoesSessionContainEncounter(Encounter _toSearch)
        {
            foreach (var encounter in m_storedEncounters)
            {
                if (CompareSimilarEncounter(encounter.Value, _toSearch))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Every stored encounter with the same name, bundle and prefab is replaced by the same
        /// _toSearch instance.
        /// </summary>
        public void ReplaceSessionEncounters(Encounter _toSearch)
        {
            var foundMarkerList = new List<string>();
            foreach (var encounter in m_storedEncounters)
            {
                if (CompareSimilarEncounter(encounter.Value, _toSearch))
                    foundMarkerList.Add(encounter.Key);
            }

            foreach(var marker in foundMarkerList)
            {
                m_storedEncounters[marker] = _toSearch;
            }
        }

        /// <summary>
        /// Encounters count as similar when name, asset bundle and prefab all match. IDs and stage
        /// data are ignored.
        /// </summary>
        private bool CompareSimilarEncounter(Encounter _original, Encounter _incoming)
        {
            var retVal = true;

            if (_original.name != _incoming.name)
                retVal = false;

            if (_original.assetBundleUsed != _incoming.assetBundleUsed)
                retVal = false;

            if (_original.prefabUsed != _incoming.prefabUsed)
                retVal = false;

            return retVal;
        }
    }
}
