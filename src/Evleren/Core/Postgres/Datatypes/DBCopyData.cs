using System;

namespace Evleren.Core.Postgres.Datatypes
{
    /// <summary>
    /// Arguments of the copysession function, sent as JSON.
    /// </summary>
    [Serializable]
    public class DBCopySession
    {
        public string oldcampaignid;
        public string oldsessionid;
        public string userid;
    }

    /// <summary>
    /// Arguments of the copycampaign function, sent as JSON.
    /// </summary>
    [Serializable]
    public class DBCopyCampaign
    {
        public string oldcampaignid;
        public string userid;
    }

    /// <summary>
    /// Arguments of the copyencounter function, sent as JSON.
    /// </summary>
    [Serializable]
    public class DBCopyEncounter
    {
        public string oldcampaignid;
        public string oldencounterid;
        public string userid;
    }
}
