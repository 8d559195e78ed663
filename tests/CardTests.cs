using System.Collections.Generic;
using System.Linq;
using BugsnagUnity;
using Evleren.Ardent.Data;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Assigning cards to the encounters of the session being edited (EncounterDragDrop).</summary>
public class CardTests : ClientTest
{
    public CardTests(BackendFixture _backend) : base(_backend) { }

    /// <summary>A bundle on the server whose card assets each carry a sprite named after the card.</summary>
    private static void UploadCards(string _bundle, params string[] _cards)
    {
        AssetBundle.WriteFile(AssetTests.ServerBundle(_bundle), _cards.Select(_c => "assets/cards/" + _c + ".prefab").ToArray());
        GameObject holder = new GameObject("CardAssets");
        holder.SetActive(false);
        foreach (string card in _cards)
        {
            GameObject asset = ClientScene.Child(holder.transform, card);
            Sprite sprite = Sprite.Create(new Texture2D(4, 4, TextureFormat.ARGB32, false), new Rect(0, 0, 4, 4), new Vector2(0f, 0f));
            sprite.name = card;
            asset.AddComponent<SpriteRenderer>().sprite = sprite;
            AssetBundle.RegisterAsset(_bundle + "standalonelinux64", "assets/cards/" + card + ".prefab", asset);
        }
    }

    /// <summary>A user's press on the item's button.</summary>
    private static void Press(GameObject _item)
    {
        Do(() => _item.GetComponentInChildren<Button>().OnPointerClick(new PointerEventData(EventSystem.current)));
    }

    private static List<GameObject> Items(ScrollRect _list)
    {
        return Enumerable.Range(0, _list.content.childCount).Select(_i => _list.content.GetChild(_i).gameObject).ToList();
    }

    private static GameObject Item(ScrollRect _list, string _label)
    {
        return Items(_list).FirstOrDefault(_i => _i.GetComponentInChildren<Text>().text == _label);
    }

    private List<object[]> SessionCards()
    {
        return Rows("select encounter, imagetarget, dataset from encounterinsession where session = $1 order by encounter", "s1");
    }

    /// <summary>
    /// A campaign of three encounters whose session holds two cards, one of them no longer in its pack; the user's
    /// card packs (one not on the server, one not released yet) and a stage pack; then the session opened to edit.
    /// </summary>
    private EncounterDragDrop EditSession()
    {
        Rows("insert into product (product, name, productcategory, productversion) values ($1, $2, 'Cards', 1), ($3, $4, 'Cards', 2), ('siren', 'Siren', 'Stage', 1)",
            "forestcards", "Forest Cards", "dungeoncards", "Dungeon Cards");
        Rows("insert into product (product, name, productcategory, productversion, date) values ('futurecards', 'Future Cards', 'Cards', 1, '2999-01-01 00:00:00')");
        Rows("insert into campaign (campaign, campaignname) values ('c1', 'Campaign')");
        Rows("insert into campaignincludesencounter (campaign, encounter, encountername, product, asset, usedproductversion) values " +
            "('c1', 'e1', 'Ambush', 'forest', 'Camp', 1), ('c1', 'e2', 'Market', 'forest', 'Square', 1), ('c1', 'e3', 'Lost', 'forest', 'Cave', 1)");
        Rows("insert into sessionisincampaign (campaign, session, sessionname, date) values ('c1', 's1', 'Session', '2024-01-01 00:00:00')");
        Rows("insert into encounterinsession (campaign1, campaign2, encounter, session, dataset, imagetarget, isvisible, \"order\") values " +
            "('c1', 'c1', 'e1', 's1', 'forestcards_01', 'HF_Forest_Room_Hideout', true, 0), ('c1', 'c1', 'e3', 's1', 'forestcards_01', 'HF_Forest_Gone', true, 0)");
        UploadCards("forestcards_01", "HF_Forest_Path_Archway", "HF_Forest_Room_Hideout", "HF_Forest_Party");

        RunUntil(() => SceneManager.loadedScenes.Contains(ClientScene.BuildScenes[2]));
        Do(() => scene.Load("GMCreationKit"));
        // The creation kit opens on the user's first campaign; the user picks the session and presses edit.
        RunUntil(() => scene.campaignManager.currentCampaign != null && CreationKitUIController.Instance.sessionManager != null);
        Do(() => scene.sessionManager.LoadSessionToEdit(new Session("Session", "", Application.unityVersion, "s1", 0)));
        Do(() => scene.sessionManager.EditSelectedSession());
        RunUntil(() => Items(scene.encounterDragDrop.gridList).Count == 1 && Item(scene.sessionManager.editSessionScrollRect, "Market") != null);
        return scene.encounterDragDrop;
    }

    [Fact]
    public void PackCardIsAssignedOnceAndAPackNotOnTheServerDropsOut()
    {
        EncounterDragDrop cards = EditSession();

        // The user's released card packs and Print and Play; a pack whose bundle is not on the server drops out.
        Press(Item(scene.sessionManager.editSessionScrollRect, "Market"));
        RunUntil(() => Items(cards.dataSetList).Count == 3);
        Assert.Equal(new[] { "Forest Cards", "Dungeon Cards", "Print and Play | High Fantasy" }, Items(cards.dataSetList).Select(_i => _i.GetComponentInChildren<Text>().text));
        Press(Item(cards.dataSetList, "Dungeon Cards"));
        RunUntil(() => Item(cards.dataSetList, "Dungeon Cards") == null && AssetTests.Shown("Failed"));

        // A pack lists its cards but no party card; the session's card is shown but cannot be picked.
        Press(Item(cards.dataSetList, "Forest Cards"));
        RunUntil(() => Items(cards.imageTargetList).Count == 2);
        Assert.Equal(new[] { "HF_Forest_Path_Archway", "HF_Forest_Room_Hideout" }, Items(cards.imageTargetList).Select(_i => _i.name));
        Assert.False(Items(cards.imageTargetList)[1].GetComponent<Button>().interactable);
        Press(Items(cards.imageTargetList)[0]);
        RunUntil(() => SessionCards().Count == 3 && Items(cards.gridList).Count == 2);
        Assert.Equal(new object[] { "e2", "HF_Forest_Path_Archway", "forestcards_01" }, SessionCards()[1]);

        // A card already used shows the dialogue and assigns nothing.
        Do(() => cards.AssignMarkerFinish("HF_Forest_Path_Archway"));
        Assert.True(AssetTests.Shown("Card Already Used"));
        Assert.Contains(Bugsnag.notified, _e => _e.Message.Contains("HF_Forest_Path_Archway"));
        Assert.Equal(3, SessionCards().Count);
    }

    [Fact]
    public void SessionCardsShowComeFromPrintAndPlayAndAreRemoved()
    {
        // The session's card is shown; the one missing from its pack is dropped with a notice.
        EncounterDragDrop cards = EditSession();
        Assert.Equal("Ambush", Items(cards.gridList)[0].GetComponentInChildren<Text>().text);
        Assert.True(AssetTests.Shown("Encounter"));

        // Print and Play gathers its cards from every card pack.
        UploadCards("dungeoncards_02", "HF_Dungeon_Hero_Rogue");
        Press(Item(scene.sessionManager.editSessionScrollRect, "Market"));
        RunUntil(() => Items(cards.dataSetList).Count == 3);
        Press(Item(cards.dataSetList, "Print and Play | High Fantasy"));
        RunUntil(() => Items(cards.imageTargetList).Count == 3);
        Assert.Equal(new[] { "HF_Forest_Path_Archway", "HF_Forest_Room_Hideout", "HF_Dungeon_Hero_Rogue" }, Items(cards.imageTargetList).Select(_i => _i.name));
        Assert.False(Items(cards.imageTargetList)[1].GetComponent<Button>().interactable);
        Press(Items(cards.imageTargetList)[2]);
        RunUntil(() => SessionCards().Count == 3 && Items(cards.gridList).Count == 2);
        Assert.Equal(new object[] { "e2", "HF_Dungeon_Hero_Rogue", "dungeoncards_02" }, SessionCards()[1]);

        // A card's button takes it off the session.
        Press(Item(cards.gridList, "Market"));
        RunUntil(() => SessionCards().Count == 2 && Items(cards.gridList).Count == 1 && Item(scene.sessionManager.editSessionScrollRect, "Market") != null);

        // With no card left, cancelling an assignment in Available Cards shows the session editor again, with every
        // encounter placeable.
        Press(Item(cards.gridList, "Ambush"));
        RunUntil(() => SessionCards().Count == 1 && Items(cards.gridList).Count == 0 && Item(scene.sessionManager.editSessionScrollRect, "Ambush") != null);
        Press(Item(scene.sessionManager.editSessionScrollRect, "Market"));
        RunUntil(() => Items(cards.dataSetList).Count == 3);
        Assert.False(scene.sessionManager.editSessionMenu.activeSelf);
        Do(() => ClientScene.Get<GameObject>(CreationKitUIController.Instance, "m_availableCardsMenu").transform.Find("CancelCardAssign").GetComponent<Button>().onClick.Invoke());
        RunUntil(() => Items(scene.sessionManager.editSessionScrollRect).Count == 3);
        Assert.True(scene.sessionManager.editSessionMenu.activeSelf);
        Assert.Equal(new[] { "Ambush", "Market", "Lost" }, Items(scene.sessionManager.editSessionScrollRect).Select(_i => _i.GetComponentInChildren<Text>().text));
    }
}
