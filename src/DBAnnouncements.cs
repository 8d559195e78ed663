/*
 * Serializable record mapped by TableName to the announcement table, holding one announcement's
 * text, images, deep link and time point.
 */
using UnityEngine;

[System.Serializable]
public class DBAnnouncements : IDBDataType
{
    public int announcement;
    public string pointintime;
    public string title;
    public string body;
    public string[] contentimages;
    public string deeplink;

    public string TableName()
    {
        return "announcement";
    }
}
