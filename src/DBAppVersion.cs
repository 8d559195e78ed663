/*
 * Serializable app version record with bundle code, status, build type and iOS version, mapped to
 * the appversion table.
 */
using UnityEngine;

[System.Serializable]
public class DBAppVersion : IDBDataType
{
    public string appversion;
    public int appbundlecode;
    public string status;
    public string buildtype;
    public string iosappversion;

    public string TableName()
    {
        return "appversion";
    }
}
