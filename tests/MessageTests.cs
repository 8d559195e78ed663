/*
 * Tests a desktop notification client against a relay, plus the client's chat, character, dice,
 * news and analytics data. NotifierTests drives DesktopNotifier on the engine's main thread
 * through Do and gathers what it delivers through a static callback. A raw UDP peer talks to the
 * relay in plain text, registering with "Register:topic" and publishing with "Publish:topic:json".
 * The relay has no completion signal, so fixed sleeps and frame steps give commands time to land.
 * MessageDataTests checks equality rules, byte round trips, database row conversions, UI panels,
 * and that each analytics event type writes exactly one row to the analyticsevent table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Evleren.Ardent.Data;
using Evleren.Core.Postgres.Datatypes;
using Firebase.Analytics;
using Firebase.Auth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Wellatec.Core.Analytics;
using Wellatec.Core.Analytics.DataTypes;
using Wellatec.Core.Notifications;
using Xunit;

/// <summary>DesktopNotifier against the relay started from server/ (a plain UDP peer stands for another client).</summary>
public class NotifierTests : ClientTest, IClassFixture<RelayFixture>
{
    /// <summary>
    /// Every flat string-to-string message the notifier hands back is appended here in arrival
    /// order, so tests address payloads by index.
    /// </summary>
    private readonly List<IDictionary<string, string>> m_received = new List<IDictionary<string, string>>();
    /// <summary>
    /// Binding to port 0 lets the OS pick a free loopback port for the peer that plays the other
    /// client.
    /// </summary>
    private readonly UdpClient m_peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    /// <summary>
    /// The RelayFixture parameter is otherwise unused; requesting it makes xUnit start the relay
    /// before any test in the class runs.
    /// </summary>
    public NotifierTests(BackendFixture _backend, RelayFixture _relay) : base(_backend)
    {
        Do(() =>
        {
            // The callback is a static hook, so each test instance points it at its own list
            // before Setup brings the notifier up.
            DesktopNotifier.messageReceivedCallback = m_received.Add;
            DesktopNotifier.Setup();
        });
    }

    /// <summary>
    /// Shutdown order matters: subscriptions are cleared first, then the notifier is disposed
    /// without restarting, so the next test starts with no subscriptions.
    /// </summary>
    public override void Dispose()
    {
        Do(() =>
        {
            DesktopNotifier.UnsubscribeFromAllTopics();
            DesktopNotifier.DisposeResources(false);
        });
        // As in the restart test, two frames let the disposal finish before the peer socket and
        // the backend go away.
        EngineLoop.RunFrames(2);
        m_peer.Dispose();
        base.Dispose();
    }

    /// <summary>Lets the notifier's send thread hand its queued messages to the relay.</summary>
    private static void Flush()
    {
        // A fixed 300 ms wait. Tests call this before the peer publishes whenever an unsubscribe
        // or subscribe must already have reached the relay.
        Thread.Sleep(300);
    }

    /// <summary>No further message reaches the client for a while.</summary>
    private void AssertNothingMore(int _count)
    {
        // Runs frames until one more message than _count arrives or the limit passes, then
        // requires the count to be unchanged, so any late delivery fails the test.
        EngineLoop.RunUntil(() => m_received.Count > _count, 1);
        Assert.Equal(_count, m_received.Count);
    }

    /// <summary>
    /// Turns a received message back into a typed payload.
    /// </summary>
    private T Received<T>(int _index)
    {
        // Round-tripping the flat dictionary through a JObject lets Json.NET map its string values
        // back onto T's fields.
        return JObject.FromObject(m_received[_index]).ToObject<T>();
    }

    [Fact]
    public void SubscribersGetEachPublishUntilTheyUnsubscribe()
    {
        ArdentMessage message = new ArdentMessage("chat1", "Ryn", "Party: Dusk", "k1", "c2VjcmV0");
        string payload = JsonConvert.SerializeObject(new ArdentMessageData(message));
        // Registering the peer for chat means it receives every chat publish, including those the
        // client sends.
        RelayFixture.Send(m_peer, "Register:chat");
        Do(() =>
        {
            DesktopNotifier.SubscribeToTopic("chat");
            DesktopNotifier.SubscribeToTopic("chat");
            // The party subscription is what lets the peer's party publish below reach the client.
            DesktopNotifier.SubscribeToTopic("party");
            DesktopNotifier.PublishNotification("chat", payload);
        });
        // The peer gets exactly the payload text the client published, with no topic prefix.
        Assert.Equal(payload, RelayFixture.Receive(m_peer));
        RelayFixture.Send(m_peer, "Publish:party:" + JsonConvert.SerializeObject(new KickedFromCampaign { campaignName = "Dusk", characterName = "Ryn" }));
        // Two messages are expected: the client's own chat publish echoed back, and the peer's
        // party publish.
        RunUntil(() => m_received.Count == 2);

        // The publisher hears its own message once, although it subscribed twice.
        Assert.True(Received<ArdentMessageData>(0).ToArdentMessage() == message);
        // The type travels as the enum's integer value written as text.
        Assert.Equal(((int)EArdentNotificationType.ArdentMessage).ToString(), m_received[0]["notificationType"]);
        Assert.Equal("Ryn", m_received[1]["characterName"]);

        // From here the client stays subscribed to party only, so of publishes 3 and 4 only the
        // one with "n" = "4" is delivered, as the third entry.
        Do(() => DesktopNotifier.UnsubscribeFromTopic("chat"));
        Flush();
        RelayFixture.Send(m_peer, "Publish:chat:{\"n\":\"3\"}");
        RelayFixture.Send(m_peer, "Publish:party:{\"n\":\"4\"}");
        RunUntil(() => m_received.Count == 3);
        Assert.Equal("4", m_received[2]["n"]);

        // With no topics left, the client receives neither 5 nor 6. The peer, registered only for
        // chat, hears its own chat publishes 3 and 6 in order and never the party ones.
        Do(() => DesktopNotifier.UnsubscribeFromAllTopics());
        Flush();
        RelayFixture.Send(m_peer, "Publish:party:{\"n\":\"5\"}");
        RelayFixture.Send(m_peer, "Publish:chat:{\"n\":\"6\"}");
        Assert.Equal("{\"n\":\"3\"}", RelayFixture.Receive(m_peer));
        Assert.Equal("{\"n\":\"6\"}", RelayFixture.Receive(m_peer));
        AssertNothingMore(3);
    }

    [Fact]
    public void QueuedMessagesReachTheRelayInOrderWhileTheSendThreadTakesThem()
    {
        // Each frame (at 60 a second) subscribes, publishes and unsubscribes while the send thread empties the queue.
        RelayFixture.Send(m_peer, "Register:load");
        Flush();
        List<int> frames = new List<int>();
        // Reading runs in parallel with the frame loop. It stops at 300 messages or when Receive
        // returns null.
        Task receiving = Task.Run(() =>
        {
            for (string message; frames.Count < 300 && (message = RelayFixture.Receive(m_peer)) != null; )
            {
                // Each payload's "i" is the frame number that published it.
                frames.Add(int.Parse(JObject.Parse(message)["i"].ToString()));
            }
        });
        for (int i = 0; i < 300; i++)
        {
            Do(() =>
            {
                // A fresh topic per frame is subscribed and dropped around the publish, so topic
                // commands and messages interleave in the queue the send thread drains.
                DesktopNotifier.SubscribeToTopic("t" + Time.frameCount);
                DesktopNotifier.PublishNotification("load", "{\"i\":\"" + Time.frameCount + "\"}");
                DesktopNotifier.UnsubscribeFromTopic("t" + Time.frameCount);
            });
            // Stepping the loop advances Time.frameCount, so each iteration publishes a higher
            // number.
            EngineLoop.Step();
            Thread.Sleep(16);
        }
        receiving.Wait();
        Assert.Equal(300, frames.Count);
        // Comparing with the sorted list shows the messages reached the relay in the order they
        // were queued.
        Assert.Equal(frames.OrderBy(_f => _f), frames);
    }

    [Fact]
    public void EveryPayloadArrivesWithItsFieldsTextsAndType()
    {
        PlayerCharacter knight = MessageDataTests.Knight();
        ArdentMessage message = new ArdentMessage("chat1", "Ryn", "Party", "k1", "c2VjcmV0");
        // One payload per notification type; the distinct-count assertion below requires this.
        INotificationBase[] payloads =
        {
            new AmbienceNotification(new DBAmbienceState { campaign = "c1", session = "s1", character = "k1", ambience = "Rain", parameters = "wind:0.5" }),
            new AmbienceParameterChange { ambience = "Rain", parameterName = "wind", value = 0.25f, global = true },
            new ArdentMessageData(message),
            new CharacterStatusData { characterStatusOwner = "u1", statusEffects = { new CharacterStatuses { statusName = "Stunned", statusIndex = 2 } } },
            new ChosenViewState { sessionID = "s1", campaignID = "c1", stateID = "st1", markerID = "m1", isVisible = true },
            new ErrorLog { accountName = "Ryn", errorMessage = "Lost: the map" },
            new KickedFromCampaign { campaignName = "Dusk", characterName = "Ryn" },
            new LoggedInViaCode(),
            new MessagesRestored { restoringAlias = "Ash", campaign = "c1" },
            new PartyData { ardentParty = new ArdentPartyDataMessage { playerCharacters = { knight } } },
            new PlayerCharacterData(knight),
            new PlayerLeftCampaign { campaignName = "Dusk" },
        };
        Do(() =>
        {
            DesktopNotifier.SubscribeToTopic("c1");
            foreach (INotificationBase payload in payloads)
            {
                DesktopNotifier.PublishNotification("c1", JsonConvert.SerializeObject(payload));
            }
        });
        // Each publish on c1 comes back to the subscribed publisher, so the count matches the
        // array length.
        RunUntil(() => m_received.Count == payloads.Length);

        Assert.Equal(payloads.Length, payloads.Select(_p => _p.NotificationType()).Distinct().Count());
        // Delivery order matches publish order, and each message carries its own type compared as
        // text.
        Assert.Equal(payloads.Select(_p => _p.NotificationType().ToString()), m_received.Select(_d => _d["notificationType"]));
        // The ambience state's fields arrive as top-level keys of the flat dictionary.
        Assert.Equal(("Rain", "wind:0.5", "k1"), (m_received[0]["ambience"], m_received[0]["parameters"], m_received[0]["character"]));
        // A float and a bool arrive as their string forms, "0.25" and "True".
        Assert.Equal(("0.25", "True"), (m_received[1]["value"], m_received[1]["global"]));
        Assert.True(Received<ArdentMessageData>(2).ToArdentMessage() == message);
        Assert.Equal("You have received a new message from Ryn.", Received<ArdentMessageData>(2).NotificationMessage());
        // A nested list arrives as a JSON string inside the flat dictionary and needs a second
        // deserialization; the party data at index 9 works the same way.
        Assert.Equal("Stunned", JsonConvert.DeserializeObject<List<CharacterStatuses>>(m_received[3]["statusEffects"])[0].statusName);
        Assert.True(Received<ChosenViewState>(4).isVisible);
        // The error title embeds the running Application.version.
        Assert.Equal("Ryn Threw an Error on Version " + Application.version, Received<ErrorLog>(5).NotificationTitle());
        Assert.Equal("Lost: the map", Received<ErrorLog>(5).NotificationMessage());
        Assert.Equal("Your Character; Ryn has been removed from the campaign; Dusk", Received<KickedFromCampaign>(6).NotificationMessage());
        Assert.Equal("Your messages with Ash have been restored.", Received<MessagesRestored>(8).NotificationMessage());
        Assert.True(JsonConvert.DeserializeObject<ArdentPartyDataMessage>(m_received[9]["ardentParty"]).playerCharacters[0] == knight);
        PlayerCharacterData character = Received<PlayerCharacterData>(10);
        // The character payload renames fields: hpAnimDataName "Idle" becomes animDataName, and
        // hpDisplayName "Healthy" becomes animDisplayName. campaignID is null because Knight sets
        // none.
        Assert.Equal(("Idle", "Healthy", "dark_knight_03", null), (character.animDataName, character.animDisplayName, character.assetBundleNameMessage, character.campaignID));
        // The text uses the character's name, "Sir Ryn".
        Assert.Equal("A New Character has been received for Sir Ryn.", character.NotificationMessage());
        Assert.Equal("A player has left your campaign; Dusk", Received<PlayerLeftCampaign>(11).NotificationMessage());
    }

    [Fact]
    public void DisposeResourcesRestartsWithTheSavedTopicsOrStaysDown()
    {
        RelayFixture.Send(m_peer, "Register:dice");
        // The flush lets the dice subscription reach the relay before the restart.
        Do(() => DesktopNotifier.SubscribeToTopic("dice"));
        Flush();
        // With no argument, disposal restarts the notifier with the topics it had saved. Two
        // frames and a flush later, the peer's roll of 17 still reaches the client.
        Do(() => DesktopNotifier.DisposeResources());
        EngineLoop.RunFrames(2);
        Flush();
        RelayFixture.Send(m_peer, "Publish:dice:{\"roll\":\"17\"}");
        RunUntil(() => m_received.Count == 1);
        Assert.Equal("17", m_received[0]["roll"]);

        // Passing false keeps the notifier down: the client's roll 3 never reaches the relay, and
        // the peer's roll 4 is not delivered to the client.
        Do(() => DesktopNotifier.DisposeResources(false));
        EngineLoop.RunFrames(2);
        Do(() => DesktopNotifier.PublishNotification("dice", "{\"roll\":\"3\"}"));
        Flush();
        RelayFixture.Send(m_peer, "Publish:dice:{\"roll\":\"4\"}");
        // The 17 read here is the peer's own earlier publish, echoed back because it is registered
        // for dice and still waiting on its socket.
        Assert.Equal("{\"roll\":\"17\"}", RelayFixture.Receive(m_peer));
        Assert.Equal("{\"roll\":\"4\"}", RelayFixture.Receive(m_peer));
        AssertNothingMore(1);
    }
}

/// <summary>DesktopNotifier with no relay running.</summary>
public class NotifierSilenceTests : ClientTest
{
    /// <summary>
    /// No RelayFixture is requested here, so nothing answers the notifier.
    /// </summary>
    public NotifierSilenceTests(BackendFixture _backend) : base(_backend) { }

    [Fact]
    public void DisposeResourcesDoesNotHangTheMainThreadWhenTheRelayIsSilent()
    {
        Do(() =>
        {
            DesktopNotifier.Setup();
            DesktopNotifier.DisposeResources(false);
        });
        // Frames run on a worker task, so a blocked disposal shows up as a timeout instead of
        // hanging the test run.
        Task frames = Task.Run(() => EngineLoop.RunFrames(2));
        Assert.True(frames.Wait(3000), "DisposeResources blocked the main thread");
    }
}

/// <summary>Chat, party and character data, dice, news and analytics events.</summary>
public class MessageDataTests : ClientTest
{
    public MessageDataTests(BackendFixture _backend) : base(_backend) { }

    /// <summary>
    /// Returns a fresh instance on each call, so tests may mutate it. Its asset bundle name, health
    /// names and skin tone are checked by the conversion and analytics tests.
    /// </summary>
    public static PlayerCharacter Knight()
    {
        return new PlayerCharacter
        {
            characterOwner = "u1", characterName = "Sir Ryn", iconName = "knight_icon", assetBundleName = "dark_knight_03",
            prefabName = "Knight", hpAnimDataName = "Idle", hpDisplayName = "Healthy", skinToneHex = "#A0522D", characterID = "k1",
        };
    }

    /// <summary>
    /// Wrapping the assignment in activate and deactivate runs the field's edit cycle, so
    /// end-of-edit handling sees the text; the empty-field default below depends on this.
    /// </summary>
    private static void Type(InputField _field, string _text)
    {
        _field.ActivateInputField();
        _field.text = _text;
        _field.DeactivateInputField();
    }

    [Fact]
    public void ChatMessagesCompareByTheirFields()
    {
        ArdentMessage message = new ArdentMessage("chat1", "Ryn", "Party", "k1", "c2VjcmV0");
        ArdentMessage copy = new ArdentMessageData(message).ToArdentMessage();
        // Equality compares fields, and a copy rebuilt from its data form is equal both by
        // operator and Equals, and is found by Contains.
        Assert.True(message == copy && message.Equals(copy));
        Assert.Contains(copy, new List<ArdentMessage> { message });
        // Name comparison is case-sensitive: "ryn" differs from "Ryn".
        Assert.True(message != new ArdentMessage("chat1", "ryn", "Party", "k1", "c2VjcmV0"));
        Assert.False(message == null || message.Equals("Ryn"));
        Assert.Equal("Ryn", message.GetName());

        DecryptedMessage hello = new DecryptedMessage { alias = "Ryn", dateTime = "2024-05-01 10:00", message = "Hi", senderUserId = "u1", recipientUserId = "u2" };
        DecryptedMessage sameOtherAlias = new DecryptedMessage { alias = "Ash", dateTime = "2024-05-01 10:00", message = "Hi", senderUserId = "u1", recipientUserId = "u2" };
        DecryptedMessage reply = new DecryptedMessage { alias = "Ash", dateTime = "2024-05-01 10:01", message = "Hi", senderUserId = "u2", recipientUserId = "u1" };
        // DecryptedMessage equality ignores alias: only the alias differs, and the two are equal.
        Assert.True(hello.Equals(sameOtherAlias));
        Assert.False(hello.Equals(reply) || hello.Equals(null));

        MessageComparer comparer = new MessageComparer();
        // Distinct keeps the first of an equal pair, so sameOtherAlias is dropped and the reply
        // survives.
        Assert.Equal(new[] { hello, reply }, new[] { hello, sameOtherAlias, reply }.Distinct(comparer));
        Assert.False(comparer.Equals(hello, null) || comparer.Equals(null, hello));
        // Two nulls compare equal; null against a message does not.
        Assert.True(comparer.Equals(null, null));
    }

    [Fact]
    public void PartyAndCharacterDataConvert()
    {
        PlayerCharacter knight = Knight();
        PlayerCharacter stunned = Knight();
        stunned.hasStatusEffect = true;
        stunned.statusEffectName = "Stunned";
        // Character equality ignores the status effect fields, and hashing agrees, so the set
        // keeps one entry.
        Assert.True(knight == stunned);
        Assert.Single(new HashSet<PlayerCharacter> { knight, stunned });
        Assert.True(knight != new PlayerCharacter { characterOwner = "u1", characterName = "Sir Ash", iconName = "knight_icon", assetBundleName = "dark_knight_03", prefabName = "Knight", characterID = "k1" });
        Assert.False(knight.Equals("Sir Ryn"));
        ArdentPartyDataMessage party = JsonConvert.DeserializeObject<ArdentPartyDataMessage>(JsonConvert.SerializeObject(new ArdentPartyDataMessage { playerCharacters = { stunned } }));
        Assert.True(party.playerCharacters.Single() == knight);
        AvailableClasses rogue = new AvailableClasses { charName = "Rogue", characterPrefab = "rogue", assetBundle = "rogue_01" };
        // isOwned takes no part in equality, while a different asset bundle makes classes unequal.
        Assert.True(rogue == new AvailableClasses { charName = "Rogue", characterPrefab = "rogue", assetBundle = "rogue_01", isOwned = true });
        Assert.True(rogue != new AvailableClasses { charName = "Rogue", characterPrefab = "rogue", assetBundle = "rogue_02" });

        CharacterStatusUpdateMessage update = new CharacterStatusUpdateMessage();
        update.characterStatuses.Add(new CharacterStatuses { statusName = "Stunned", statusIndex = 2, isActive = true });
        update.characterStatuses.Add(new CharacterStatuses { statusName = "Zoë's curse ✓", statusIndex = 70000 });
        CharacterStatusUpdateMessage received = new CharacterStatusUpdateMessage();
        received.characterStatuses.Add(new CharacterStatuses { statusName = "Old" });
        // Loading replaces the existing list ("Old" is gone). A non-ASCII name and an index above
        // 65535 survive, but isActive is not carried and comes back false.
        received.InitilizeFromByteArray(update.ToByteArray());
        Assert.Equal(new[] { ("Stunned", 2, false), ("Zoë's curse ✓", 70000, false) }, received.characterStatuses.Select(_s => (_s.statusName, _s.statusIndex, _s.isActive)));
        // An empty message clears the list.
        received.InitilizeFromByteArray(new CharacterStatusUpdateMessage().ToByteArray());
        Assert.Empty(received.characterStatuses);

        DBCharacter row = null;
        PlayerCharacter back = null;
        PlayerCharacter shortVersion = null;
        Do(() =>
        {
            // The row takes its user from the current user, so that user is set first, on the main
            // thread.
            scene.appManager.SetCurrentUser(new DBUser { user = "u9" });
            row = new DBCharacter(stunned, "c1");
            back = new DBCharacter(knight).ToCharacter();
            shortVersion = new DBCharacter(new PlayerCharacter { assetBundleName = "knight_3" }).ToCharacter();
        });
        // "dark_knight_03" splits at its last underscore into product "dark_knight" and version 3;
        // healthstate joins "Idle" and "Healthy" with a comma.
        Assert.Equal(("dark_knight", 3, "u9", "c1", "Idle,Healthy"), (row.product, row.productversion, row.user, row.campaign, row.healthstate));
        Assert.Equal(("dark_knight_03", "Idle", "Healthy", "k1", "Knight"), (back.assetBundleName, back.hpAnimDataName, back.hpDisplayName, back.characterID, back.prefabName));
        // Version 3 from "knight_3" is written back with two digits as "knight_03", and missing
        // health names come back as empty strings.
        Assert.Equal(("knight_03", "", ""), (shortVersion.assetBundleName, shortVersion.hpAnimDataName, shortVersion.hpDisplayName));
        DBCharacterStatusEffect effect = new DBCharacterStatusEffect(stunned);
        // With no campaign given, campaign is empty, not null.
        Assert.Equal(("k1", "Stunned", ""), (effect.character, effect.activestatuseffects, effect.campaign));

        DBCampaignData recent = new DBCampaignData(new DBRecentlyRunCampaignData { user = "u1", charactername = "Sir Ryn", campaign = "c1", session = "s1", date = "2024-05-01" });
        // From a recent-run record, the character, campaign and session are copied, isactive is
        // false and lastrundate stays null.
        Assert.Equal(("Sir Ryn", "c1", "s1", false, null), (recent.charactername, recent.campaign, recent.session, recent.isactive, recent.lastrundate));
        DBCampaignData fresh = new DBCampaignData(new DBCampaign { campaign = "c2", campaignname = "Dusk", description = "Rain" }, new DBSession { session = "s2", sessionname = "One" }, "u1");
        // Built from a campaign, a session and a user, the row has no character.
        Assert.Equal(("c2", "Dusk", "Rain", "s2", "One", "u1", null), (fresh.campaign, fresh.campaignname, fresh.campaigndescription, fresh.session, fresh.sessionname, fresh.user, fresh.character));
    }

    [Fact]
    public void ByteBufferWritesAndReadsUpToItsLastByte()
    {
        // The buffer (Evleren.Core.Utils.ByteWrap) is internal: it is driven through reflection.
        byte[] data = new byte[8];
        // An 8-byte array backs the buffer.
        object wrap = Activator.CreateInstance(typeof(CharacterStatusUpdateMessage).Assembly.GetType("Evleren.Core.Utils.ByteWrap"), data);
        // Local helper that invokes a public buffer method by name with the given arguments.
        object Call(string _method, params object[] _args) => wrap.GetType().GetMethod(_method).Invoke(wrap, _args);
        // The first four writes fill all 8 bytes: 1 + 1 + 2 + 4, with the char taking the two
        // bytes its round trip needs.
        Call("SetUByte", (byte)200);
        Call("SetSByte", (sbyte)-2);
        Call("SetChar", 'Ж');
        Call("SetSInt", 123456);
        // These writes fall past the end, and so does the char after Seek(100). None of them may
        // alter the stored bytes or throw.
        Call("SetUByte", (byte)1);
        Call("SetSByte", (sbyte)1);
        Call("Seek", 100);
        Call("SetChar", 'x');
        Call("Seek", 0);
        Assert.Equal(((byte)200, (sbyte)-2, 'Ж', 123456), ((byte)Call("GetUByte"), (sbyte)Call("GetSByte"), (char)Call("GetChar"), (int)Call("GetSInt")));
        // Reads past the end yield 0 and false.
        Assert.Equal(((byte)0, (sbyte)0, false), ((byte)Call("GetUByte"), (sbyte)Call("GetSByte"), (bool)Call("GetBool")));
    }

    [Fact]
    public void DiceButtonsShowTheRollAndClearDataEmptiesThePanel()
    {
        DiceRollerHandler panel = null;
        // The panel gets one die per side count given, here a d6 and then a d20, in child order.
        Do(() => panel = scene.BuildDiceRoller(scene.transform, 6, 20));
        EngineLoop.RunFrames(1);
        DiceRoll d6 = panel.GetComponentsInChildren<DiceRoll>()[0];
        DiceRoll d20 = panel.GetComponentsInChildren<DiceRoll>()[1];
        Text[] displays = { panel.rollDisplayPortrait, panel.rollDisplayLandscapeLeft, panel.rollDisplayLandscapeRight };
        // A fresh die shows its label, a count of 1 and a modifier of 0.
        Assert.Equal(("D20", "1", "0"), (d20.diceButton.GetComponentInChildren<Text>().text, d20.diceNumber.text, d20.rollmodifier.text));

        Do(d20.diceButton.onClick.Invoke);
        Assert.InRange(int.Parse(displays[0].text), 1, 20);
        // All three displays, portrait and both landscape, show the same text.
        Assert.All(displays, _d => Assert.Equal(displays[0].text, _d.text));

        foreach ((string count, string modifier) in new[] { ("3", "2"), ("2", "-1") })
        {
            Do(() =>
            {
                Type(d6.diceNumber, count);
                Type(d6.rollmodifier, modifier);
                d6.diceButton.onClick.Invoke();
            });
            // The landscape text reads like "4 + 2 + 5 + 2 = 13" for three dice and modifier 2.
            // Splitting on " = " and then " + " gives the rolls first, then one modifier term (a
            // negative one appears as "-1").
            string[] sides = displays[1].text.Split(" = ");
            string[] terms = sides[0].Split(" + ");
            int[] rolls = terms.Take(int.Parse(count)).Select(int.Parse).ToArray();
            Assert.Equal(modifier, terms.Skip(rolls.Length).Single());
            Assert.All(rolls, _r => Assert.InRange(_r, 1, 6));
            Assert.Equal(rolls.Sum() + int.Parse(modifier), int.Parse(sides[1]));
        }

        // A field left empty goes back to its default.
        Do(() => Type(d6.diceNumber, ""));
        Assert.Equal("1", d6.diceNumber.text);
        Do(panel.ClearData);
        Assert.All(displays, _d => Assert.Equal("", _d.text));
        // Clearing empties the displays and resets every count to 1 and every modifier to 0.
        Assert.Equal(("1", "1", "0"), (d6.diceNumber.text, d20.diceNumber.text, d20.rollmodifier.text));
        // A cleared die rolls one die with no modifier.
        Do(d6.diceButton.onClick.Invoke);
        // A single die with no modifier shows a bare number.
        Assert.InRange(int.Parse(displays[0].text), 1, 6);
    }

    [Fact]
    public void NewsItemsAndSessionInfoShowTheirTexts()
    {
        GameObject prefab = scene.Prefab("NewsFeedItem", typeof(NewsFeedItem));
        // Fill runs on the prefab, so every instance inherits its wired references.
        scene.Fill(prefab.GetComponent<NewsFeedItem>());
        NewsFeedItem item = null;
        EncountersInSessions info = null;
        Do(() =>
        {
            item = UnityEngine.Object.Instantiate(prefab, scene.transform).GetComponent<NewsFeedItem>();
            item.SetHeader("Patch 1.2");
            item.SetDate("2024-05-01");
            item.SetBody("New dice.");
            info = Host.ClientScene.Child(scene.transform, "EncountersInSessions", true).AddComponent<EncountersInSessions>();
            scene.Fill(info);
            // The second update replaces the first text rather than appending to it.
            info.UpdateDisplayInfo("3 encounters");
            info.UpdateDisplayInfo("2 encounters");
        });
        string[] texts = item.GetComponentsInChildren<Text>().Select(_t => _t.text).ToArray();
        Assert.Equal(new[] { "Patch 1.2", "2024-05-01", "New dice." }, texts);
        // The setters change only the instance; the prefab's texts stay empty.
        Assert.All(prefab.GetComponentsInChildren<Text>(true), _t => Assert.Equal("", _t.text));
        Assert.Equal("2 encounters", info.mainText.text);
    }

    [Fact]
    public void EachAnalyticsLogPostsItsEventUnlessTheGateIsClosed()
    {
        FirebaseUser user = Run(() => FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync("ryn@example.com", "secret1"));
        DBSession session = new DBSession { session = "s1", sessionname = "One", date = "2024-05-01", containssubscriptionassets = true };
        // Clearing first makes the Firebase count below reflect only this test.
        FirebaseAnalytics.loggedEvents.Clear();
        Do(() =>
        {
            // The dev flag is expected to suppress the store-opened event, and the debug-build
            // flag the tutorial-complete event. Both calls are repeated later with the gates open,
            // so a leak would show up as a duplicate row.
            scene.appManager.isDev = true;
            AnalyticsAccessor.LogStoreOpened();
            scene.appManager.isDev = false;
            Debug.isDebugBuild = true;
            AnalyticsAccessor.LogTutorialComplete("Dice");
            Debug.isDebugBuild = false;

            AnalyticsAccessor.LogButtonPress(new DBButtonPressEvent { buttonmethod = "Open", buttonviewmodel = "StoreVM", buttonlabel = "Store" }, "ardent_storeButton");
            AnalyticsAccessor.LogEmptySpacePress(new DBEmptySpacePressEvent());
            AnalyticsAccessor.LogAccountCreated(user);
            AnalyticsAccessor.LogUserLoggedIn(user);
            AnalyticsAccessor.LogFirstLogin(new DBUser { user = "u1", email = "ryn@example.com", visibleaccountname = "Ryn" });
            AnalyticsAccessor.LogJoinedCampaign("c1", "123456");
            AnalyticsAccessor.LogLoadedSessionPlayer(session);
            AnalyticsAccessor.LogLoadedSessionGM(session);
            AnalyticsAccessor.LogLoadedSessionSpectator(session, "654321");
            AnalyticsAccessor.LogLeftSession("s1");
            AnalyticsAccessor.LogCharacterCreated(Knight());
            AnalyticsAccessor.LogCharacterSaved(Knight());
            AnalyticsAccessor.LogCampaignCopied(new DBCampaignData { campaign = "u1c2", campaignname = "Dusk (Copy)" }, "c1");
            AnalyticsAccessor.LogStartTutorial("Dice", true);
            AnalyticsAccessor.LogTutorialComplete("Dice");
            AnalyticsAccessor.LogStoreOpened();
            AnalyticsAccessor.LogSpentVirtualCurrency("hat");
            AnalyticsAccessor.LogStoreItemSelected("hat");
            AnalyticsAccessor.LogStoreListView("packs");
            AnalyticsAccessor.LogPurchasedSubscription("gm");
            AnalyticsAccessor.LogPurchasedSparks("sparks100");
            AnalyticsAccessor.LogOpenedDynamicLink("https://example.com/d");
            AnalyticsAccessor.LogOpenedNewsDeepLink("https://example.com/n");
        });
        // Collects the table name of every concrete analytics type and sorts it ordinally,
        // matching the query's collate "C" order.
        string[] events = typeof(IARAnalyticsDataType).Assembly.GetTypes()
            .Where(_t => typeof(IARAnalyticsDataType).IsAssignableFrom(_t) && _t.IsClass)
            .Select(_t => ((IARAnalyticsDataType)Activator.CreateInstance(_t)).TableName()).OrderBy(_n => _n, StringComparer.Ordinal).ToArray();
        // Waits for at least one row per type, then runs half a unit longer so any extra rows show
        // up.
        RunUntil(() => Rows("select 1 from analyticsevent").Count >= events.Length);
        EngineLoop.RunUntil(() => false, 0.5);

        // Exact equality means each event type was posted once and the gated calls posted nothing.
        Assert.Equal(events, Rows("select eventname from analyticsevent order by eventname collate \"C\"").Select(_r => (string)_r[0]));
        // data is a JSON column; ->> pulls one field out as text.
        string Field(string _event, string _field) => (string)Rows("select data->>$2 from analyticsevent where eventname = $1", _event, _field)[0][0];
        // The session's containssubscriptionassets and date are stored as containspremiumassets
        // and sessioncreationtime.
        Assert.Equal(("True", "2024-05-01"), (Field("loadedsessiongmevent", "containspremiumassets"), Field("loadedsessiongmevent", "sessioncreationtime")));
        Assert.Equal(("c1", "u1c2"), (Field("campaigncopiedevent", "copiedcampaignid"), Field("campaigncopiedevent", "newcampaignid")));
        Assert.Equal((user.UserId, "firebase"), (Field("accountcreatedevent", "firebaseid"), Field("accountcreatedevent", "loginsource")));
        Assert.Equal("#A0522D", Field("charactersavedevent", "charskintone"));
        // The Firebase log holds one event fewer than there are rows, so one event type is not
        // forwarded to Firebase.
        Assert.Equal(events.Length - 1, FirebaseAnalytics.loggedEvents.Count);
        Assert.Contains(FirebaseAnalytics.loggedEvents, _e => _e.name == FirebaseAnalytics.EventLogin);
        // The button press goes to Firebase under the name passed in, with its label as the
        // "buttonLabel" parameter.
        Assert.Contains(FirebaseAnalytics.loggedEvents, _e => _e.name == "ardent_storeButton" && _e.parameters.Any(_p => _p.Name == "buttonLabel" && _p.Value == "Store"));
    }
}
