using System;
using System.Collections.Generic;
using System.Linq;
using BugsnagUnity;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;
using StandIn;
using UnityEngine;
using Wellatec.Core.UI.ViewModels;
using Wellatec.Core.UI.ViewModels.Tools;
using Xunit;

/// <summary>PostgreSQLAccessor's jobs on the backend stand-in, with the rows checked in PostgreSQL.</summary>
public class DataTests : ClientTest
{
    /// <summary>
    /// Campaign table address on the current target, read once per test; tests append query-string
    /// filters such as ?campaign=eq.x to it.
    /// </summary>
    private string m_campaigns;

    /// <summary>
    /// The address is read inside Do so that the accessor runs on the main thread, as it would in
    /// the client.
    /// </summary>
    public DataTests(BackendFixture _backend) : base(_backend)
    {
        Do(() => m_campaigns = Db.GetBaseURI<DBCampaign>());
    }

    private PostgreSQLAccessor Db { get { return scene.database; } }

    /// <summary>
    /// Description defaults to empty text, which the post and patch tests show is stored as null.
    /// </summary>
    private static DBCampaign Campaign(string _id, string _name, string _description = "")
    {
        return new DBCampaign { campaign = _id, campaignname = _name, description = _description };
    }

    /// <summary>
    /// First column of the first row, or null when the query matches nothing, so a missing row
    /// asserts as null instead of throwing.
    /// </summary>
    private static object Cell(string _sql, params object[] _values)
    {
        List<object[]> rows = Rows(_sql, _values);
        return rows.Count == 0 ? null : rows[0][0];
    }

    /// <summary>
    /// Counts the dialogue boxes currently open under the interface factory; failed requests add
    /// one each, and they stay open.
    /// </summary>
    private DialogueBoxVM[] Dialogues()
    {
        return scene.interfaceFactory.GetComponentsInChildren<DialogueBoxVM>();
    }

    [Fact]
    public void TheChangerPanelSwitchesTheTargetAndItsLabels()
    {
        // The panel shows only in debug builds; one frame lets it pick up the flag before it is
        // asserted visible.
        Debug.isDebugBuild = true;
        EngineLoop.RunFrames(1);
        DatabaseChangerViewModel panel = scene.databaseChanger;
        Assert.True(panel.isVisible);
        Assert.Equal(("Currently on: Development", "Switch to: Staging", "Switch to: Production"), (panel.developmentText, panel.stagingText, panel.productionText));

        Do(panel.SwitchToStaging);
        // A second switch to staging leaves the target and the labels as one switch does.
        Do(panel.SwitchToStaging);
        Assert.Equal(PostgreSQLAccessor.TargetDatabase.e_staging, Db.databaseTarget);
        Assert.Equal((false, true, false), (panel.isTargetingDevelopment, panel.isTargetingStaging, panel.isTargetingProduction));
        Assert.Equal(("Switch to: Development", "Currently on: Staging"), (panel.developmentText, panel.stagingText));
        string staging = null;
        Do(() => staging = Db.GetBaseURI<DBCampaign>());
        Assert.Equal("http://127.0.0.1:3001/campaign", staging);
        Assert.True(Run(() => Db.PostRequestData(staging, null, Campaign("st1", "Staged"))));
        Assert.Equal("Staged", Cell("select campaignname from campaign where campaign = $1", "st1"));

        Host.ClientScene.Set(Db, "m_productionBaseURI", "http://localhost");
        Do(panel.SwitchToProduction);
        Assert.Equal((false, false, true, "Currently on: Production"), (panel.isTargetingDevelopment, panel.isTargetingStaging, panel.isTargetingProduction, panel.productionText));
        string production = null;
        Do(() => production = Db.GetBaseURI<DBCampaign>());
        Assert.Equal("http://localhost:3000/campaign", production);
        Assert.Equal("Staged", Run(() => Db.GetRequestData<DBCampaign>(production + "?campaign=eq.st1")).campaignname);

        Do(panel.SwitchToDevelopment);
        Do(panel.Hide);
        Assert.False(panel.isVisible);
        Assert.Equal((true, "Currently on: Development", "Switch to: Production"), (panel.isTargetingDevelopment, panel.developmentText, panel.productionText));
        string development = null;
        // With true, the base ends at the colon before the port; without it, it carries
        // development's port and a trailing slash.
        Do(() => development = Db.GetBaseURI(true) + "|" + Db.GetBaseURI());
        Assert.Equal("http://127.0.0.1:|http://127.0.0.1:3000/", development);
    }

    [Fact]
    public void GetReadsATypedListOrTheFirstRow()
    {
        // The $1 name carries a comma, quotes, braces and a non-ASCII letter, so the list read
        // checks that such text comes back unchanged.
        Rows("insert into campaign (campaign, campaignname, description) values ('t1c1', 'One', 'first'), ('t1c2', $1, null), ('t2c1', 'Other', null)", "Two, \"Zoë\" {x}");

        List<DBCampaign> mine = Run(() => Db.GetRequestData<List<DBCampaign>>(m_campaigns + "?campaign=like.t1*"));
        // Sorted because the reply's row order is not part of the check; t2c1 is left out by the
        // like filter.
        Assert.Equal(new[] { ("t1c1", "One", "first"), ("t1c2", "Two, \"Zoë\" {x}", null) }, mine.Select(_c => (_c.campaign, _c.campaignname, _c.description)).OrderBy(_c => _c.campaign));
        // Only t2c1 passes the nested filter: no campaign is named none, and t2c1's name is not
        // One.
        DBCampaign other = Run(() => Db.GetRequestData<DBCampaign>(m_campaigns + "?or=(campaign.eq.none, and(campaign.eq.t2c1, campaignname.not.eq.One))"));
        Assert.Equal("Other", other.campaignname);

        // No match gives an empty list, or no row; an address without a four-digit port sends nothing.
        Assert.Empty(Run(() => Db.GetRequestData<List<DBCampaign>>(m_campaigns + "?campaign=eq.none")));
        // A single-row read that matches nothing gives null rather than an empty object.
        Assert.Null(Run(() => Db.GetRequestData<DBCampaign>(m_campaigns + "?campaign=eq.none")));
        // This address has no four-digit port, so nothing is sent and the result is null, and no
        // report follows.
        Assert.Null(Run(() => Db.GetRequestData<List<DBCampaign>>("http://127.0.0.1/campaign")));
        Assert.Empty(Bugsnag.notified);
    }

    [Fact]
    public void PostWritesOneRowOrAListWithEmptyTextAsNull()
    {
        int calls = 0;
        // Quotes, a colon and a comma in the name check the body's encoding.
        Assert.True(Run(() => Db.PostRequestData(m_campaigns, () => calls++, Campaign("p1", "Dusk: \"Rise\", part 2"))));
        // A list goes out in one call, and the callback runs once per call, not once per row,
        // giving three calls in all.
        Run(() => Db.PostRequestData(m_campaigns, () => calls++, new List<DBCampaign> { Campaign("p2", "Two", "told"), Campaign("p3", "Three") }));
        Run(() => Db.PostRequestData(m_campaigns, () => calls++, new List<DBCampaign> { Campaign("p4", "Four") }));

        Assert.Equal(3, calls);
        // The query drops rows whose description is empty text; all four rows remain, so p1, p3
        // and p4 hold null, shown blank by coalesce.
        Assert.Equal(new[] { "p1|Dusk: \"Rise\", part 2|", "p2|Two|told", "p3|Three|", "p4|Four|" },
            Rows("select campaign || '|' || campaignname || '|' || coalesce(description, '') from campaign where description is distinct from '' order by campaign").Select(_r => (string)_r[0]));
        Assert.Empty(Bugsnag.notified);
    }

    [Fact]
    public void PostWithResultAndAFailedRequestShowTheErrorDialogueAndReportIt()
    {
        List<bool> results = new List<bool>();
        Run(() => Db.PostRequestDataWithResult(m_campaigns, results.Add, Campaign("r1", "One")));
        // A null callback is allowed; the row is still written and results gains nothing.
        Run(() => Db.PostRequestDataWithResult(m_campaigns, null, Campaign("r2", "Two")));
        Assert.Equal(new[] { true }, results);
        Assert.Equal(new object[] { "r1" }, Rows("select campaign from campaign").Select(_r => _r[0]));
        Assert.Empty(Dialogues());

        // r1 already exists, so the backend answers 409: the callback gets false and the stored
        // name stays One.
        Run(() => Db.PostRequestDataWithResult(m_campaigns, results.Add, Campaign("r1", "Again")));
        Assert.Equal(new[] { true, false }, results);
        Assert.Equal("One", Cell("select campaignname from campaign where campaign = 'r1'"));
        DialogueBoxVM dialogue = Assert.Single(Dialogues());
        Assert.Equal("Something Went Wrong", dialogue.headerText);
        Assert.True(dialogue.isErrorPopup);
        // Outside developer mode the dialogue body does not repeat the rejected row.
        Assert.DoesNotContain("r1", dialogue.bodyText);
        Assert.Contains("409", Assert.Single(Bugsnag.notified).Message);

        // A developer sees the status, the address and the body.
        Do(() => scene.appManager.isDev = true);
        Assert.Null(Run(() => Db.GetRequestData<List<DBCampaign>>(m_campaigns + "?bogus=eq.1")));
        // Index 1 because the dialogue from the 409 is still open.
        dialogue = Dialogues()[1];
        Assert.StartsWith("400", dialogue.headerText);
        Assert.Contains("Get Request That Failed: " + m_campaigns + "?bogus=eq.1", dialogue.bodyText);
        Assert.Contains("unknown column bogus", Bugsnag.notified[1].Message);
    }

    [Fact]
    public void PatchChangesTheFilteredRowsOnly()
    {
        Rows("insert into campaign (campaign, campaignname, description, party) values ('a1', 'One', 'first', 'p'), ('a2', 'Two', 'second', 'p')");
        int calls = 0;
        // The patch is filtered to a1, so a2 keeps its own values until the next call.
        Run(() => Db.PatchRequestData(m_campaigns + "?campaign=eq.a1", () => calls++, new DBCampaign { campaign = "a1", campaignname = "Renamed", description = "" }));
        // Only a2 with party p matches; party is sent and kept, while the unset description is
        // cleared.
        Run(() => Db.PatchRequestData(m_campaigns + "?and=(campaign.eq.a2, party.eq.p)", () => calls++, new List<DBCampaign> { new DBCampaign { campaign = "a2", campaignname = "Second", party = "p" } }));

        // A field left empty is sent as null, as is one left null.
        Assert.Equal(2, calls);
        Assert.Equal(new[] { "a1|Renamed||", "a2|Second||p" },
            Rows("select campaign || '|' || campaignname || '|' || coalesce(description, '') || '|' || coalesce(party, '') from campaign order by campaign").Select(_r => (string)_r[0]));

        // Without a filter the client sends the PATCH and the backend refuses it.
        Run(() => Db.PatchRequestData(m_campaigns, null, new DBCampaign { campaign = "a2", campaignname = "All" }));
        // The request goes out and the backend's refusal is reported once.
        Assert.Contains("needs a filter", Assert.Single(Bugsnag.notified).Message);
        // No row took the name All, so the refused patch changed nothing.
        Assert.Empty(Rows("select 1 from campaign where campaignname = 'All'"));
    }

    [Fact]
    public void DeleteRemovesTheFilteredRowsAndNeedsAFilter()
    {
        Rows("insert into campaign (campaign, campaignname) values ('d1', 'One'), ('d2', 'Two'), ('d3', 'Three')");
        // A session linked to d1, which is gone together with d1 once d1 is deleted.
        Rows("insert into sessionisincampaign (session, campaign) values ('s1', 'd1')");
        int calls = 0;
        Run(() => Db.DeleteRequestData<DBCampaign>(m_campaigns + "?campaign=eq.d1", () => calls++));
        // The list overload with an empty list deletes by the filter alone; d2 matches, none does
        // not.
        Run(() => Db.DeleteRequestData(m_campaigns + "?or=(campaign.eq.d2, campaign.eq.none)", () => calls++, new List<DBCampaign>()));
        Assert.Equal(new object[] { "d3" }, Rows("select campaign from campaign").Select(_r => _r[0]));
        Assert.Empty(Rows("select 1 from sessionisincampaign"));

        // Without a filter nothing is sent; the callback still runs.
        Run(() => Db.DeleteRequestData<DBCampaign>(m_campaigns, () => calls++));
        // The unfiltered delete still ran its callback, giving three calls, yet d3 remains.
        Assert.Equal(3, calls);
        Assert.Single(Rows("select 1 from campaign"));
        // An unfiltered delete only logs an error; it sends no request and files no report.
        Assert.Contains(EngineLoop.log, _l => _l.type == LogType.Error && _l.message.Contains("URI does not contain a where"));
        Assert.Empty(Bugsnag.notified);
    }

    [Fact]
    public void FunctionsAnswerRawTextOrTypedRows()
    {
        Rows("insert into campaign (campaign) values ('c1')");
        Rows("insert into product (product, name, date, isfree) values ('p1', 'Old', '2020-01-01 00:00:00', true), ('p2', 'Future', '2999-01-01 00:00:00', false), ('p3', 'Undated', null, false)");
        string rpc = null;
        Do(() => rpc = Db.GetBaseURI() + "rpc/");
        // The function's reply comes back as raw text; parsed as a number, it is the connection
        // code stored for c1.
        string code = Run(() => Db.CallDatabaseFunction(rpc + "generatecampaignshortcode", "{ \"campaignid\" : \"c1\"}"));
        Assert.Equal("c1", Cell("select campaign from campaignlinkstoconnectioncode where connectioncode = $1", int.Parse(code)));

        List<DBProduct> products = null;
        // Typed rows: the product dated in the future is left out, while the undated one and the
        // past-dated one are returned.
        Run(() => Db.CallDatabaseFunction<DBProduct>(rpc + "return_products", "{\"userid\": \"u1\"}", _list => products = _list));
        Assert.Equal(new[] { ("p1", "Old", true), ("p3", "Undated", false) }, products.Select(_p => (_p.product, _p.name, _p.isfree)).OrderBy(_p => _p.product));

        // No rows: an empty list either way; an error line unless asked to ignore it.
        Rows("delete from product");
        List<int> counts = new List<int>();
        // The final true suppresses the error line for an empty result; the callback still gets an
        // empty list.
        Run(() => Db.CallDatabaseFunction<DBProduct>(rpc + "return_products", "{\"userid\": \"u1\"}", _list => counts.Add(_list.Count), true));
        Assert.DoesNotContain(EngineLoop.log, _l => _l.type == LogType.Error);
        Run(() => Db.CallDatabaseFunction<DBProduct>(rpc + "return_products", "{\"userid\": \"u1\"}", _list => counts.Add(_list.Count)));
        Assert.Equal(new[] { 0, 0 }, counts);
        // Without that flag the same empty result logs an error line.
        Assert.Contains(EngineLoop.log, _l => _l.type == LogType.Error && _l.message.Contains("did not return any results"));

        // An unknown function answers 404: the reply text comes back, with the dialogue and the report.
        Assert.Contains("unknown function nosuchfunction", Run(() => Db.CallDatabaseFunction(rpc + "nosuchfunction", "{}")));
        // The 404 raises one dialogue and one report while the reply text is still returned to the
        // caller.
        Assert.Single(Dialogues());
        Assert.Contains("404", Assert.Single(Bugsnag.notified).Message);
    }
}
