/*
 * Runs a UDP publish/subscribe relay on port 11000 using three threads. GetNotifInfo receives
 * ASCII datagrams and queues each one with its sender. CheckQueue drains that queue one message at
 * a time: it applies Register, Alive and Unregister to the topic table and forwards Publish
 * content to a topic's subscribers. KeepAlive prunes silent subscribers and pings the Alive topic.
 * The topic table and the last-seen times are touched only while the lock on m_topics is held.
 * Messages take the form Command:topic or Publish:topic:content.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

class Program
{
        /// <summary>
        /// Maps each topic to its subscriber endpoints; topic keys are never removed, their lists
        /// are only emptied.
        /// </summary>
        private static volatile Dictionary<string, List<IPEndPoint>> m_topics;
        /// <summary>
        /// Last Register or Alive time per endpoint, in DateTime ticks, which KeepAlive compares
        /// against the current time.
        /// </summary>
        private static volatile Dictionary<IPEndPoint, long> m_aliveClients;
        /// <summary>
        /// Hands raw messages from the receive thread to CheckQueue, its only consumer.
        /// </summary>
        private static volatile ConcurrentQueue<(string, IPEndPoint)> m_queue;
        private static UdpClient m_client;

        static void Main(string[] args) 
        {
            m_topics = new Dictionary<string, List<IPEndPoint>>();
            m_aliveClients = new Dictionary<IPEndPoint, long>();
            m_queue = new ConcurrentQueue<(string, IPEndPoint)>();
            m_client = new UdpClient(new IPEndPoint(IPAddress.Any, 11000));

            // These are foreground threads, so the process keeps running after Main returns.
            new Thread(GetNotifInfo).Start();
            new Thread(CheckQueue).Start();
            new Thread(KeepAlive).Start();
        }

        // receive incoming messages and queue them with their sender
        private static void GetNotifInfo()
        {
            // A receive error other than connection reset leaves the loop, and the using block
            // then disposes the client that the other threads also send on.
            using (m_client)
            {
                while (true)
                {
                    // Receive overwrites this endpoint with the actual sender of each datagram.
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 11000);
                    byte[] data;
                    try
                    {
                        data = m_client.Receive(ref sender);
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        // a subscriber's port closed after a send: keep receiving from the others
                        continue;
                    }
                    // Encoding.ASCII turns non-ASCII bytes into '?', so topic names and content
                    // are expected to be ASCII.
                    string message = Encoding.ASCII.GetString(data, 0, data.Length);
                    m_queue.Enqueue((message, sender));
                    Console.WriteLine(sender + " -- Sent -- " + message);
                }
            }
        }

        // handle the oldest queued message and return its parts
        private static string[] ProcessNotifInfo()
        {
            // The dequeue succeeds because CheckQueue checks Count first and is the only consumer.
            m_queue.TryDequeue(out (string, IPEndPoint) notif);
            string[] parts = notif.Item1.Split(':');

            // A message without a colon comes back as a single part, which CheckQueue then
            // ignores.
            if (parts.Length < 2)
            {
                return parts;
            }

            // Alive behaves like Register: it subscribes the sender to the topic if needed and
            // refreshes its last-seen time, so a client that repeats Alive:topic stays listed.
            if (parts[0] == "Register" || parts[0] == "Alive")
            {
                if (m_topics.ContainsKey(parts[1]))
                {
                    if (!m_topics[parts[1]].Contains(notif.Item2))
                    {
                        m_topics[parts[1]].Add(notif.Item2);
                    }
                }
                else
                {
                    List<IPEndPoint> subscribers = new List<IPEndPoint>();
                    subscribers.Add(notif.Item2);
                    m_topics.Add(parts[1], subscribers);
                }

                if (m_aliveClients.ContainsKey(notif.Item2))
                {
                    m_aliveClients[notif.Item2] = DateTime.Now.Ticks;
                }
                else
                {
                    m_aliveClients.Add(notif.Item2, DateTime.Now.Ticks);
                }
            }
            else if (parts[0] == "Unregister")
            {
                // The sender's last-seen time is left in place, so its other subscriptions keep
                // counting as alive.
                if (m_topics.ContainsKey(parts[1]) && m_topics[parts[1]].Contains(notif.Item2))
                {
                    m_topics[parts[1]].Remove(notif.Item2);
                }
            }
            else if (parts.Length > 2)
            {
                // Split cuts content at every colon, so the regex recovers all text after
                // Publish:topic:; for example Publish:news:a:b gives parts[2] = "a:b".
                Regex contentRegex = new Regex("(?<=Publish:.*:).*");
                parts[2] = contentRegex.Match(notif.Item1).Value;
            }

            return parts;
        }

        private static void CheckQueue()
        {
            while (true)
            {
                // Sleeps a second while idle; while messages are waiting, it handles one per pass
                // with no pause.
                if (m_queue.Count <= 0)
                {
                    Thread.Sleep(1000);
                }
                else lock (m_topics)
                {
                    // Processing and publishing run under the m_topics lock so KeepAlive cannot
                    // prune or enumerate the lists mid-update.
                    string[] parts = ProcessNotifInfo();
                    if (parts[0] == "Publish" && parts.Length > 2)
                    {
                        // Publishes to a topic nobody has registered are dropped, and the
                        // publisher itself need not be subscribed.
                        if (m_topics.ContainsKey(parts[1]))
                        {
                            PublishToTopic(parts[1], parts[2]);
                        }
                    }
                }
            }
        }

        // drop clients that have not reported for a while and ping the rest
        private static void KeepAlive()
        {
            while (true)
            {
                lock (m_topics) foreach (string topic in m_topics.Keys)
                {
                    // 200,000,000 ticks at 100 ns each is 20 seconds; endpoints that never sent
                    // Register or Alive are removed too.
                    m_topics[topic].RemoveAll(elem => !m_aliveClients.ContainsKey(elem) || DateTime.Now.Ticks - m_aliveClients[elem] > 200000000L);
                }

                // Only endpoints subscribed to the topic Alive get this ping, once every 5 seconds
                // after pruning.
                lock (m_topics) PublishToTopic("Alive", "Alive");
                Thread.Sleep(5000);
            }
        }

        private static void PublishToTopic(string _topic, string _content)
        {
            // Callers must hold the m_topics lock, because the subscriber list is enumerated below
            // and changing it mid-loop would throw.
            if (!m_topics.ContainsKey(_topic))
            {
                return;
            }

            foreach (IPEndPoint subscriber in m_topics[_topic])
            {
                byte[] data = Encoding.ASCII.GetBytes(_content);
                // Sends go out from the listening socket, so subscribers see port 11000 as the
                // source.
                m_client.Send(data, data.Length, subscriber);
            }
        }
}
