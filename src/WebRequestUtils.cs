using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System;
using UnityEngine.Networking;

/// <summary>
/// Class that holds generic and global uage for webrequests
/// </summary>
public static class WebRequestUtils
{
    #region JSON Web Request

    /// <summary>
    /// When _parseJsonData is true, the body is rewritten by JSONRequestParser before it is
    /// encoded.
    /// </summary>
    private static UnityWebRequest JSONBaseRequest(string _url, string _jsonData, string _requestType, bool _parseJsonData)
    {
        if (_parseJsonData)
        {
            _jsonData = JSONRequestParser(_jsonData);
        }

        var request = new UnityWebRequest(_url, _requestType);
        // GetBytes never writes a byte order mark, so the body starts with the JSON itself. The
        // second flag makes invalid surrogates throw instead of being replaced.
        UTF8Encoding encoding = new UTF8Encoding(true, true);
        byte[] bodyRaw = encoding.GetBytes(_jsonData);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.uploadHandler.contentType = "application/json";

        return request;
    }

    /// <summary>
    /// Creates a post request with JSON header and Request
    /// </summary>
    /// <param name="_url">The url we're going to send the request too</param>
    /// <param name="_jsonData">The data we're sending to the request</param>
    /// <returns>The UnityWebRequest</returns>
    public static UnityWebRequest JSONPostRequest(string _url, string _jsonData, bool _parseJsonData = true)
    {
        return JSONBaseRequest(_url, _jsonData, UnityWebRequest.kHttpVerbPOST, _parseJsonData);
    }

    /// <summary>
    /// Creates a put request with JSON header and Request
    /// </summary>
    /// <param name="_url">The url we're going to send the request too</param>
    /// <param name="_jsonData">The data we're sending to the request</param>
    /// <returns>The UnityWebRequest</returns>
    public static UnityWebRequest JSONPutRequest(string _url, string _jsonData, bool _parseJsonData = true)
    {
        return JSONBaseRequest(_url, _jsonData, UnityWebRequest.kHttpVerbPUT, _parseJsonData);
    }

    /// <summary>
    /// Creates a Patch request with JSON header and Request
    /// </summary>
    /// <param name="_url">The url we're going to send the request too</param>
    /// <param name="_jsonData">The data we're sending to the request</param>
    /// <returns>The UnityWebRequest</returns>
    public static UnityWebRequest JSONPatchRequest(string _url, string _jsonData, bool _parseJsonData = true)
    {
        // UnityWebRequest has no PATCH verb constant, so the method name is passed as text.
        return JSONBaseRequest(_url, _jsonData, "PATCH", _parseJsonData);
    }

    /// <summary>
    /// Creates a Delete request with JSON header and Request
    /// </summary>
    /// <param name="_url">The url we're going to send the request too</param>
    /// <param name="_jsonData">The data we're sending to the request</param>
    /// <returns>The UnityWebRequest</returns>
    public static UnityWebRequest JSONDeleteRequest(string _url, string _jsonData, bool _parseJsonData = true)
    {
        return JSONBaseRequest(_url, _jsonData, UnityWebRequest.kHttpVerbDELETE, _parseJsonData);
    }

    /// <summary>
    /// The input must be a flat object or an array of flat objects sharing the same keys, since
    /// values are taken as the raw text between keys.
    /// </summary>
    private static string JSONRequestParser(string _jsonData)
    {
        if (string.IsNullOrEmpty(_jsonData) || _jsonData == "{}")
        {
            // The empty case returns an array, while a single parsed object is returned unwrapped.
            return "[{}]";
        }

        Dictionary<string, List<string>> JSONParameters = new Dictionary<string, List<string>>();

        // The split happens at each "key": that starts the text or follows ",", ",{" or "[{".
        // After cleanup, {"a":1,"b":""} gives the values 1 and "".
        string[] dataValues = Regex.Split(_jsonData, "(?<=,|(,{)|(\\[{)|(^{))\"\\w+\":");
        List<string> parsedData = new List<string>();

        foreach (var data in dataValues)
        {
            string modifiedData = data.Replace("[{", "").Replace("}]", "").Replace("},{", "").Trim(new char[] { ',', '}', '{' });
            if (!string.IsNullOrWhiteSpace(modifiedData))
            {
                parsedData.Add(modifiedData);
            }
        }

        var paramMatches = Regex.Matches(_jsonData, "(?<=,|(,{)|(\\[{)|(^{))\"\\w+\":");
        for (int i = 0; i < paramMatches.Count; i++)
        {
            if (!JSONParameters.ContainsKey(paramMatches[i].Value))
            {
                JSONParameters.Add(paramMatches[i].Value, new List<string>());
            }

            // The i-th key match is paired with the i-th value, so keys and values must come out
            // in equal numbers.
            JSONParameters[paramMatches[i].Value].Add(parsedData[i]);
        }

        // Input with no key, such as an empty list, is sent as the empty case above.
        if (JSONParameters.Count == 0) return "[{}]";

        StringBuilder result = new StringBuilder();
        // Each key is assumed to appear once per object: 6 values over 3 keys gives 2 objects.
        int listCount = parsedData.Count / JSONParameters.Count;
        for (int i = 0; i < listCount; i++)
        {
            result.Append("{");
            foreach (var key in JSONParameters.Keys)
            {
                // An empty value becomes null (also when it is "" in every object, so a cleared text is
                // saved cleared). [{"a":1,"b":""},{"a":2,"b":"x"}] becomes [{"a": 1,"b":
                // null},{"a": 2,"b": "x"}].
                {
                    string value = JSONParameters[key][i] == @"""""" ? "null" : JSONParameters[key][i];
                    result.Append($"{key} {value},");
                }
            }
            // This drops the comma after the last pair.
            result.Remove(result.Length - 1, 1);
            result.Append("},");
        }

        string returnString = result.ToString().Trim(',');

        // Only more than one object is wrapped in [ ], so a one-element array comes back as a bare
        // object.
        if (listCount > 1)
        {
            returnString = $"[{returnString}]";
        }

        return returnString;
    }

    #endregion
}
