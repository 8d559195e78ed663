/*
 * User row plus several user relation rows (campaign role, group role, invites, friendships and
 * login codes), each with a fixed table name. DBUser adds a subscription type fallback and value
 * equality across all its fields, hashed by user id alone.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBUser : IDBDataType
    {
        public string user;
        public string accounttype;
        public string subscriptionperiod;
        public string subscriptionstatus;
        public string subscriptiontype;
        public string subscriptiontier;
        public string visibleaccountname;
        public string email;
        public string messagingpublickey;
        /// <summary>
        /// wallet is the only integer column of the user row.
        /// </summary>
        public int wallet;

        public string TableName()
        {
            // Returned with a capital letter, unlike every other table name in these types.
            return "User";
        }

        /// <summary>
        /// Returns subscriptiontype when it is set; otherwise it maps the status code. For example,
        /// "2" gives "GM", and null or any code other than "1", "2" or "3" gives "None".
        /// </summary>
        public string SubscriptionType()
        {
            if (string.IsNullOrEmpty(subscriptiontype))
            {
                switch (subscriptionstatus)
                {
                    case "1":
                        return "Player";
                    case "2":
                        return "GM";
                    case "3":
                        return "GMParty";
                    default:
                        return "None";
                }
            }

            return subscriptiontype;
        }

        /// <summary>Rows are equal when every column is.</summary>
        public override bool Equals(object _other)
        {
            return _other is DBUser other && user == other.user && accounttype == other.accounttype && subscriptionperiod == other.subscriptionperiod
                && subscriptionstatus == other.subscriptionstatus && subscriptiontype == other.subscriptiontype && subscriptiontier == other.subscriptiontier
                && visibleaccountname == other.visibleaccountname && email == other.email && messagingpublickey == other.messagingpublickey && wallet == other.wallet;
        }

        /// <summary>
        /// Hashes only the user id, with null treated as the empty string. Rows that are equal
        /// under Equals share a user id, so they always hash alike, while rows that differ only in
        /// other columns may collide.
        /// </summary>
        public override int GetHashCode()
        {
            return (user ?? string.Empty).GetHashCode();
        }
    }

    /// <summary>
    /// Role and character a user holds within a campaign.
    /// </summary>
    [Serializable]
    public class DBUserCampaignRole : IDBDataType
    {
        public string campaign;
        public string user;
        public string role;
        public string character;
        
        public string TableName()
        {
            return "campaignuser";
        }
    }

    [Serializable]
    public class DBUserGroupRole : IDBDataType
    {
        public string groupname;
        public string role;
        public string user;

        public string TableName()
        {
            return "userinagrouphasarole";
        }
    }

    [Serializable]
    public class DBUserCampaignInvite : IDBDataType
    {
        public string campaign;
        public string user1;
        public string user2;

        public string TableName()
        {
            return "userinvitesusertocampaign";
        }
    }
    
    [Serializable]
    public class DBUserGroupInvite : IDBDataType
    {
        public string groupname;
        public string user1;
        public string user2;

        public string TableName()
        {
            return "userinvitesusertogroup";
        }
    }

    /// <summary>
    /// One friendship link between two user ids.
    /// </summary>
    [Serializable]
    public class DBUserFriend : IDBDataType
    {
        public string user1;
        public string user2;

        public string TableName()
        {
            return "userisfriendofuser";
        }
    }

    [Serializable]
    public class DBCreationKitLoginCode : IDBDataType
    {
        /// <summary>
        /// The login code and its datetime are both kept as strings.
        /// </summary>
        public string user;
        public string logincode;
        public string datetime;

        public string TableName()
        {
            return "usergenerateslogincodeatdatetime";
        }
    }
}
