using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>Starts the built notification relay (src/Program.cs) once for the tests that talk to it on UDP 11000.</summary>
public class RelayFixture : IDisposable
{
    public static readonly IPEndPoint Address = new IPEndPoint(IPAddress.Loopback, 11000);
    private readonly Process m_process;

    public RelayFixture()
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "NotificationServer.dll"))
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        m_process = Process.Start(info);
        m_process.OutputDataReceived += (_s, _e) => { };
        m_process.BeginOutputReadLine();
        Thread.Sleep(1500);
    }

    public void Dispose()
    {
        m_process.Kill(true);
        m_process.WaitForExit();
    }

    /// <summary>Sends one datagram to the relay from the given socket.</summary>
    public static void Send(UdpClient _client, string _message)
    {
        byte[] data = Encoding.ASCII.GetBytes(_message);
        _client.Send(data, data.Length, Address);
    }

    /// <summary>The next datagram that is not the relay's keep-alive ping, or null after the timeout.</summary>
    public static string Receive(UdpClient _client, int _timeoutMs = 4000)
    {
        _client.Client.ReceiveTimeout = _timeoutMs;
        try
        {
            while (true)
            {
                IPEndPoint from = null;
                string message = Encoding.ASCII.GetString(_client.Receive(ref from));
                if (message != "Alive")
                {
                    return message;
                }
            }
        }
        catch (SocketException)
        {
            return null;
        }
    }
}

[CollectionDefinition("relay")]
public class RelayCollection : ICollectionFixture<RelayFixture>
{
}
