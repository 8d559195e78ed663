/*
 * Sends contact requests to a remote contact service over HTTP routes built on
 * PostgreSQLAccessor.Instance.GetBaseURI(true), with the service's own path carried in the query
 * string. Searching, creating, renaming, segment adds and do-not-contact all go through
 * UnityWebRequest. The contact ID that later calls need is pulled out of raw JSON response text by
 * ExtractContactID. So the segment overload of CreateMauticContact and AddToDoNotContact each
 * chain a first request, the ID extraction and a second request. Methods that return the request
 * leave disposal to the caller.
 */
using Evleren.Core.Postgres;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine.Networking;

public static class MauticAccessor
{
    public static async Task<string> SearchForMauticContact(string _email)
    {
        // The email is URL-escaped so characters such as + or @ reach the search filter as given;
        // the response body is returned as raw text, not parsed.
        UnityWebRequest request = UnityWebRequest.Get(PostgreSQLAccessor.Instance.GetBaseURI(true) + "8200/get/?contacts?search=email:" + UnityWebRequest.EscapeURL(_email));
        await request.SendWebRequest();

        string result = request.downloadHandler.text;
        // The text is copied into a string before Dispose releases the request and its download
        // handler.
        request.Dispose();
        return result;
    }

    public static string ExtractContactID(string _mauticContact)
    {
        // Takes the digits of an "id" field only when the next field, after a comma and optional
        // whitespace, is "points"; for example "id": 42,\n "points" yields "42", and no such pair
        // yields an empty string.
        return Regex.Match(_mauticContact, "(?<=\"id\": ?)\\d*(?=,[\\r\\s]*\"points\"[.]*)").Value;
    }

    public static Task<UnityWebRequest> UpdateMauticContactName(string _mauticID, string _newAccountName)
    {
        // JsonConvert.ToString quotes and escapes the name, so a name containing quotes or
        // backslashes still forms valid JSON; the caller must Dispose the returned request.
        return PatchRequestToMautic("contacts/" + _mauticID + "/edit", "{\"firstname\": " + JsonConvert.ToString(_newAccountName) + "}");
    }

    public static Task<UnityWebRequest> CreateMauticContact(string _email, string _accountName)
    {
        // Both values are escaped the same way; the response text describes the new contact, which
        // the segment overload parses for its ID.
        return PostRequestToMautic("contacts/new", "{\"firstname\": " + JsonConvert.ToString(_accountName) + ", \"email\": " + JsonConvert.ToString(_email) + "}");
    }

    public static async Task CreateMauticContact(string _email, string _accountName, string _segmentID)
    {
        UnityWebRequest createContactRequest = await CreateMauticContact(_email, _accountName);
        // The segment call has to wait for the create call, because the new contact's ID exists
        // only in that response text.
        UnityWebRequest addToSegmentRequest = await AddContactToSegment(ExtractContactID(createContactRequest.downloadHandler.text), _segmentID);

        createContactRequest.Dispose();
        addToSegmentRequest.Dispose();
    }

    public static Task<UnityWebRequest> AddContactToSegment(string _contactID, string _segmentID)
    {
        // Posts with no body, since the contact and segment IDs are carried in the route.
        return PostRequestToMautic("segments/" + _segmentID + "/contact/" + _contactID + "/add", null);
    }

    public static async Task AddToDoNotContact(string _email)
    {
        // If the search finds no matching contact, the ID is an empty string and the route is
        // built with it as is.
        string contactID = ExtractContactID(await SearchForMauticContact(_email));
        UnityWebRequest request = await PostRequestToMautic("contacts/" + contactID + "/dnc/email/add", null);
        request.Dispose();
    }

    private static async Task<UnityWebRequest> PostRequestToMautic(string _uri, string _jsonData = null)
    {
        // The request is returned after it completes and is not disposed, so callers can read
        // downloadHandler.text and must Dispose it themselves.
        UnityWebRequest request = WebRequestUtils.JSONPostRequest(PostgreSQLAccessor.Instance.GetBaseURI(true) + "8200/post/?" + _uri, _jsonData, true);
        await request.SendWebRequest();
        return request;
    }

    private static async Task<UnityWebRequest> PatchRequestToMautic(string _uri, string _jsonData)
    {
        // Same ownership rule as PostRequestToMautic: the completed request goes back to the
        // caller to read and dispose.
        UnityWebRequest request = WebRequestUtils.JSONPatchRequest(PostgreSQLAccessor.Instance.GetBaseURI(true) + "8200/patch/?" + _uri, _jsonData, true);
        await request.SendWebRequest();
        return request;
    }
}
