/*
 * Defines one row type for each analytics event: a serializable class of public string fields plus
 * a TableName method that names the table the row belongs to. A serializer writes only fields, not
 * methods, so the table name is not part of the row's data. Renaming a field changes the key it is
 * sent under, and changing a TableName string sends that event to a different table. All fields
 * are strings, so dates, flags and identifiers go out as whatever text is set on them. Event types
 * with no fields serialize as an empty object.
 */
using System;

namespace Wellatec.Core.Analytics.DataTypes
{
    /// <summary>
    /// Analytics event rows filled by AnalyticsAccessor. Fields are lowercase to match the columns
    /// of the table named in TableName(), since they are serialized by name.
    /// </summary>
    [Serializable]
    public class DBButtonPressEvent : IARAnalyticsDataType
    {
        public string buttonmethod;
        public string buttonviewmodel;
        public string buttonlabel;
        /// <summary>
        /// The returned name has to match the target table exactly. Because this is a method, it is
        /// never serialized, so the row holds only the three button fields.
        /// </summary>
        public string TableName() { return "buttonpressevent"; }
    }

    [Serializable]
    public class DBEmptySpacePressEvent : IARAnalyticsDataType
    {
        /// <summary>
        /// With no fields, a row of this type serializes as an empty object. The table it is sent
        /// to is then the event's only information.
        /// </summary>
        public string TableName() { return "emptyspacepressevent"; }
    }

    [Serializable]
    public class DBAccountCreatedEvent : IARAnalyticsDataType
    {
        public string firebaseid;
        public string email;
        public string displayname;
        public string loginsource;
        /// <summary>
        /// This date is a string, so it reaches the column in whatever format the code filling it
        /// writes. It is the only field that sets these rows apart from DBUserLoggedInEvent, apart
        /// from the table name.
        /// </summary>
        public string datecreated;
        public string TableName() { return "accountcreatedevent"; }
    }

    [Serializable]
    public class DBUserLoggedInEvent : IARAnalyticsDataType
    {
        public string firebaseid;
        public string email;
        public string displayname;
        public string loginsource;
        public string TableName() { return "userloggedinevent"; }
    }

    [Serializable]
    public class DBUserFirstLoginEvent : IARAnalyticsDataType
    {
        public string firebaseid;
        public string email;
        public string displayname;
        /// <summary>
        /// Like datecreated above, this is a string, so no date format is enforced by the type.
        /// </summary>
        public string dateloggedin;
        public string TableName() { return "userfirstloginevent"; }
    }

    [Serializable]
    public class DBJoinedCampaignEvent : IARAnalyticsDataType
    {
        public string campaignid;
        public string campaignjoincode;
        public string TableName() { return "joinedcampaignevent"; }
    }

    [Serializable]
    public class DBLoadedSessionPlayerEvent : IARAnalyticsDataType
    {
        public string sessionid;
        public string sessionname;
        public string TableName() { return "loadedsessionplayerevent"; }
    }

    [Serializable]
    public class DBLoadedSessionGMEvent : IARAnalyticsDataType
    {
        public string sessionid;
        public string sessionname;
        /// <summary>
        /// Creation time is sent as text, not as a DateTime. Its format is therefore set entirely
        /// by whoever fills the row.
        /// </summary>
        public string sessioncreationtime;
        /// <summary>
        /// This flag is kept as text rather than a bool, so it is sent as whatever string is set
        /// and not as a JSON true or false.
        /// </summary>
        public string containspremiumassets;
        public string TableName() { return "loadedsessiongmevent"; }
    }

    [Serializable]
    public class DBLoadedSessionSpectatorEvent : IARAnalyticsDataType
    {
        public string sessionid;
        public string sessionname;
        public string sessionspectatorcode;
        public string TableName() { return "loadedsessionspectatorevent"; }
    }

    [Serializable]
    public class DBLeftSessionEvent : IARAnalyticsDataType
    {
        public string sessionid;
        public string TableName() { return "leftsessionevent"; }
    }

    [Serializable]
    public class DBCharacterCreatedEvent : IARAnalyticsDataType
    {
        public string charownerid;
        public string charname;
        public string charmodel;
        public string TableName() { return "charactercreatedevent"; }
    }

    [Serializable]
    public class DBCharacterSavedEvent : IARAnalyticsDataType
    {
        public string charownerid;
        public string charname;
        public string charmodel;
        public string charskintone;
        public string TableName() { return "charactersavedevent"; }
    }

    [Serializable]
    public class DBCampaignCopiedEvent : IARAnalyticsDataType
    {
        public string copiedcampaignid;
        public string campaignname;
        public string newcampaignid;
        public string TableName() { return "campaigncopiedevent"; }
    }

    [Serializable]
    public class DBStartTutorialEvent : IARAnalyticsDataType
    {
        public string tutorialname;
        /// <summary>
        /// This is also a flag held as a string, and it is sent as it is written.
        /// </summary>
        public string carouseltutorial;
        public string TableName() { return "starttutorialevent"; }
    }

    [Serializable]
    public class DBTutorialCompletedEvent : IARAnalyticsDataType
    {
        public string tutorialname;
        public string TableName() { return "tutorialcompletedevent"; }
    }

    [Serializable]
    public class DBStoreOpenedEvent : IARAnalyticsDataType
    {
        /// <summary>
        /// Like DBEmptySpacePressEvent, this type has no fields. Only its table records that the
        /// store was opened.
        /// </summary>
        public string TableName() { return "storeopenedevent"; }
    }

    [Serializable]
    public class DBSpentVirtualCurrencyEvent : IARAnalyticsDataType
    {
        public string purchaseditem;
        public string TableName() { return "spentvirtualcurrencyevent"; }
    }

    [Serializable]
    public class DBStoreItemSelectedEvent : IARAnalyticsDataType
    {
        public string selecteditem;
        public string TableName() { return "storeitemselectedevent"; }
    }

    [Serializable]
    public class DBStoreListViewEvent : IARAnalyticsDataType
    {
        public string viewedlist;
        public string TableName() { return "storelistviewevent"; }
    }

    [Serializable]
    public class DBPurchasedSubscriptionEvent : IARAnalyticsDataType
    {
        public string subscription;
        public string TableName() { return "purchasedsubscriptionevent"; }
    }

    [Serializable]
    public class DBPurchasedSparksEvent : IARAnalyticsDataType
    {
        public string sparkspack;
        public string TableName() { return "purchasedsparksevent"; }
    }

    [Serializable]
    public class DBOpenedDynamicLinkEvent : IARAnalyticsDataType
    {
        /// <summary>
        /// The link text is sent exactly as it is set. This field has the same name as the one in
        /// DBOpenedNewsDeepLinkEvent.
        /// </summary>
        public string openedlink;
        public string TableName() { return "openeddynamiclinkevent"; }
    }

    [Serializable]
    public class DBOpenedNewsDeepLinkEvent : IARAnalyticsDataType
    {
        /// <summary>
        /// The field matches DBOpenedDynamicLinkEvent's, so only the table name returned below
        /// tells the two events apart.
        /// </summary>
        public string openedlink;
        public string TableName() { return "openednewsdeeplinkevent"; }
    }
}
