/*
 * Row for a recorded moment: a numeric id, plus description, timestamp and screenshot reference as
 * strings, along with session, shared state and user.
 */
using System;
using UnityEngine;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBMoment : IDBDataType
    {
        public int momentid;
        public string descriptiontext;
        public string pointintimetimestamp;
        public string screenshotimgref;
        public string sessionid;
        public string sharedstate;
        public string userid;

        public string TableName()
        {
            return "moment";
        }
    }
}
