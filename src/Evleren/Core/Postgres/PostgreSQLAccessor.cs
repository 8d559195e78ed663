using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

using Newtonsoft.Json;

using UnityEngine;
using UnityEngine.Networking;

using Wellatec.Core.UI.ViewModels;

using Wellatec.Core.Analytics.DataTypes;

using Evleren.Core.Utils;
using UnityEngine.Scripting;
using BugsnagUnity;

namespace Evleren.Core.Postgres
{
public class PostgreSQLAccessor : MonoBehaviour
{
    static public PostgreSQLAccessor Instance;

    /// <summary>
    /// Definitely a temporary hard-coded URI for accessing the database. 3 Total, one for accessing staging, one for accessing user data (via RLS), and one for development.
    /// </summary>
    [SerializeField] string m_developmentBaseURI = string.Empty;       /// <summary> Hardcoded URI for Development API endpoint. </summary>
    [SerializeField] string m_productionBaseURI = string.Empty;        /// <summary> Hardcoded URI for Production API endpoint. </summary>   

    public TargetDatabase databaseTarget { get { return m_databaseTarget; } }
    [SerializeField][Header("Database Targetting")] TargetDatabase m_databaseTarget = TargetDatabase.e_development; // Temporarily serialized for testing.
    
    [SerializeField][Header("Database Port Targetting")] string m_stagingAccessPort = string.Empty;     /// <summary> Hardcoded port for Staging API endpoint. </summary>
    [SerializeField] string m_userAccessPort = string.Empty;                                            /// <summary> Hardcoded port for User API endpoint. </summary>

    [Space][SerializeField] string m_analyticsURI = string.Empty;

    Newtonsoft.Json.JsonSerializerSettings m_serializeSetting;

    /// <summary>
    /// Targetting Destinations for any JSON functions that use the URI. This is meant to function with the hard coded URI variables from the inspector.
    /// </summary>
    public enum TargetDatabase { e_development = 0, e_staging, e_production };

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(this);
        }
        else Instance = this;

        m_serializeSetting = new Newtonsoft.Json.JsonSerializerSettings();
        m_serializeSetting.NullValueHandling = NullValueHandling.Ignore;
    }

    /// <summary>
    /// Set the Database target for any requests.
    /// </summary>
    public void SetDatabaseTarget(TargetDatabase _target) { m_databaseTarget = _target; }

    /// <summary>
    /// Returns the Base URI for the current database target. This does not utilize any Type checking for the data, and only returns the "header" to build off of, i.e. "http://localhost:420/". (Note: Has optional returnWithoutPort bool argument).
    /// </summary>
    public string GetBaseURI(IDBDataType _dBDataType = null, bool _returnWithoutPort = false)
    {
        string URI = string.Empty;
        switch (m_databaseTarget)
        {
            // Development and production both use the user access port; only staging uses the
            // staging access port.
            case TargetDatabase.e_development: URI = m_developmentBaseURI + ":" + (_returnWithoutPort ? "" : m_userAccessPort); break;
            // Staging reuses the development host and differs only by port, so a staging target
            // never reaches the production host.
            case TargetDatabase.e_staging: URI = m_developmentBaseURI + ":" + (_returnWithoutPort ? "" : m_stagingAccessPort); break;
            case TargetDatabase.e_production: URI = m_productionBaseURI + ":" + (_returnWithoutPort ? "" : m_userAccessPort); break;
        }
        
        if(_returnWithoutPort) return URI;

        if(_dBDataType == null) return URI += "/";
        else return URI += "/" + _dBDataType.TableName();
    }
    public string GetBaseURI(bool _returnWithoutPort) { return GetBaseURI(null, _returnWithoutPort); }
    public string GetBaseURI<T>() where T : IDBDataType { IDBDataType dbDataType = (IDBDataType)System.Activator.CreateInstance(typeof(T)); return GetBaseURI(dbDataType); }

    public string GetBaseAnalyticsURI<T>() where T : IARAnalyticsDataType { IARAnalyticsDataType dbDataType = (IARAnalyticsDataType)System.Activator.CreateInstance(typeof(T)); return m_analyticsURI + "/" + dbDataType.TableName(); }

    /// <summary>
    /// Internal Database Fetch Function that returns the raw JSON response, or null on failure.
    /// </summary>
    async Task<string> GetRequestDataBase(string _uri)
    {
        // The URI must carry an explicit four-digit port and at least one path segment, so a
        // port-less base from GetBaseURI(true) is rejected and this returns null without sending
        // anything.
        if (!Regex.IsMatch(_uri, @"https?:\/\/[a-zA-Z0-9.]+:\d\d\d\d(\/\w+)+(\?\w+=\w+[\w=.&|]*)?")) return null;
        UnityWebRequest request = UnityWebRequest.Get(_uri);

        await request.SendWebRequest();

        string jsonResponseData = request.downloadHandler.text;
        if(RequestResponseHandler(request, string.Empty, "Get Request")) return jsonResponseData;

        return null;
    }

    /// <summary>
    /// Public Database Fetch Function that uses a generic deserializer to deserialize the data back into the request method.
    /// </summary>
    public async Task<T> GetRequestData<T>(string _uri)
    {
        string responseJSON = await GetRequestDataBase(_uri);
        
        T deserializedList = (T)Activator.CreateInstance (typeof(T));
        // An empty or failed response returns null, not the empty instance created just above, so
        // callers must null-check even for list types.
        if (string.IsNullOrEmpty(responseJSON)) return default;
        string[] splitJSONArray = CoreFileIO.SplitJSONArray(responseJSON);

        if (typeof(System.Collections.IList).IsAssignableFrom(typeof(T)))
        {
            // For list types, T must be generic, because its first generic argument is the element
            // type each split JSON item is deserialized into.
            Type t = typeof(T).GetGenericArguments()[0];
            foreach (var item in splitJSONArray)
            {
                // Null-valued JSON fields are skipped by the serializer settings, so fields
                // missing from the response keep their default values.
                dynamic d = Newtonsoft.Json.JsonConvert.DeserializeObject(item, t, m_serializeSetting);
                (deserializedList as dynamic).Add(d);
            }
            return deserializedList;
        }
        else if (splitJSONArray.Length > 0) return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(splitJSONArray[0], m_serializeSetting);

        return default;
    }

    /// <summary>
    /// Internal Database Post Function that sends the JSON data and returns whether the request succeeded.
    /// </summary>
    async Task<bool> PostRequestDataBase(string _uri, string _jsonData)
    {
        // Posts use the same URI check as reads; on a mismatch this returns false with no popup or
        // error report.
        if (!Regex.IsMatch(_uri, @"https?:\/\/[a-zA-Z0-9.]+:\d\d\d\d(\/\w+)+(\?\w+=\w+[\w=.&|]*)?")) return false;
        UnityWebRequest request = WebRequestUtils.JSONPostRequest(_uri, _jsonData);

        await request.SendWebRequest();
        return RequestResponseHandler(request, _jsonData, "Post Request");
    }

    /// <summary>
    /// Public Database Post Bulk (list) Function that serializes the data into a JSON array and sends it.
    /// </summary>
    public async Task PostRequestData<T>(string _uri, Action _callBack, List<T> _sendData)
    {
        // The callback runs after the request whether or not it succeeded; the bulk overload gives
        // no result to check.
        string jsonArray = Evleren.Core.Utils.CoreFileIO.CreateJSONArray(_sendData);
        await PostRequestDataBase(_uri, jsonArray);
        _callBack?.Invoke();
    }

    /// <summary>
    /// Public Database Post Single Function that serializes the data and sends it.
    /// </summary>
    public async Task<bool> PostRequestData<T>(string _uri, Action _callBack, T _sendData)
    {
        string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(_sendData);
        bool result = await PostRequestDataBase(_uri, jsonData);

        _callBack?.Invoke();
        return result;
    }

    /// <summary>
    /// Public Database Post Single Function with Result Bool as Callback. The request is only sent when a callback is given.
    /// </summary>
    public async Task PostRequestDataWithResult<T>(string _uri, Action<bool> _callBack, T _sendData)
    {
        string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(_sendData);

        // With a null callback nothing is sent at all, since the request only starts inside this
        // branch.
        if (_callBack != null)
        {
            _callBack.Invoke(await PostRequestDataBase(_uri, jsonData));
        }
    }


    /// <summary>
    /// Analytics posts go through the same URI check, so the analytics URI must also include a
    /// four-digit port.
    /// </summary>
    public async Task<bool> PostAnalyticsData<T>(T _sendData) where T : IARAnalyticsDataType
    {
        var uri = GetBaseAnalyticsURI<T>();
        string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(_sendData);
        return await PostRequestDataBase(uri, jsonData);
    }


    /// <summary>
    /// Internal Database Patch Function that sends the JSON data.
    /// </summary>
    async Task PatchRequestDataBase(string _uri, string _jsonData)
    {
        // Unlike get, post and delete, patch runs no URI check before sending.
        UnityWebRequest request = WebRequestUtils.JSONPatchRequest(_uri, _jsonData);

        await request.SendWebRequest();
        RequestResponseHandler(request, _jsonData, "Patch Request");
    }

    /// <summary>
    /// Public Database Patch Bulk (list) Function that serializes the data into a JSON array and sends it.
    /// </summary>
    public async Task PatchRequestData<T>(string _uri, Action _callBack, List<T> _sendData)
    {
        string jsonArray = Evleren.Core.Utils.CoreFileIO.CreateJSONArray(_sendData);
        await PatchRequestDataBase(_uri, jsonArray);
        _callBack?.Invoke();
    }

    /// <summary>
    /// Public Database Patch Single Function that serializes the data and sends it.
    /// </summary>
    public async Task PatchRequestData<T>(string _uri, Action _callBack, T _sendData)
    {
        string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(_sendData);
        await PatchRequestDataBase(_uri, jsonData);
        _callBack?.Invoke();
    }

    /// <summary>
    /// Internal Database Delete Function that requires a where clause in the URI before sending.
    /// </summary>
    async Task DeleteRequestDataBase(string _uri, string _jsonData)
    {
        // Deletes require a query filter such as "?campaign=eq.x", optionally in parentheses with
        // commas, so a bare table URI cannot send an unfiltered delete.
        if (!Regex.IsMatch(_uri, @"https?:\/\/[a-zA-Z0-9.]+:\d\d\d\d(\/\w+)+(\?\w+=\(?\w+[\w=.&|,\s]*\)?){1}")) 
        {
            Debug.LogError("URI does not contain a where '?{columnName}={columnValue}'");
            return;
        }

        // An empty body is sent as "{}" rather than no body.
        if (string.IsNullOrEmpty(_jsonData)) _jsonData = "{}";

        UnityWebRequest request = WebRequestUtils.JSONDeleteRequest(_uri, _jsonData);

        await request.SendWebRequest();
        RequestResponseHandler(request, _jsonData, "Delete Request");
    }

    /// <summary>
    /// Public Database Delete Bulk (list) Function that serializes the data into a JSON array and sends it.
    /// </summary>
    public async Task DeleteRequestData<T>(string _uri, Action _callBack, List<T> _sendData)
    {
        string jsonArray = Evleren.Core.Utils.CoreFileIO.CreateJSONArray(_sendData);
        await DeleteRequestDataBase(_uri, jsonArray);
        _callBack?.Invoke();
    }

    /// <summary>
    /// Public Database Delete Single Function that serializes the data and sends it.
    /// </summary>
    public async Task DeleteRequestData<T>(string _uri, Action _callBack, T _sendData)
    {
        string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(_sendData);
        await DeleteRequestDataBase(_uri, jsonData);
        _callBack?.Invoke();
    }

    /// <summary>
    /// Public Database Delete Function without any body data.
    /// </summary>
    public async Task DeleteRequestData<T>(string _uri, Action _callBack)
    {
        await DeleteRequestDataBase(_uri, string.Empty);
        _callBack?.Invoke();
    }

    public async Task<string> CallDatabaseFunction(string _uri, string _jsonData)
    {
        // Function calls must target the "/rpc/<name>" path on a four-digit port; otherwise this
        // returns null without sending.
        if (!Regex.IsMatch(_uri, @"https?:\/\/[a-zA-Z0-9.]+:\d\d\d\d/rpc/\w+")) return null;

        UnityWebRequest request = WebRequestUtils.JSONPostRequest(_uri, _jsonData, false);
        await request.SendWebRequest();
        // The body text is read before the handler disposes the request; after that the download
        // handler cannot be read.
        string jsonResponseData = request.downloadHandler.text;
        RequestResponseHandler(request, _jsonData, "Database Function");
        // The response text is returned even when the status was an error, so callers receive the
        // error body rather than null.
        return jsonResponseData;
    }

    public async Task CallDatabaseFunction(string _uri, string _jsonData, Action<string> _callBack)
    {
        var data = await CallDatabaseFunction(_uri, _jsonData);
        _callBack?.Invoke(data);
    }

    public async Task CallDatabaseFunction<T>(string _uri, string _jsonData, Action<List<T>> _callback, bool _ignoreNoMatches = false)
    {
        var data = await CallDatabaseFunction(_uri, _jsonData);
        // Each "{...}" match on one line is taken as one item; with a greedy match, several
        // objects on one line become a single match.
        var arrayItems = Regex.Matches(data ?? string.Empty, @"{.*}");
        List<T> deserializedList = new List<T>();
        // Zero matches logs an error unless suppressed, and the callback still runs with an empty
        // list either way.
        if (arrayItems.Count == 0 && !_ignoreNoMatches) Debug.LogError("PostgreSQLAccessor: Database Function did not return any results! URI: " + _uri);
        else for (int i = 0; i < arrayItems.Count; i++) deserializedList.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<T>(arrayItems[i].Value, m_serializeSetting));
        _callback?.Invoke(deserializedList);
    }

    /// <summary>
    /// This shows popups, logs and reports on failure, and always disposes the request, so callers
    /// must read any response data before calling it.
    /// </summary>
    bool RequestResponseHandler(UnityWebRequest _request, string _jsonData, string requestType)
    {
        bool result = true;

        // Error text always has a JSON payload to show; an empty body is replaced by a placeholder
        // object.
        if (string.IsNullOrEmpty(_jsonData)) _jsonData = "[{ \"Response\" : \"No Associated JSON Data\"}]";

        // Any status of 300 or above counts as failure, redirects included.
        if (_request.responseCode >= 300)
        {
            DialogueBoxVM dialogueBoxVM = InterfaceFactory.Instance.CreateDialogueBox();
            // Developers and testers see the status, URI and payload; other users get only a
            // generic message.
            if(AppManager.Instance.isDev || AppManager.Instance.isTester)
                dialogueBoxVM.SetupAsErrorPopup(
                    string.Format("{0}: {1}", _request.responseCode, _request.error),
                    string.Format("{0} That Failed: {1}\n JSON That Failed: {2}", requestType, _request.uri, _jsonData),
                    null,
                    "");
            else dialogueBoxVM.SetupAsErrorPopup
                (
                    "Something Went Wrong",
                    "Something went wrong while accessing our database.\n If problems persist, please contact us at support@tabletop-help.example",
                    null,
                    ""
                );

            Debug.Log(string.Format("{0}: {1}\n {2} That Failed: {3}\n JSON That Failed: {4}", _request.responseCode, _request.error, requestType, _request.uri, _jsonData));
            Debug.Log("PostgreSQLAccessor: Failed request response: " + _request.downloadHandler.text);
            // The report includes the request payload and the server response body.
            BugsnagUnity.Bugsnag.Notify(new Exception(string.Format("{0}: {1}\n {2} That Failed: {3}\n JSON That Failed: {4}\n Failed request response: {5}", _request.responseCode, _request.error, requestType, _request.uri, _jsonData, _request.downloadHandler.text)));

            result = false;
        }
        // This is checked separately from the status code, so a request failing both ways raises
        // two popups and two reports.
        if (_request.isNetworkError)
        {
            Debug.LogWarning("PostgreSQLAccessor: Something went wrong with the network, and returned error: " + _request.error);
            BugsnagUnity.Bugsnag.Notify(new Exception("PostgreSQLAccessor: Something went wrong with the network, and returned error: " + _request.error));
            InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup("Something went wrong", "Ardent encountered a network error and could not continue. Please check your internet connection and try again.", null, "");
            result = false;
        }

        _request.Dispose();
        return result;
    }
}

namespace Datatypes
{
    /// <summary>
    /// These record fields are named in lowercase to match the column names of the table named in
    /// TableName(), since they are serialized by name.
    /// </summary>
    [Serializable]
    public class DBAsset : IDBDataType
    {
        public string asset;
        public string modeltype;
        public string TableName() { return "asset"; }
    }
    [Serializable]
    public class DBAssetIsComponentOfProduct : IDBDataType
    {
        public string asset;
        public string product;
        public string TableName() { return "assetiscomponentofproduct"; }
    }
    [Serializable]
    public class DBProductAsset : IDBDataType
    {
        public string product;
        public string asset;
        public string modeltype;
        public string TableName() { return "productasset"; }
    }
}

namespace Datatypes
{
    [Serializable]
    public class DBCampaign : IDBDataType
    {
        public string campaign;
        public string campaignname;
        public string campaigntype;
        public string date;
        public string description;
        public string party;

        public string TableName() { return "campaign"; }
    }
    [Serializable]
    public class DBCampaignAttributeTag : IDBDataType
    {
        public string campaign;
        public string tagname;
        public string tagvalue;

        public string TableName() { return "campaignhasattributetagnamewithtagvalue"; }
    }
    [Serializable]
    public class DBCampaignShortCode : IDBDataType
    {
        /// <summary>
        /// The connection code is an int, so it is always serialized with a value, 0 by default,
        /// and the null-skipping settings never leave it out.
        /// </summary>
        public int connectioncode;
        public string campaign; // Linked to campaign name;
        public string creationdate;

        public string TableName() { return "campaignlinkstoconnectioncode";}
    }
    [Serializable]
    public class DBSpectatorShortCode : IDBDataType
    {
        public int connectioncode;
        public string campaign; // Linked to campaign name;
        public string session; // Linked to campaigns session name;
        public string creationdate;
        public string TableName() { return "sessionstreamcode"; }
    }
    [Serializable]
    public class DBMiniatureCampaign : IDBDataType
    {
        public int connectioncode;
        public string campaign; // Linked to campaign name;
        public string session; // Linked to campaigns session name;
        public string creationdate;

        public string sessionname;
        public string sessiondescription;
        public string[] previewimages;

        public string TableName() { return "miniaturecampaigns"; }
    }

    [Serializable]
    public class DBRecentlyRunCampaignData : IDBDataType
    {
        public string user;
        public string character;
        public string charactername;
        public string product;
        public string healthstate;
        public string campaign;
        public string campaignname;
        public string session;
        public string sessionname;
        public string date;
        public string campaigndescription;

        public string TableName() { return "recentlyruncampaigndata";}
    }
}
}
