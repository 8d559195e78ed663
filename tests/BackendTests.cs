using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>The backend stand-in over plain HTTP: the query forms the client sends, checked in PostgreSQL.</summary>
[Collection("backend")]
public class BackendTests
{
    private static readonly HttpClient s_client = new HttpClient();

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
        return (int)(long)BackendFixture.Query(_sql, _values)[0][0];
    }

    [Fact]
    public async Task TableRequestsReadAndWriteRows()
    {
        string b = BackendFixture.DataUri;
        Assert.Equal(201, (await Send("POST", $"{b}/campaign", "{\"campaign\":\"t1c1\",\"campaignname\":\"One\",\"party\":null}")).Item1);
        Assert.Equal(201, (await Send("POST", $"{b}/campaign", "[{\"campaign\":\"t1c2\",\"campaignname\":\"Two\"},{\"campaign\":\"t2c3\",\"campaignname\":\"Three\"}]")).Item1);
        Assert.Equal(201, (await Send("POST", $"{b}/sessionisincampaign?and=(campaign.eq.t1c1, session.eq.s1)", "{\"session\":\"s1\",\"campaign\":\"t1c1\",\"date\":\"2024-01-01 10:00:00\",\"sessionnumber\":0,\"isactive\":false}")).Item1);
        Assert.Equal(201, (await Send("POST", $"{b}/campaignincludesencounter", "[{\"campaign\":\"t1c1\",\"encounter\":\"e1\",\"gmnote\":\"note\",\"usedproductversion\":3},{\"campaign\":\"t1c1\",\"encounter\":\"e2\"}]")).Item1);

        (int status, string body) = await Send("GET", $"{b}/campaign?campaign=like.t1*");
        Assert.Equal(200, status);
        Assert.Equal(2, Regex.Matches(body, "{.*}").Count);
        body = (await Send("GET", $"{b}/campaignincludesencounter?and=(campaign.eq.t1c1, gmnote.gt.\"\")")).Item2;
        Assert.Contains("\"encounter\":\"e1\"", body);
        Assert.DoesNotContain("e2", body);
        body = (await Send("GET", $"{b}/campaign?or=(and(campaign.eq.t1c1, campaignname.eq.\"One\"),and(campaign.eq.t2c3, campaignname.not.eq.Three))")).Item2;
        Assert.Contains("t1c1", body);
        Assert.DoesNotContain("t2c3", body);

        Assert.Equal(204, (await Send("PATCH", $"{b}/campaign?campaign=eq.t1c2", "{\"campaign\":\"t1c2\",\"description\":\"edited\"}")).Item1);
        Assert.Equal("edited", BackendFixture.Query("select description from campaign where campaign = $1", "t1c2")[0][0]);
        Assert.Equal(400, (await Send("PATCH", $"{b}/campaign", "{\"description\":\"all\"}")).Item1);
        Assert.Equal(400, (await Send("DELETE", $"{b}/campaign", "[{}]")).Item1);
        (status, body) = await Send("GET", $"{b}/campaign?bogus=eq.1");
        Assert.Equal(400, status);
        Assert.Contains("unknown column bogus", body);

        // Deleting a campaign takes its sessions and encounters with it.
        Assert.Equal(204, (await Send("DELETE", $"{b}/campaign?campaign=eq.t1c1", "[{}]")).Item1);
        Assert.Equal(0, Count("select count(*) from sessionisincampaign where campaign = $1", "t1c1"));
        Assert.Equal(0, Count("select count(*) from campaignincludesencounter where campaign = $1", "t1c1"));
        Assert.Equal(2, Count("select count(*) from campaign where campaign in ('t1c2', 't2c3')"));
    }

    [Fact]
    public async Task FunctionsCopyAndGenerateCodes()
    {
        string b = BackendFixture.StagingUri;
        await Send("POST", $"{b}/campaign", "{\"campaign\":\"f1c1\",\"campaignname\":\"Camp\"}");
        await Send("POST", $"{b}/sessionisincampaign", "{\"session\":\"s1\",\"campaign\":\"f1c1\",\"sessionname\":\"S\"}");
        await Send("POST", $"{b}/campaignincludesencounter", "{\"campaign\":\"f1c1\",\"encounter\":\"e1\",\"encountername\":\"E\"}");
        await Send("POST", $"{b}/encounterinsession", "{\"campaign1\":\"f1c1\",\"campaign2\":\"f1c1\",\"encounter\":\"e1\",\"session\":\"s1\"}");

        (int status, string body) = await Send("POST", $"{b}/rpc/copycampaign", "{\"oldcampaignid\":\"f1c1\",\"userid\":\"f1\"}");
        Assert.Equal(200, status);
        string copy = body.Trim('"');
        Assert.StartsWith("f1", copy);
        Assert.Equal(1, Count("select count(*) from sessionencounter where campaign = $1 and session = 's1'", copy));

        body = (await Send("POST", $"{b}/rpc/generatecampaignshortcode", "{ \"campaignid\" : \"f1c1\"}")).Item2;
        Assert.Equal(1, Count("select count(*) from campaignlinkstoconnectioncode where connectioncode = $1 and campaign = 'f1c1'", int.Parse(body)));

        Assert.Contains("false", (await Send("POST", $"{b}/rpc/copyencounterbetweencampaigns", "{\"userid\": \"f1\", \"campaignid\": \"f1c1\", \"oldcampaignid\": \"f1c1\", \"oldencounterid\": \"none\"}")).Item2);
        Assert.Equal(404, (await Send("POST", $"{b}/rpc/nosuchfunction", "{}")).Item1);
    }

    [Fact]
    public async Task AnalyticsAndMailingListAreKept()
    {
        Assert.Equal(201, (await Send("POST", $"{BackendFixture.DataUri}/analytics/storeopened", "[{}]")).Item1);
        Assert.Equal(1, Count("select count(*) from analyticsevent where eventname = 'storeopened'"));

        string m = BackendFixture.MailUri;
        string created = (await Send("POST", $"{m}/post/?contacts/new", "{\"firstname\": \"Neo\", \"email\": \"neo@example.com\"}")).Item2;
        string id = Regex.Match(created, "(?<=\"id\": ?)\\d*(?=,[\\r\\s]*\"points\"[.]*)").Value;
        Assert.Equal(200, (await Send("POST", $"{m}/post/?contacts/{id}/dnc/email/add", "[{}]")).Item1);
        Assert.Contains("\"donotcontact\":true", (await Send("GET", $"{m}/get/?contacts?search=email:neo%40example.com")).Item2);
    }
}
