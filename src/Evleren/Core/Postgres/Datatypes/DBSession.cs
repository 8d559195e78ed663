/*
 * Session rows and three session-keyed link rows, each with a fixed table name. Only DBSession
 * converts to an app object: ToSession copies id, name and description and turns the date text
 * into ticks.
 */
using System;
using Evleren.Ardent.Data;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBSession : IDBDataType
    {
        public string session;
        public string campaign;
        public string date;
        public string sessionname;
        public string sessiondescription;
        public int sessionnumber;
        public bool isactive;
        public bool containssubscriptionassets;
        
        public string TableName()
        {
            return "sessionisincampaign";
        }
        
        public Session ToSession()
        {
            // DateTime.Parse uses the current culture and throws on a null or unparseable date.
            // Ticks counts 100-nanosecond intervals from the start of year 1. campaign,
            // sessionnumber, isactive and containssubscriptionassets are not copied.
            return new Session()
            {
                sessionID = session,
                sessionName = sessionname,
                sessionDescription = sessiondescription,
                timeCreated = DateTime.Parse(date).Ticks
            };
        }
    }

    [Serializable]
    public class DBSessionRunDate : IDBDataType
    {
        public string date;
        public string session;
        public string campaign;

        public string TableName()
        {
            return "sessionisincampaignwasrunondate";
        }
    }

    [Serializable]
    public class DBSessionCharacterWithVisibleState : IDBDataType
    {
        public string campaign;
        public string encounter;
        public string session;
        public string stateid;
        public string character;
        
        public string TableName()
        {
            return "statesforcharacter";
        }
    }
    
    /// <summary>
    /// Ambience name and its parameters string for one character in a session.
    /// </summary>
    [Serializable]
    public class DBAmbienceState : IDBDataType
    {
        public string campaign;
        public string session;
        public string character;
        public string ambience;
        public string parameters;
        
        public string TableName()
        {
            return "ambienceforcharacter";
        }
    }
}
