/*
 * Serializable record linking a user to an announcement at a time point, stored in the table
 * TableName returns.
 */
using UnityEngine;

[System.Serializable]
public class DBAnnouncementsSeenByUser: IDBDataType
{
    public int announcement;
    public string pointintime;
    public string user;

    public string TableName()
    {
        return "announcementseenbyuseronpointintime";
    }
}
