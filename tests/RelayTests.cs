/*
 * Exercises the UDP notification relay in two ways. RelayTests talks to the running relay process,
 * which the "relay" collection fixture shares, through two loopback sockets. RelayRuleTests skips
 * the network: its constructor puts fresh collections into the relay Program's private static
 * fields by reflection. Each rule test then enqueues one message from a fixed sender, invokes
 * ProcessNotifInfo directly, and inspects those collections and the returned parts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

[Collection("relay")]
public class RelayTests
{
    [Fact]
    public void PublishReachesEverySubscriberUntilItUnregisters()
    {
        using UdpClient first = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using UdpClient second = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // Both sockets are bound to port 0, so the system picks a free port for each and the relay
        // sees them as two distinct subscribers to topic "dice".
        RelayFixture.Send(first, "Register:dice");
        RelayFixture.Send(second, "Register:dice");
        // The pauses give the relay time to handle a registration or unregistration before the
        // next publish is sent.
        Thread.Sleep(1500);

        // Only the content after the topic, "rolled:17", is delivered, and the publisher gets it
        // too because it is also subscribed.
        RelayFixture.Send(first, "Publish:dice:rolled:17");
        Assert.Equal("rolled:17", RelayFixture.Receive(first));
        Assert.Equal("rolled:17", RelayFixture.Receive(second));

        RelayFixture.Send(second, "Unregister:dice");
        Thread.Sleep(1500);
        RelayFixture.Send(first, "Publish:dice:again");
        Assert.Equal("again", RelayFixture.Receive(first));
        // A null result means that only keep-alives arrived within 2.5 s.
        Assert.Null(RelayFixture.Receive(second, 2500));
    }
}

/// <summary>The rules of Program.ProcessNotifInfo, run on the relay's own state without the network.</summary>
public class RelayRuleTests
{
    private static readonly Type s_program = Type.GetType("Program, NotificationServer");
    private readonly Dictionary<string, List<IPEndPoint>> m_topics = new Dictionary<string, List<IPEndPoint>>();
    private readonly Dictionary<IPEndPoint, long> m_alive = new Dictionary<IPEndPoint, long>();
    private readonly ConcurrentQueue<(string, IPEndPoint)> m_queue = new ConcurrentQueue<(string, IPEndPoint)>();
    private readonly IPEndPoint m_sender = new IPEndPoint(IPAddress.Loopback, 5000);

    public RelayRuleTests()
    {
        // The names must match the relay's private static fields exactly. Because the fields are
        // static, each test's new instance replaces them, so topics from one test do not carry
        // into the next.
        SetField("m_topics", m_topics);
        SetField("m_aliveClients", m_alive);
        SetField("m_queue", m_queue);
    }

    private static void SetField(string _name, object _value)
    {
        s_program.GetField(_name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _value);
    }

    private string[] Process(string _message)
    {
        m_queue.Enqueue((_message, m_sender));
        return (string[])s_program.GetMethod("ProcessNotifInfo", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }

    [Fact]
    public void RegisterAndAliveSubscribeOnceAndStampTheSender()
    {
        Process("Register:map");
        long first = m_alive[m_sender];
        Thread.Sleep(5);
        Process("Alive:map");
        Process("Alive:chat");

        Assert.Single(m_topics["map"]);
        Assert.Equal(m_sender, m_topics["chat"][0]);
        // The 5 ms pause makes the second timestamp measurably later than the first.
        Assert.True(m_alive[m_sender] > first);
    }

    [Fact]
    public void UnregisterRemovesOnlyFromThatTopicAndIgnoresUnknownTopics()
    {
        Process("Register:map");
        Process("Register:chat");
        Process("Unregister:map");
        Process("Unregister:nothing");

        Assert.Empty(m_topics["map"]);
        Assert.Single(m_topics["chat"]);
        Assert.False(m_topics.ContainsKey("nothing"));
    }

    [Fact]
    public void PublishKeepsColonsInTheContentAndShortMessagesPassThrough()
    {
        // The third part keeps the whole content "a:b:c". Neither a publish to an unknown topic
        // nor a message with no colon creates a topic.
        Assert.Equal(new[] { "Publish", "chat", "a:b:c" }, Process("Publish:chat:a:b:c")[..3]);
        Assert.Equal(new[] { "Hello" }, Process("Hello"));
        Assert.Empty(m_topics);
    }
}
