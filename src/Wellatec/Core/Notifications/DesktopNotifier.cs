/*
 * Keeps a UDP link to a notification relay and exchanges plain ASCII commands with it. Setup
 * registers, then starts three threads that share one socket: a sender draining a queue that the
 * public publish and subscribe calls fill, a listener turning incoming JSON into string maps for
 * messageReceivedCallback, and a monitor pinging the relay. A failed receive or an unanswered ping
 * makes DisposeResources stop all three and call Setup again, which re-registers the remembered
 * topics.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Wellatec.Core.Notifications
{
    public static class DesktopNotifier                                                                              
    {
        private static string                   m_serverAddress             = "203.0.113.10";
        private static int                      m_serverPort                = 11000;
        /// <summary>The relay's address, a setting: the host points it at its own relay.</summary>
        public static string serverAddress { get { return m_serverAddress; } set { m_serverAddress = value; } }
        private static Thread                   m_listenThread;
        private static Thread                   m_monitorThread;
        private static Thread                   m_sendThread;
        private static Socket                   m_sendingSocket;
        private static IPEndPoint               m_endPoint;
        /// <summary>
        /// Set by the listener when an "Alive" reply arrives and cleared by the monitor as it sends
        /// each ping. It is volatile because the two run on different threads.
        /// </summary>
        private static volatile bool            m_keepAlive                 = true;
        private static volatile bool            m_manualShutdown            = false;
        private static List<string>             m_subscribedTopics;
        /// <summary>
        /// InitVariableState replaces this at each Setup, so messages still waiting at a restart
        /// are discarded. It stays null until the first Setup.
        /// </summary>
        private static volatile ConcurrentQueue<string> m_sendQueue;

        public delegate void OnMessageReceivedCallback( IDictionary<string, string> _notificationData );

        public static OnMessageReceivedCallback messageReceivedCallback = (IDictionary<string, string> notificationData) => // define blank implementation of the callback so the end user doesn't HAVE to implement it.
        {

        };

        private static void InitVariableState()
        {
            if( m_subscribedTopics == null ) { m_subscribedTopics = new List<string>(); } // only allocate the memory if not previously definfed
            m_sendQueue         = new ConcurrentQueue<string>();
            m_keepAlive         = true;
            m_manualShutdown    = false;
        }
        
        public static void Setup()
        {
           InitVariableState();

            m_sendingSocket = new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
            m_endPoint      = new IPEndPoint(IPAddress.Parse(m_serverAddress), m_serverPort);

            try
            {
                // The first SendTo also binds this socket to a local port, which the listener's
                // Receive needs, so it must come before the threads start.
                m_sendingSocket.SendTo(Encoding.ASCII.GetBytes("Register:Alive"), m_endPoint);
            }
            catch (System.Exception _e)
            {
                // A failed register ends Setup here, before any thread starts or any topic is
                // registered again.
                throw _e;
            }

            m_sendThread   = new Thread(ProcessSendQueue);
            m_sendThread.Start();

            m_listenThread = new Thread(Listen);
            m_listenThread.Start();

            m_monitorThread = new Thread(MonitorConnectionStatus);
            m_monitorThread.Start();

            // Each topic is already in the list, so SubscribeToTopic only enqueues its Register
            // and leaves the list unchanged during ForEach.
            m_subscribedTopics.ForEach((string topic) =>{ SubscribeToTopic(topic); });
        }

        private static void Listen()
        {
            while( m_manualShutdown == false )
            {
                var bytes = new byte[2048];
                int length;
                try
                {
                    length = m_sendingSocket.Receive(bytes);
                }
                catch (System.Exception _e)
                {
                    // A failure with no shutdown under way starts a restart and ends this thread.
                    // During a shutdown the loop goes round once more and its condition exits.
                    if( !m_manualShutdown )
                    {
                        DisposeResources();
                        break;
                    }

                    continue;
                }

                var received = Encoding.ASCII.GetString(bytes, 0, length);
                // Replies to the monitor's ping only refresh the keep-alive flag and never reach
                // the callback.
                if (received.StartsWith("Alive")) { m_keepAlive = true; continue; }

                if( received.Length > 0 )
                {
                    // Parsing and the callback run on the main thread so handlers can use Unity
                    // objects. A list or object field (a status list, a party) arrives as its JSON text.
                    Dispatcher.RunOnMainThread(() => 
                    {
                        var data = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(received).ToDictionary(_p => _p.Key, _p => _p.Value is JContainer ? _p.Value.ToString(Formatting.None) : (string)_p.Value);
                        messageReceivedCallback?.Invoke(data);
                    });
                }
            }
        }

        private static void MonitorConnectionStatus()
        {
            while( m_manualShutdown == false )
            {
                try { Thread.Sleep(8000); } catch (ThreadInterruptedException) { break; }

                // Example: a ping goes out at 8 s. Unless an "Alive" reply sets the flag again
                // before the 16 s check, the link counts as lost and is restarted.
                if( m_keepAlive ){ m_keepAlive = false; m_sendQueue.Enqueue("Alive:Alive"); continue;             }
                
                if( !m_manualShutdown )
                {
                    DisposeResources();
                    break;
                }
            }
        }

        private static void ProcessSendQueue()
        {
            while(m_manualShutdown == false)
            {
                // A message whose send throws is dropped, not put back in the queue.
                if(m_sendQueue.TryDequeue(out var message)) 
                { 
                    try
                    {
                        m_sendingSocket.SendTo(Encoding.ASCII.GetBytes(message), m_endPoint);
                    }   
                    catch
                    {
                        continue;
                    }        
                }
            }
        }

        public static void PublishNotification(string _topic, string _dataAsJSON)
        {
            // Does nothing before the first Setup. The relay receives "Publish:topic:json".
            if( m_sendQueue == null ) { return; }
            var message = "Publish:" + _topic + ":" + _dataAsJSON;
            m_sendQueue.Enqueue(message);
        }

        public static void SubscribeToTopic(string _topic)
        {
            if( m_sendQueue == null ) { return; }
            // A topic is stored once even if subscribed twice, but a Register is sent each time.
            if( !m_subscribedTopics.Contains(_topic) ) { m_subscribedTopics.Add(_topic); }
            m_sendQueue.Enqueue("Register:" + _topic);
        }

        public static void UnsubscribeFromTopic(string _topic)
        {
            if( m_sendQueue == null ) { return; }
            if( m_subscribedTopics.Contains(_topic) ) { m_subscribedTopics.Remove(_topic); }
            m_sendQueue.Enqueue("Unregister:" + _topic);
        }

        public static void UnsubscribeFromAllTopics()
        {
            if( m_sendQueue == null ) { return; }
            // Sends one Unregister per stored topic, then empties the list so later restarts
            // register none.
            foreach(var topic in m_subscribedTopics){ m_sendQueue.Enqueue("Unregister:" + topic); }
            m_subscribedTopics.Clear();
        }

        /// <summary>
        /// Queued to the main thread, so calls from the listener or monitor return at once, and
        /// those threads can exit before the joins wait for them. With false, the workers stay
        /// stopped.
        /// </summary>
        public static void DisposeResources(bool _restartResources = true)
        {
            Dispatcher.RunOnMainThread(() =>
            {
                // Setting this before the joins lets each worker loop end; closing the socket ends
                // a Receive in progress and the interrupt ends the monitor's sleep.
                m_manualShutdown = true;
                m_keepAlive = false;
                m_sendingSocket.Close();
                m_monitorThread.Interrupt();
                m_listenThread.Join();
                m_sendThread.Join();
                m_monitorThread.Join();
                try
                {
                    m_sendingSocket.Disconnect(true);
                    m_sendingSocket.Shutdown(SocketShutdown.Both);
                }
                catch { }

                // Setup resets m_manualShutdown, builds a new socket and threads, and registers
                // the stored topics again.
                if (_restartResources){ Setup(); }
            });
        }
    }
}
