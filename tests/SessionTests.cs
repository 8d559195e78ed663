/*
 * Drives the creation kit's session list and session editor for a campaign, and checks both the UI
 * and the database. Each test seeds rows through the base class helpers (Campaign, SessionRow,
 * EncounterRow, Placement), opens the kit and the campaign, and then presses buttons and types
 * into fields. RunUntil waits for the asynchronous saves, loads and deletes to land before the SQL
 * checks run. Select, Edit and BackToSessions wrap the button presses that several tests repeat.
 * The last test uses a Session object alone, with no UI or database.
 */
using System.Linq;
using Evleren.Ardent.Data;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SessionTests : CreationKitTest
{
    /// <summary>
    /// The id follows the same pattern as the other seeded ids: the base class's User prefix plus a
    /// number.
    /// </summary>
    private const string Finale = User + "502";

    public SessionTests(BackendFixture _backend) : base(_backend) { }

    /// <summary>Presses the session's entry in the open campaign's session list.</summary>
    private void Select(string _name)
    {
        // Single fails the test if no entry, or more than one entry, carries the label.
        Press(Items(sessions.sessionScrollRect).Single(_b => Label(_b) == _name));
    }

    /// <summary>Selects the session and presses "Edit"; runs until it is open with its placed encounters.</summary>
    private void Edit(string _name, int _encounters)
    {
        Select(_name);
        Press("EditSessionButton");
        // The save blocker must be hidden as well, so the wait ends only once the session and the
        // given number of its encounters have finished loading.
        RunUntil(() => sessions.editSessionMenu.activeSelf && sessions.currentSession.GetEncounters().Count == _encounters && !scene.creationKit.saveBlockerObject.activeSelf);
    }

    private void BackToSessions(int _sessions)
    {
        // The list always holds one more entry than there are sessions, the "Create New Session"
        // item, so the expected count is _sessions + 1.
        Relist(sessions.sessionScrollRect, _sessions + 1, () => Press("BackToSessionsButton"));
    }

    [Fact]
    public void ListsACampaignsSessionsAndSelectsOne()
    {
        Campaign(Camp, "First");
        SessionRow(Camp, Intro, "Intro", "Meet the party");
        SessionRow(Camp, Finale, "Finale");
        // The second campaign and its session must not show up in the first campaign's list.
        Campaign(User + "200", "Other");
        SessionRow(User + "200", User + "503", "Elsewhere");
        OpenKit();
        OpenCampaign("First", 2);

        Text description = campaigns.editCampaignMenu.GetComponentsInChildren<Text>().Single(_t => _t.name == "SessionDescription");
        Assert.Equal(new[] { "Create New Session", "Intro", "Finale" }, Labels(sessions.sessionScrollRect));
        // With nothing selected the session buttons are off: "Edit" does nothing.
        Press("EditSessionButton");
        Assert.False(sessions.editSessionMenu.activeSelf);

        Select("Intro");
        Assert.Equal(Intro, sessions.currentSession.sessionID);
        // The description panel shows the bolded name, a blank line, then the description.
        Assert.Equal("<b> Intro </b> \n \n Meet the party", description.text);
        Assert.True(Named("EditSessionButton").interactable && Named("DuplicateSessionButton").interactable && Named("DeleteSessionButton").interactable);
        Select("Finale");
        Button[] items = Items(sessions.sessionScrollRect).ToArray();
        // Rounding to two places avoids float noise. Create, Intro and Finale give 1, 0.65 and 1,
        // so the unselected session is dimmed while the selected one and the create entry stay
        // opaque.
        Assert.Equal(new[] { 1f, 0.65f, 1f }, items.Select(_b => (float)System.Math.Round(_b.GetComponentInChildren<Text>().color.a, 2)));
        // The selected and unselected entries also use different sprites.
        Assert.NotSame(items[1].image.sprite, items[2].image.sprite);
        Assert.Equal(Finale, sessions.currentSession.sessionID);
    }

    [Fact]
    public void CreatesSessionsThatReachTheDatabase()
    {
        Campaign(Camp, "First");
        OpenKit();
        OpenCampaign("First", 0);

        // Entry 0 is always "Create New Session".
        Press(Items(sessions.sessionScrollRect)[0]);
        // The wait covers both the database insert and the editor opening.
        RunUntil(() => Count("select count(*) from sessionisincampaign") == 1 && sessions.editSessionMenu.activeSelf);
        object[] row = Rows("select session, campaign, sessionname, containssubscriptionassets from sessionisincampaign").Single();
        Assert.StartsWith(User, (string)row[0]);
        // Skip(1) compares the campaign, the default name and the subscription flag, leaving the
        // generated id to the prefix check above.
        Assert.Equal(new object[] { Camp, "New Session", false }, row.Skip(1));
        Assert.Equal("New Session", sessions.editSessionName.text);
        Assert.Equal(row[0], sessions.currentSession.sessionID);

        // A second one gets its own row, under the same first name.
        BackToSessions(1);
        Press(Items(sessions.sessionScrollRect)[0]);
        // Counting distinct sessions with the same name shows that a new session's default name is
        // not made unique.
        RunUntil(() => Count("select count(distinct session) from sessionisincampaign where sessionname = 'New Session'") == 2);
    }

    [Fact]
    public void EditsASessionWithItsChecks()
    {
        // unnest($1) turns the array parameter into one product row per name. isfree is false only
        // for 'castle1', so that is the single paid pack.
        Rows("insert into product (product, name, productcategory, productversion, isfree) select p, p, 'Pack', 3, p <> 'castle1' from unnest($1) p", (object)new[] { "forest1", "castle1", "cave1", "swamp1", "peak1" });
        Campaign(Camp, "First");
        SessionRow(Camp, Intro, "Intro");
        SessionRow(Camp, Finale, "Finale");
        string[] products = { "forest1", "castle1", "cave1", "swamp1", "peak1" };
        for (int i = 0; i < products.Length; i++)
        {
            // Encounters User+"700" to User+"704" each use one product and are placed on Finale on
            // cards card0 to card4. Intro gets only encounter 700, whose pack is free.
            EncounterRow(Camp, User + "70" + i, "Encounter " + i, products[i]);
            Placement(Camp, Finale, User + "70" + i, "card" + i);
        }
        Placement(Camp, Intro, User + "700", "card0");
        OpenKit();
        OpenCampaign("First", 2);

        // The name loses the characters the check strips; free packs only: no flag, no warning.
        Edit("Intro", 1);
        Type(sessions.editSessionName, "Act.1: Start?");
        // ".", ":" and "?" are dropped as the text is typed, while the spaces stay.
        Assert.Equal("Act1 Start", sessions.editSessionName.text);
        Type(sessions.editSessionDescription, "Meet the party");
        Press(sessions.saveSession);
        RunUntil(() => !sessions.sessionUnsaved);
        Assert.Equal(new object[] { "Act1 Start", "Meet the party", false }, Rows("select sessionname, sessiondescription, containssubscriptionassets from sessionisincampaign where session = $1", Intro).Single());
        // With nothing left unsaved, the save button is disabled.
        Assert.False(sessions.saveSession.interactable);
        Assert.Null(Dialogue("Subscription Required"));
        Assert.Null(Dialogue("Warning"));

        // Another session's name is refused; its own name is kept while the description is cleared.
        Type(sessions.editSessionName, "Finale");
        Press(sessions.saveSession);
        // The refusal is a dialogue titled "Session Name", and the session object keeps the last
        // saved name.
        Assert.NotNull(Dialogue("Session Name"));
        Assert.Equal("Act1 Start", sessions.currentSession.sessionName);
        Type(sessions.editSessionName, "Act1 Start");
        Type(sessions.editSessionDescription, "");
        Press(sessions.saveSession);
        RunUntil(() => !sessions.sessionUnsaved);
        // The cleared description is stored as NULL. DBNull is mapped to null so the row can be
        // compared directly.
        Assert.Equal(new object[] { "Act1 Start", null }, Rows("select sessionname, sessiondescription from sessionisincampaign where session = $1", Intro).Single().Select(_v => _v is System.DBNull ? null : _v));

        // Five packs, one paid and not owned, no GM subscription: saved with the flag, the user told both.
        BackToSessions(2);
        Edit("Finale", 5);
        Type(sessions.editSessionDescription, "The big fight");
        Press(sessions.saveSession);
        // Waiting on the "Warning" dialogue and then checking "Subscription Required" shows that
        // both appear. The database check shows that the save still went through, with the flag
        // set.
        RunUntil(() => Dialogue("Warning") != null);
        Assert.NotNull(Dialogue("Subscription Required"));
        Assert.Equal(new object[] { "The big fight", true }, Rows("select sessiondescription, containssubscriptionassets from sessionisincampaign where session = $1", Finale).Single());
    }

    [Fact]
    public void DeletesSessions()
    {
        FirstWithIntro();
        SessionRow(Camp, Finale, "Finale");
        OpenKit();
        OpenCampaign("First", 2);

        // From the list, at once, with its placements.
        Select("Intro");
        // Two entries remain after deletion: the create item and Finale.
        Relist(sessions.sessionScrollRect, 2, () => Press("DeleteSessionButton"));
        Assert.Equal(new[] { "Create New Session", "Finale" }, Labels(sessions.sessionScrollRect));
        Assert.Equal(new object[] { Finale }, Rows("select session from sessionisincampaign").Select(_r => _r[0]));
        // The Intro placement that FirstWithIntro adds goes with the session, leaving no rows in
        // encounterinsession.
        Assert.Equal(0, Count("select count(*) from encounterinsession"));
        Assert.Null(sessions.currentSession);
        // Deleting clears the selection, so the delete button is disabled again.
        Assert.False(Named("DeleteSessionButton").interactable);

        // From its editor, only once confirmed: cancelling keeps it.
        Edit("Finale", 0);
        Press("RemoveSessionButton");
        // Closing the confirmation dialogue, rather than confirming it, leaves the session row in
        // place.
        Do(() => Dialogue("Delete Session?").OnCloseButtonPressed());
        RunUntil(() => Dialogue("Delete Session?") == null);
        Assert.Equal(1, Count("select count(*) from sessionisincampaign"));
        Press("RemoveSessionButton");
        // After confirming, only the create item is left in the list, and the editor returns to
        // the campaign menu.
        Relist(sessions.sessionScrollRect, 1, () => Do(() => Dialogue("Delete Session?").OnConfirmButtonPressed()));
        Assert.Equal(0, Count("select count(*) from sessionisincampaign"));
        Assert.True(campaigns.editCampaignMenu.activeSelf);
        Assert.Empty(campaigns.currentCampaign.GetSessionList());
    }

    [Fact]
    public void DuplicatesASession()
    {
        FirstWithIntro("", "Meet the party");
        OpenKit();
        OpenCampaign("First", 1);

        Select("Intro");
        // Three entries are expected: the create item, Intro and its copy.
        Relist(sessions.sessionScrollRect, 3, () => Press("DuplicateSessionButton"));
        // The copy is the one session row whose id is not Intro's.
        object[] copy = Rows("select session, sessionname, sessiondescription from sessionisincampaign where session <> $1", Intro).Single();
        Assert.StartsWith(User, (string)copy[0]);
        Assert.Equal(new object[] { "Intro (Copy)", "Meet the party" }, copy.Skip(1));
        // The copy gets its own placement row, with the same encounter and image target as the
        // original.
        Assert.Equal(new object[] { User + "701", "card1" }, Rows("select encounter, imagetarget from encounterinsession where session = $1", copy[0]).Single());
        // The original session keeps its one placement.
        Assert.Equal(1, Count("select count(*) from encounterinsession where session = $1", Intro));
        Assert.Contains("Intro (Copy)", Labels(sessions.sessionScrollRect));
        Assert.Null(sessions.currentSession);
    }

    [Fact]
    public void OpensASessionAndPlacesAndRemovesEncounters()
    {
        FirstWithIntro("", "Meet the party");
        EncounterRow(Camp, User + "702", "Orcs", "forest1");
        OpenKit();
        OpenCampaign("First", 1);

        Edit("Intro", 1);
        Assert.Equal("Intro", sessions.editSessionName.text);
        Assert.Equal("Meet the party", sessions.editSessionDescription.text);
        Assert.Equal("Goblins", sessions.currentSession.GetEncounter("card1").name);
        // The campaign menu is hidden while the session editor is open.
        Assert.False(campaigns.editCampaignMenu.activeSelf);

        // Orcs go on card2, Goblins come off card1.
        Encounter orcs = campaigns.currentCampaign.encounters.Single(_e => _e.name == "Orcs");
        Do(() =>
        {
            // The marker and dataset are set on the campaign's encounter before it is placed. The
            // saved row checked below carries dataset "cards" and target "card2".
            orcs.imageTargetName = "card2";
            orcs.datasetName = "cards";
            sessions.currentSession.CreateEncounter("card2", orcs);
            sessions.DatabaseSaveEncounterToSession(orcs);
        });
        RunUntil(() => Count("select count(*) from encounterinsession") == 2);
        // Both campaign columns hold the session's own campaign, and the first placement gets
        // order 0.
        Assert.Equal(new object[] { Camp, Camp, Intro, "cards", 0 },
            Rows("select campaign1, campaign2, session, dataset, \"order\" from encounterinsession where encounter = $1 and imagetarget = 'card2'", User + "702").Single());
        Do(() => sessions.DatabaseDeleteEncounterFromSession(sessions.currentSession.GetEncounter("card1")));
        RunUntil(() => Count("select count(*) from encounterinsession") == 1);

        // Opened again, the session holds what the database holds.
        BackToSessions(1);
        // Reopening reloads from the database, so only the card2 placement remains.
        Edit("Intro", 1);
        Assert.Equal(new[] { "card2" }, sessions.currentSession.GetMarkersInSession());
        Assert.Equal("Orcs", sessions.currentSession.GetEncounter("card2").name);
    }

    [Fact]
    public void OpensASessionWithALinkToAnEncounterOutsideTheCampaign()
    {
        FirstWithIntro();
        Campaign(User + "200", "Other");
        EncounterRow(User + "200", User + "703", "Stray", "forest1");
        // The values link encounter 703 of the other campaign into Intro, on marker card2.
        Rows("insert into encounterinsession values ($1, $2, $3, $4, 'cards', 'card2', false, 0)", Camp, User + "200", User + "703", Intro);
        OpenKit();
        OpenCampaign("First", 1);

        // The link whose encounter is not among the campaign's is skipped; the rest load.
        Edit("Intro", 1);
        Assert.Equal(new[] { "card1" }, sessions.currentSession.GetMarkersInSession());
    }

    [Fact]
    public void SessionFindsItsEncountersByMarkerNameAndId()
    {
        // The Session is built directly, so these checks involve no database.
        Session session = new Session("Intro", "", "v", Intro, 0);
        ChosenStageData ambush = new ChosenStageData { stateID = "s2", stateName = "Ambush" };
        Encounter goblins = new Encounter { encounterID = "e1", name = "Goblins", assetBundleUsed = "forest1_03", datasetName = "cards", prefabUsed = "Camp", imageTargetName = "card1" };
        goblins.approachData.Add(ambush);
        // s1 is added after s2 on purpose; the later check expects the copy to list s1 first.
        goblins.approachData.Add(new ChosenStageData { stateID = "s1" });
        Encounter orcs = new Encounter { encounterID = "e2", name = "Orcs", assetBundleUsed = "cave1_01", datasetName = "cavecards", prefabUsed = "Cave", imageTargetName = "card2" };
        session.CreateEncounter("card1", goblins);
        session.CreateEncounter("card2", orcs);
        // A second encounter on card1 is ignored, because the marker keeps its first encounter.
        session.CreateEncounter("card1", orcs);

        // A marker keeps the first encounter put on it, as a copy with its states in order.
        Assert.Equal("Goblins", session.GetEncounter("card1").name);
        Assert.NotSame(goblins, session.GetEncounter("card1"));
        Assert.Equal(new[] { "s1", "s2" }, session.GetEncounter("card1").approachData.Select(_s => _s.stateID));
        Assert.Null(session.GetEncounter("card3"));
        // The lookups by name and by id match regardless of letter case: "ORCS", "E2" and "orcs"
        // all find Orcs.
        Assert.Equal("e2", session.GetEncounterFromEncounterName("ORCS").encounterID);
        Assert.Null(session.GetEncounterFromEncounterName("Trolls"));
        Assert.Equal("Orcs", session.GetEncounterFromEncounterID("E2").name);
        Assert.Equal("card1", session.GetMarkerNameFromState(ambush));
        Assert.Equal("Cave", session.GetPrefabNameFromEncounterName("orcs"));
        // The asset bundles come out per encounter, in marker order, each followed by its dataset
        // name.
        Assert.Equal(new[] { "forest1_03", "cards", "cave1_01", "cavecards" }, session.GetEncounterAssetBundles());
        Assert.Equal(new[] { "cards", "cavecards" }, session.GetDataSetsRequired());
        Assert.Equal(new[] { "card1", "card2" }, session.GetMarkersInSession());
        // The match goes by name, asset bundle and prefab; a different encounterID still matches,
        // while a different bundle does not.
        Assert.True(session.DoesSessionContainEncounter(new Encounter { name = "Goblins", assetBundleUsed = "forest1_03", prefabUsed = "Camp", encounterID = "other" }));
        Assert.False(session.DoesSessionContainEncounter(new Encounter { name = "Goblins", assetBundleUsed = "forest1_04", prefabUsed = "Camp" }));
        session.SetEncounterVisibility("card2", true);
        // An unknown marker is ignored without an exception.
        session.SetEncounterVisibility("card9", true);
        Assert.True(session.GetEncounter("card2").isVisible);
    }
}
