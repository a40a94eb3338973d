using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// A stream's server side for the tests, on loopback: it takes a subscription and sends packets
/// of the tracking server's frame file.
/// </summary>
static class Streams
{
    public static TrackingServer.Frame Frame => TrackingServer.Frame.Load("frame.json");

    public static UdpClient Server(int port = 0) => new UdpClient(new IPEndPoint(IPAddress.Loopback, port));

    public static int Port(this UdpClient udp) => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

    /// <summary>
    /// Waits for "warudo:subject" and returns who sent it.
    /// </summary>
    public static IPEndPoint AwaitSubscription(UdpClient server, string subject)
    {
        server.Client.ReceiveTimeout = 3000;
        IPEndPoint from = null;
        var message = server.Receive(ref from);
        Assert.Equal($"warudo:{subject}", Encoding.ASCII.GetString(message));
        return from;
    }

    /// <summary>
    /// Runs engine frames until the condition holds, for three seconds at most.
    /// </summary>
    public static bool RunFramesUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 3000)
        {
            EngineLoop.RunFrame();
            if (condition())
                return true;
            Thread.Sleep(10);
        }
        return false;
    }
}
