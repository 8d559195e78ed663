/*
 * Drives the backend directly over HTTP: the data endpoint, the staging endpoint's rpc functions
 * and the mail endpoint. xUnit builds a new instance for each test, so the constructor empties the
 * database before every test. Send returns the status code and body without throwing on errors,
 * and Count reads a single count from the database to check what a request left behind.
 */
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>The backend stand-in over plain HTTP: the forms no client test (DataTests, the areas' own) reaches.</summary>
[Collection("backend")]
public class BackendTests
{
    private static readonly HttpClient s_client = new HttpClient();

    public BackendTests()
    {
        BackendFixture.ResetDatabase();
    }

    /// <summary>
    /// The body is attached as UTF-8 JSON only when it is given. Any status is returned as an int
    /// alongside the body text.
    /// </summary>
    private static async Task<(int, string)> Send(string _method, string _uri, string _body = null)
    {
        HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(_method), _uri);
        if (_body != null)
        {
            request.Content = new StringContent(_body, Encoding.UTF8, "application/json");
        }
        HttpResponseMessage response = await s_client.SendAsync(request);
        return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    private static int Count(string _sql, params object[] _values)
    {
        // count(*) is bigint, which arrives boxed as long. It must be unboxed as long before
        // narrowing, because a direct (int) unbox throws.
        return (int)(long)BackendFixture.Query(_sql, _values)[0][0];
    }

    [Fact]
    public async Task FormsTheClientTestsDoNotReach()
    {
        string b = BackendFixture.DataUri;
        await Send("POST", $"{b}/campaign", "{\"campaign\":\"t1c1\",\"campaignname\":\"One\"}");
        Assert.Equal(201, (await Send("POST", $"{b}/sessionisincampaign?and=(campaign.eq.t1c1, session.eq.s1)", "{\"session\":\"s1\",\"campaign\":\"t1c1\",\"sessionnumber\":0,\"isactive\":false}")).Item1);
        // The array body inserts two rows, and only e1 carries a gmnote.
        Assert.Equal(201, (await Send("POST", $"{b}/campaignincludesencounter", "[{\"campaign\":\"t1c1\",\"encounter\":\"e1\",\"gmnote\":\"note\",\"usedproductversion\":3},{\"campaign\":\"t1c1\",\"encounter\":\"e2\"}]")).Item1);

        // gmnote.gt."" keeps rows whose gmnote sorts above the empty string, so e1 matches and e2,
        // with none, is left out.
        string body = (await Send("GET", $"{b}/campaignincludesencounter?and=(campaign.eq.t1c1, gmnote.gt.\"\")")).Item2;
        Assert.Contains("\"encounter\":\"e1\"", body);
        Assert.DoesNotContain("e2", body);

        // The client never sends an unfiltered DELETE; the backend refuses one too.
        Assert.Equal(400, (await Send("DELETE", $"{b}/campaign", "[{}]")).Item1);
        // The refused DELETE leaves the campaign's session row in place.
        Assert.Equal(1, Count("select count(*) from sessionisincampaign where campaign = $1", "t1c1"));
    }

    [Fact]
    public async Task FunctionsCopyCampaignsAndEncounters()
    {
        string b = BackendFixture.StagingUri;
        await Send("POST", $"{b}/campaign", "{\"campaign\":\"f1c1\",\"campaignname\":\"Camp\"}");
        await Send("POST", $"{b}/sessionisincampaign", "{\"session\":\"s1\",\"campaign\":\"f1c1\",\"sessionname\":\"S\"}");
        await Send("POST", $"{b}/campaignincludesencounter", "{\"campaign\":\"f1c1\",\"encounter\":\"e1\",\"encountername\":\"E\"}");
        await Send("POST", $"{b}/encounterinsession", "{\"campaign1\":\"f1c1\",\"campaign2\":\"f1c1\",\"encounter\":\"e1\",\"session\":\"s1\"}");

        (int status, string body) = await Send("POST", $"{b}/rpc/copycampaign", "{\"oldcampaignid\":\"f1c1\",\"userid\":\"f1\"}");
        Assert.Equal(200, status);
        // The rpc answer is a JSON string, so its quotes are trimmed. The new campaign id begins
        // with the userid "f1".
        string copy = body.Trim('"');
        Assert.StartsWith("f1", copy);
        // The link posted through encounterinsession is checked in the sessionencounter table
        // under the copy's id.
        Assert.Equal(1, Count("select count(*) from sessionencounter where campaign = $1 and session = 's1'", copy));

        // Copying the encounter "none", which was never created, answers false.
        Assert.Contains("false", (await Send("POST", $"{b}/rpc/copyencounterbetweencampaigns", "{\"userid\": \"f1\", \"campaignid\": \"f1c1\", \"oldcampaignid\": \"f1c1\", \"oldencounterid\": \"none\"}")).Item2);
    }

    [Fact]
    public async Task MailingListContactsAreKept()
    {
        string m = BackendFixture.MailUri;
        string created = (await Send("POST", $"{m}/post/?contacts/new", "{\"firstname\": \"Neo\", \"email\": \"neo@example.com\"}")).Item2;
        // The lookbehind and lookahead take only the digits between "id": and the following
        // "points" key.
        string id = Regex.Match(created, "(?<=\"id\": ?)\\d*(?=,[\\r\\s]*\"points\"[.]*)").Value;
        Assert.Equal(200, (await Send("POST", $"{m}/post/?contacts/{id}/dnc/email/add", "[{}]")).Item1);
        Assert.Contains("\"donotcontact\":true", (await Send("GET", $"{m}/get/?contacts?search=email:neo%40example.com")).Item2);
    }
}
