/*
 * These xUnit tests drive the creation kit scene through its buttons, fields and scroll lists, and
 * check the results in both the UI and the database rows. CreationKitTest inserts rows with SQL,
 * creates the user "u1", loads the "GMCreationKit" scene and waits for its lists to refill.
 * CampaignTests uses those helpers to cover listing, creating, opening, deleting and duplicating
 * campaigns, copying an encounter, join codes and the unsaved-changes screen. Rows are inserted
 * before OpenKit because the kit lists campaigns when it first loads. Rows added after that only
 * show up after a reload, as the Third campaign does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evleren.Core;
using Evleren.Core.Postgres.Datatypes;
using UnityEngine;
using UnityEngine.UI;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.UI.ViewModels;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The creation kit opened by the user "u1" (a "User" row, no role or subscription), with rows put in by SQL
/// and helpers to press its buttons, type into its fields and read its lists.</summary>
public abstract class CreationKitTest : ClientTest
{
    /// <summary>
    /// Ids are built by putting this user name in front of a number, so Camp is "u1100". The
    /// creation test checks that ids the kit makes itself also take this form.
    /// </summary>
    protected const string User = "u1";
    protected const string Camp = User + "100";
    protected const string Intro = User + "501";

    protected CreationKitTest(BackendFixture _backend) : base(_backend) { }

    /// <summary>
    /// Shortcuts to the scene's managers, so tests can read their state and reach their scroll
    /// views.
    /// </summary>
    protected CampaignManager campaigns => scene.campaignManager;
    protected SessionManager sessions => scene.sessionManager;

    /// <summary>Signs the user in and loads the creation kit; runs until its first campaign load has been listed.</summary>
    protected void OpenKit()
    {
        // Waits for the scene's menu before the user row is written or the current user is set.
        RunUntil(() => scene.menu != null);
        Rows("insert into \"User\" (\"user\", accounttype, email) values ($1, 'User', 'u1@example.com')", User);
        // Sets the client's current user directly, with the same fields as the row inserted above,
        // instead of going through a sign-in screen.
        Do(() => AppManager.Instance.SetCurrentUser(new DBUser { user = User, accounttype = "User", email = "u1@example.com" }));
        Do(() => scene.Load("GMCreationKit"));
        // The dev screen button being hidden is taken as the sign that the first campaign list has
        // loaded.
        RunUntil(() => !campaigns.devScreenbutton.activeSelf);
    }

    /// <summary>Presses the campaign's entry in the list, then "Edit"; runs until its encounters are loaded and its
    /// sessions listed (after the "Create New Session" entry).</summary>
    protected void OpenCampaign(string _name, int _sessions)
    {
        // Single throws unless exactly one entry has this label, so campaigns opened this way need
        // unique names.
        Press(Items(campaigns.campaignScrollRect).Single(_b => Label(_b) == _name));
        // The expected count is one more than _sessions because of the "Create New Session" entry.
        // For example, 2 sessions means 3 buttons.
        Relist(sessions.sessionScrollRect, _sessions + 1, () => Press("EditCampaignButton"));
        // Editing is complete once the selection menu has been hidden.
        RunUntil(() => !campaigns.campaignMenuSelect.activeSelf);
    }

    /// <summary>The campaign "First" whose session "Intro" has the encounter "Goblins" placed on card1.</summary>
    protected static void FirstWithIntro(string _campaignDescription = "", string _sessionDescription = "")
    {
        // Inserts the campaign, its session and its encounter first, and the placement last,
        // because the placement names all three.
        Campaign(Camp, "First", _campaignDescription);
        SessionRow(Camp, Intro, "Intro", _sessionDescription);
        EncounterRow(Camp, User + "701", "Goblins", "forest1");
        Placement(Camp, Intro, User + "701", "card1");
    }

    protected static void Campaign(string _id, string _name, string _description = "")
    {
        // Every campaign gets the same fixed timestamp and the type 'User'.
        Rows("insert into campaign (campaign, campaignname, description, date, campaigntype) values ($1, $2, $3, '2024-01-02 03:04:05', 'User')", _id, _name, _description);
    }

    protected static void SessionRow(string _campaign, string _id, string _name, string _description = "")
    {
        Rows("insert into sessionisincampaign (session, campaign, date, sessionname, sessiondescription) values ($1, $2, '2024-01-02 03:04:05', $3, $4)", _id, _campaign, _name, _description);
    }

    /// <summary>An encounter of the campaign made from version 3 of the product's bundle.</summary>
    protected static void EncounterRow(string _campaign, string _id, string _name, string _product)
    {
        // The asset is fixed to 'Camp' and the version to 3. For example, the product "forest1"
        // shows up in the kit as the bundle "forest1_03".
        Rows("insert into campaignincludesencounter (campaign, encounter, encountername, product, asset, usedproductversion, gmnote) values ($1, $2, $3, $4, 'Camp', 3, '')", _campaign, _id, _name, _product);
    }

    /// <summary>The encounter placed on a card (marker) in the session.</summary>
    protected static void Placement(string _campaign, string _session, string _encounter, string _marker)
    {
        // $1 fills both campaign1 and campaign2. The duplicate test joins campaign1 to the
        // session's campaign and campaign2 to the encounter's campaign. The placement is inserted
        // hidden, with order 0, in the 'cards' dataset.
        Rows("insert into encounterinsession (campaign1, campaign2, encounter, session, dataset, imagetarget, isvisible, \"order\") values ($1, $1, $2, $3, 'cards', $4, false, 0)", _campaign, _encounter, _session, _marker);
    }

    /// <summary>The single value of a query (null for SQL null).</summary>
    protected static object Cell(string _sql, params object[] _values)
    {
        // Single throws unless the query returns exactly one row; the value comes from its first
        // column.
        object value = Rows(_sql, _values).Single()[0];
        // SQL null is mapped to C# null, so the create test can compare a cleared description with
        // null.
        return value is DBNull ? null : value;
    }

    protected static long Count(string _sql, params object[] _values)
    {
        // count(*) gives a bigint in Postgres, which arrives as a long, so the cast holds for
        // count queries.
        return (long)Cell(_sql, _values);
    }

    /// <summary>A user's click on the named button of the creation kit (ignored unless it is active and interactable).</summary>
    protected void Press(string _name)
    {
        Press(Named(_name));
    }

    protected Button Named(string _name)
    {
        // Searches the whole root hierarchy, inactive buttons included. The name must match
        // exactly one button.
        return scene.creationKit.transform.root.GetComponentsInChildren<Button>(true).Single(_b => _b.name == _name);
    }

    protected static void Press(Button _button)
    {
        // The click is dispatched through Do.
        Do(() => _button.OnPointerClick(null));
    }

    /// <summary>Types into a field and leaves it, as a user does.</summary>
    protected static void Type(InputField _field, string _text)
    {
        Do(() =>
        {
            // The text is set between activation and deactivation, so the field's edit handlers
            // react to it. The create test relies on this when it asserts campaignUnsaved right
            // after Type.
            _field.ActivateInputField();
            _field.text = _text;
            _field.DeactivateInputField();
        });
    }

    /// <summary>Runs the action, then frames until the scroll view lists a fresh set of that many buttons.</summary>
    protected static void Relist(ScrollRect _scroll, int _count, Action _action)
    {
        // Snapshots the current buttons before the action, so a list that has not been rebuilt
        // cannot satisfy the wait.
        List<Button> old = Items(_scroll);
        _action();
        // Waits until both the count matches and no old button remains. A reload from 2 to 3
        // campaigns therefore needs three new buttons. With a count of 0, the list only has to be
        // empty.
        RunUntil(() => Items(_scroll).Count == _count && !Items(_scroll).Intersect(old).Any());
    }

    protected static List<Button> Items(ScrollRect _scroll)
    {
        // Buttons come back in hierarchy order, inactive ones included; the list-order asserts
        // depend on this.
        return _scroll.content.GetComponentsInChildren<Button>(true).ToList();
    }

    protected static string Label(Button _button)
    {
        // Reads the first active Text under the button.
        return _button.GetComponentInChildren<Text>().text;
    }

    protected static List<string> Labels(ScrollRect _scroll)
    {
        return Items(_scroll).Select(Label).ToList();
    }

    /// <summary>The open dialogue box with this header, or null.</summary>
    protected static DialogueBoxVM Dialogue(string _header)
    {
        // Searches only active dialogue boxes and returns the first one whose header matches.
        return Object.FindObjectsOfType<DialogueBoxVM>().FirstOrDefault(_d => _d.headerText == _header);
    }
}

public class CampaignTests : CreationKitTest
{
    public CampaignTests(BackendFixture _backend) : base(_backend) { }

    /// <summary>
    /// The active Text named "CampaignDescription" inside the selection menu.
    /// </summary>
    private Text Description => campaigns.campaignMenuSelect.GetComponentsInChildren<Text>().Single(_t => _t.name == "CampaignDescription");

    [Fact]
    public void ListsTheUsersCampaignsAndSelectsOne()
    {
        Campaign(Camp, "First", "The first one");
        Campaign(User + "200", "Second", "The second one");
        // A campaign with another user's id prefix, which must not be listed.
        Campaign("u2300", "Not mine");
        OpenKit();

        // Newest first, the first one selected and described; the other user's campaign is not listed.
        Assert.Equal(new[] { "Second", "First" }, Labels(campaigns.campaignScrollRect));
        // The kit selects the first listed campaign.
        Assert.Equal("Second", campaigns.currentCampaign.CampaignName);
        Assert.Equal("The second one", Description.text);
        Assert.True(campaigns.campaignMenuSelect.activeSelf);
        Assert.False(campaigns.editCampaignMenu.activeSelf);

        List<Button> items = Items(campaigns.campaignScrollRect);
        // Selection is shown by the button sprite. Pressing the second item moves the selected
        // sprite onto it and away from the first.
        Sprite selected = items[0].image.sprite;
        Press(items[1]);
        Assert.Equal(Camp, campaigns.currentCampaign.CampaignID);
        Assert.Equal("The first one", Description.text);
        Assert.Same(selected, items[1].image.sprite);
        Assert.NotSame(selected, items[0].image.sprite);

        // A reload lists a campaign added meanwhile, once, and selects the newest again.
        Campaign(User + "300", "Third");
        // The kit does not show the new row until ReinitialiseCampaignList runs. Relist then waits
        // for all three buttons to be rebuilt.
        Relist(campaigns.campaignScrollRect, 3, () => Do(campaigns.ReinitialiseCampaignList));
        Assert.Equal(new[] { "Third", "Second", "First" }, Labels(campaigns.campaignScrollRect));
        Assert.Equal("Third", campaigns.currentCampaign.CampaignName);
    }

    [Fact]
    public void CreatesACampaignAndSavesItsNameAndDescription()
    {
        OpenKit();
        Press("NewCampaignButton");
        // The new campaign's row is written asynchronously, so the test polls the table until it
        // appears.
        RunUntil(() => Count("select count(*) from campaign") == 1);
        string id = (string)Cell("select campaign from campaign");
        Assert.StartsWith(User, id);
        // The part of the id after the user name must parse as a number.
        Assert.True(long.TryParse(id.Substring(User.Length), out _));
        Assert.Equal(id, campaigns.currentCampaign.CampaignID);
        Assert.True(campaigns.editCampaignMenu.activeSelf);
        Assert.False(campaigns.campaignMenuSelect.activeSelf);
        // A new campaign has no sessions, only the "Create New Session" entry.
        RunUntil(() => Labels(sessions.sessionScrollRect).SequenceEqual(new[] { "Create New Session" }));

        Type(campaigns.editCampaignName, "Dungeon Crawl");
        Type(campaigns.editCampaignDescription, "Deep below");
        // Typing alone marks the campaign unsaved.
        Assert.True(campaigns.campaignUnsaved);
        Press(campaigns.saveCampaign);
        RunUntil(() => (string)Cell("select campaignname from campaign where campaign = $1", id) == "Dungeon Crawl");
        Assert.Equal("Deep below", Cell("select description from campaign where campaign = $1", id));
        // After a save, none of the three unsaved flags is still set and the save button is
        // disabled.
        Assert.False(campaigns.campaignUnsaved || sessions.sessionUnsaved || scene.encounterManager.encounterUnsaved);
        Assert.False(campaigns.saveCampaign.interactable);

        // Clearing the description saves it cleared.
        Type(campaigns.editCampaignDescription, "");
        Press(campaigns.saveCampaign);
        // An empty description is stored as SQL null, which Cell returns as null.
        RunUntil(() => Cell("select description from campaign where campaign = $1", id) == null);
        Assert.Equal("Dungeon Crawl", Cell("select campaignname from campaign where campaign = $1", id));
    }

    [Fact]
    public void OpensACampaignWithItsSessionsAndEncounters()
    {
        Campaign(Camp, "First", "About it");
        SessionRow(Camp, Intro, "Intro");
        SessionRow(Camp, User + "502", "Finale");
        EncounterRow(Camp, User + "701", "Goblins", "forest1");
        Campaign(User + "200", "Empty");
        Campaign("u2300", "Not mine");
        // A session of the other user's campaign, which must not show up in any list.
        SessionRow("u2300", "u2501", "Not mine");
        OpenKit();

        OpenCampaign("First", 2);
        Assert.True(campaigns.editCampaignMenu.activeSelf);
        Assert.Equal("First", campaigns.editCampaignName.text);
        Assert.Equal("About it", campaigns.editCampaignDescription.text);
        // "Create New Session" comes first, followed by the sessions in the order they were
        // inserted.
        Assert.Equal(new[] { "Create New Session", "Intro", "Finale" }, Labels(sessions.sessionScrollRect));
        Assert.Equal(new[] { "Goblins" }, campaigns.currentCampaign.encounters.Select(_e => _e.name));
        Assert.Equal("forest1_03", campaigns.currentCampaign.encounters[0].assetBundleUsed);

        // Back in the list, a campaign without sessions or encounters opens empty.
        Press("BackToCampaignsButton");
        // Two entries are listed, First and Empty; the other user's campaign is not.
        RunUntil(() => campaigns.campaignMenuSelect.activeSelf && Items(campaigns.campaignScrollRect).Count == 2);
        OpenCampaign("Empty", 0);
        Assert.Empty(campaigns.currentCampaign.encounters);
        Assert.Empty(campaigns.currentCampaign.GetSessionList());
    }

    [Fact]
    public void DeletesCampaignsWithTheirSessionsAndEncounters()
    {
        FirstWithIntro();
        Campaign(User + "200", "Second");
        Campaign("u2300", "Not mine");
        OpenKit();

        // From the list: the selected campaign goes with its sessions, encounters and placements.
        Press(Items(campaigns.campaignScrollRect)[1]);
        Relist(campaigns.campaignScrollRect, 1, () => Press("DeleteCampaignButton"));
        Assert.Equal(new[] { "Second" }, Labels(campaigns.campaignScrollRect));
        Assert.Equal(0, Count("select count(*) from campaign where campaign = $1", Camp));
        // All sessions, encounters and placements belonged to "First", so the three counts added
        // together must be zero.
        Assert.Equal(0, Count("select (select count(*) from sessionisincampaign) + (select count(*) from campaignincludesencounter) + (select count(*) from encounterinsession)"));
        // The save blocker is hidden again once the delete has finished.
        Assert.False(scene.creationKit.saveBlockerObject.activeSelf);

        // From its editor: the fields are cleared and the list is shown again, without it.
        OpenCampaign("Second", 0);
        Relist(campaigns.campaignScrollRect, 0, () => Press("DeleteOpenCampaignButton"));
        // Only the other user's campaign is left.
        Assert.Equal(new object[] { "u2300" }, Rows("select campaign from campaign").Select(_r => _r[0]));
        Assert.Equal("", campaigns.editCampaignName.text);
        Assert.True(campaigns.campaignMenuSelect.activeSelf);
        Assert.False(campaigns.editCampaignMenu.activeSelf);
    }

    [Fact]
    public void DuplicatesACampaign()
    {
        FirstWithIntro("About it");
        OpenKit();

        // "First" is the user's only campaign and is selected on load, so that is the one
        // duplicated.
        Relist(campaigns.campaignScrollRect, 2, () => Press("DuplicateCampaignButton"));
        // The copy is the only campaign row that is not Camp.
        string copy = (string)Cell("select campaign from campaign where campaign <> $1", Camp);
        Assert.StartsWith(User, copy);
        Assert.Equal(new object[] { "First (Copy)", "About it" }, Rows("select campaignname, description from campaign where campaign = $1", copy).Single());
        Assert.Equal(new[] { "First (Copy)", "First" }, Labels(campaigns.campaignScrollRect));
        // Joins session, placement and encounter under the copy's id. This proves the copy's
        // placement points at its own session and encounter.
        Assert.Equal(new object[] { "Intro", "Goblins", "card1" },
            Rows("select sessionname, encountername, imagetarget from sessionisincampaign s join encounterinsession p on p.campaign1 = s.campaign and p.session = s.session " +
                 "join campaignincludesencounter e on e.campaign = p.campaign2 and e.encounter = p.encounter where s.campaign = $1", copy).Single());
        // The original campaign still has its single placement.
        Assert.Equal(1, Count("select count(*) from encounterinsession where campaign1 = $1", Camp));
    }

    [Fact]
    public void CopiesAnEncounterIntoAnotherCampaign()
    {
        Campaign(Camp, "First");
        EncounterRow(Camp, User + "701", "Goblins", "forest1");
        // A state row for the encounter; the copy must carry it across.
        Rows("insert into stateinencounter (campaign, encounter, stateid, statename) values ($1, $2, 's1', 'Ambush')", Camp, User + "701");
        Campaign(User + "200", "Second");
        Campaign(User + "300", "Third");
        OpenKit();
        OpenCampaign("First", 0);

        // The copy popup offers the other campaigns, the first preselected; the user picks "Second".
        CopyEncounterPopupVM popup = OpenCopyPopup();
        // Only the other campaigns are offered, newest first.
        Assert.Equal(new[] { "Third", "Second" }, popup.availableCampaignsButtons.Select(_b => _b.label));
        Assert.True(popup.availableCampaignsButtons[0].isSelected);
        Do(() => popup.availableCampaignsButtons[1].OnPressButton());
        Assert.False(popup.availableCampaignsButtons[0].isSelected);

        Run(() => popup.DuplicateEncounterIntoNewCampaign());
        Assert.NotNull(Dialogue("Copy Success"));
        // Joins encounter and state on both campaign and encounter, so a state still tied to the
        // original encounter would not match.
        object[] copy = Rows("select e.encounter, encountername, statename from campaignincludesencounter e join stateinencounter s using (campaign, encounter) where campaign = $1", User + "200").Single();
        Assert.StartsWith(User, (string)copy[0]);
        // The copied encounter gets a new id under the target campaign.
        Assert.NotEqual(User + "701", copy[0]);
        Assert.Equal(new object[] { "Goblins", "Ambush" }, copy.Skip(1));

        // Into a campaign deleted meanwhile (still listed): the copy fails and nothing is written.
        Rows("delete from campaign where campaign = $1", User + "300");
        // A fresh popup preselects its first entry, "Third", whose row has just been deleted.
        Run(() => OpenCopyPopup().DuplicateEncounterIntoNewCampaign());
        Assert.NotNull(Dialogue("Copy Failed"));
        // Only the original encounter and the first copy exist.
        Assert.Equal(2, Count("select count(*) from campaignincludesencounter"));
    }

    /// <summary>The encounter copy popup (as the encounter list opens it) for the open campaign's first encounter,
    /// switched to its campaign list.</summary>
    private CopyEncounterPopupVM OpenCopyPopup()
    {
        CopyEncounterPopupVM popup = null;
        // Builds the popup from the "CopyEncounterPopup" window through the interface factory.
        Do(() => popup = InterfaceFactory.Instance.CreateNewInterface(scene.Window<CopyEncounterPopupVM>("CopyEncounterPopup")).GetComponent<CopyEncounterPopupVM>());
        // Setup is given the encounter manager and the encounter before the campaign select window
        // is opened.
        Do(() => popup.Setup(scene.encounterManager, campaigns.currentCampaign.encounters[0]));
        Do(popup.OpenCampaignSelectWindow);
        return popup;
    }

    [Fact]
    public void GetsJoinCodesForACampaign()
    {
        Campaign(Camp, "First");
        OpenKit();
        int first = Run(() => campaigns.currentCampaign.GetCampaignShortCode());
        int second = Run(() => campaigns.currentCampaign.GetCampaignShortCode());

        // A join code is a six-digit number.
        Assert.InRange(first, 100000, 999999);
        Assert.NotEqual(first, second);
        // Rows are sorted by creation time, and ties go to the row equal to first, because true
        // sorts before false with desc. The two codes are therefore expected in the order they
        // were requested.
        Assert.Equal(new object[] { first, second }, Rows("select connectioncode from campaignlinkstoconnectioncode where campaign = $1 order by creationdate, connectioncode = $2 desc", Camp, first).Select(_r => _r[0]));
    }

    [Fact]
    public void LeavingACampaignAsksAboutUnsavedChangesAndCleansUp()
    {
        Campaign(Camp, "First");
        SessionRow(Camp, Intro, "Intro");
        OpenKit();
        OpenCampaign("First", 1);
        // Index 0 is "Create New Session", so index 1 is "Intro".
        Press(Items(sessions.sessionScrollRect)[1]);
        Press("EditSessionButton");
        RunUntil(() => sessions.editSessionMenu.activeSelf);
        Assert.Equal("Intro", sessions.editSessionName.text);

        // An unsaved change holds the way back until it is discarded.
        Type(sessions.editSessionDescription, "Changed");
        UnsavedChangesScreen unsaved = scene.creationKit.GetComponentInChildren<UnsavedChangesScreen>(true);
        Press("BackToCampaignsButton");
        // The unsaved screen opens instead of going back, and the session stays current.
        Assert.True(unsaved.gameObject.activeSelf);
        Assert.NotNull(sessions.currentSession);

        // Discarding closes the editor and clears the session fields and buttons. The database
        // keeps its empty description.
        Press(unsaved.discardChanges);
        RunUntil(() => campaigns.campaignMenuSelect.activeSelf && !unsaved.gameObject.activeSelf);
        Assert.False(sessions.sessionUnsaved);
        Assert.Null(sessions.currentSession);
        Assert.Equal("", sessions.editSessionName.text);
        Assert.All(new[] { "EditSessionButton", "DuplicateSessionButton", "DeleteSessionButton" },
            _name => Assert.False(Named(_name).interactable));
        Assert.False(sessions.editSessionMenu.activeSelf);
        Assert.Equal("", Cell("select sessiondescription from sessionisincampaign"));
        RunUntil(() => Labels(campaigns.campaignScrollRect).SequenceEqual(new[] { "First" }));

        // "Save and continue" saves the campaign before the campaigns are reloaded, and a later rename keeps it.
        OpenCampaign("First", 1);
        Type(campaigns.editCampaignDescription, "Saved on leaving");
        Press("BackToCampaignsButton");
        // Save and continue writes the campaign before the list is rebuilt, so the rebuilt
        // selection shows the new description.
        Relist(campaigns.campaignScrollRect, 1, () => Press(unsaved.saveAndContinue));
        Assert.Equal("Saved on leaving", Description.text);
        Assert.Equal("Saved on leaving", Cell("select description from campaign"));
        OpenCampaign("First", 1);
        Assert.Equal("Saved on leaving", campaigns.editCampaignDescription.text);
        Type(campaigns.editCampaignName, "Renamed");
        Press(campaigns.saveCampaign);
        RunUntil(() => (string)Cell("select campaignname from campaign") == "Renamed");
        // Saving a rename leaves the description saved earlier unchanged.
        Assert.Equal("Saved on leaving", Cell("select description from campaign"));
    }
}
