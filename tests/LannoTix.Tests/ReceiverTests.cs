/*
 * Runs RPLinkReceiver beside a NeoCoreRetargeter against a loopback UDP socket that plays the
 * stream server. The receiver subscribes to a subject, the test reads that message to learn the
 * receiver's endpoint, and then it sends packets back. Engine frames are run by hand, so the
 * receiver's per-frame work is what hands decoded data on. The tests cover blend shapes and the
 * rig reaching the retargeter, a disconnect, the subscription timing, malformed packets and an
 * empty address. UdpReceiverTests checks the socket wrapper on its own.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LannoTix;
using UnityEngine;
using Warudo.Plugins.LannoTix;
using Xunit;

public class ReceiverTests : IDisposable
{
    readonly GameObject gameObject = new GameObject("Receiver");
    readonly NeoCoreRetargeter retargeter;
    readonly RPLinkReceiver receiver;
    readonly UdpClient server = Streams.Server();

    public ReceiverTests()
    {
        retargeter = gameObject.AddComponent<NeoCoreRetargeter>();
        receiver = gameObject.AddComponent<RPLinkReceiver>();
        // The first frame runs Start on both components before any test starts a stream.
        EngineLoop.RunFrame();
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(gameObject);
        server.Dispose();
    }

    IPEndPoint Subscribe()
    {
        receiver.StartServer($"neocore://127.0.0.1:{server.Port()}/Actor_1");
        return Streams.AwaitSubscription(server, "Actor_1");
    }

    void Send(byte[] packet, IPEndPoint to) => server.Send(packet, packet.Length, to);

    [Fact]
    public void SubscribedStreamGivesBlendShapesUnderARKitNamesAndTheRigToTheRetargeter()
    {
        var client = Subscribe();
        string closed = "not closed";
        // The reason starts non-null, so a null reason shows that OnClose fired.
        receiver.OnClose += (sender, e) => closed = e;

        Send(TrackingServer.FrameEncoder.Packet(Streams.Frame), client);
        Assert.True(Streams.RunFramesUntil(() => retargeter.rig != null && receiver.LatestBlendShapes.Count > 0));

        Assert.Equal(0.6f, retargeter.rig.l_arm.len, 3);
        // 51 shapes, one short of the 52 ARKit names, with tongueOut the one left out.
        Assert.Equal(51, receiver.LatestBlendShapes.Count);
        Assert.Equal(51 / 255f, receiver.LatestBlendShapes["eyeBlinkLeft"]);
        Assert.Equal(128 / 255f, receiver.LatestBlendShapes["jawOpen"]);
        Assert.Equal(204 / 255f, receiver.LatestBlendShapes["mouthSmileRight"]);
        Assert.DoesNotContain("tongueOut", receiver.LatestBlendShapes.Keys);

        // A lone 0xFF is a disconnect frame, and it raises OnClose with a null reason.
        Send(new byte[] { 0xFF }, client);
        Assert.True(Streams.RunFramesUntil(() => closed == null));
    }

    [Fact]
    public void SubscriptionIsSentAtOnceThenEveryTwoSecondsAndStartingAgainReplacesTheLoop()
    {
        var clock = Stopwatch.StartNew();
        var first = Subscribe();
        // The first subscription goes out at once.
        Assert.True(clock.ElapsedMilliseconds < 1000);

        clock.Restart();
        Assert.Equal(first, Streams.AwaitSubscription(server, "Actor_1"));
        // The window from 1.8 to 2.5 s allows for timer slack around the 2 s period.
        Assert.InRange(clock.ElapsedMilliseconds, 1800, 2500);

        // Started again halfway to the next send, only the new loop sends, 2 s after its first.
        Thread.Sleep(1000);
        clock.Restart();
        // If the old loop still ran, a send would come about 1 s after this start and miss the 1.8
        // s floor.
        var second = Subscribe();
        Assert.Equal(second, Streams.AwaitSubscription(server, "Actor_1"));
        Assert.InRange(clock.ElapsedMilliseconds, 1800, 2500);
    }

    [Fact]
    public void MalformedPacketIsDroppedAndTheReceiverGoesOn()
    {
        var client = Subscribe();

        // A truncated rig frame is dropped and the rig stays null. The morph frame after it still
        // arrives, with all its weights at 255.
        Send(new byte[] { 0x06, 1, 2, 3 }, client);
        Send(new byte[] { 0x03 }.Concat(Enumerable.Repeat((byte)255, 68)).ToArray(), client);

        Assert.True(Streams.RunFramesUntil(() => receiver.LatestBlendShapes.Count > 0));
        Assert.Null(retargeter.rig);
    }

    [Fact]
    public void EmptyServerOpensNothing()
    {
        // Neither an empty nor a null address throws or opens a stream.
        receiver.StartServer("");
        receiver.StartServer(null);

        Assert.Empty(receiver.LatestBlendShapes);
    }
}

public class UdpReceiverTests
{
    [Fact]
    public void ListenRaisesOnDataForEachDatagramSendSendsAndDisposeCloses()
    {
        var port = DiscoveryTests.FreePort();
        var receiver = new UdpReceiver();
        var received = new System.Collections.Concurrent.ConcurrentQueue<UdpReceiveResult>();
        receiver.OnData += (sender, result) => received.Enqueue(result);
        using var peer = Streams.Server();
        var to = new IPEndPoint(IPAddress.Loopback, port);

        // Listen binds the port, and OnData fires once per datagram with the sender's endpoint.
        receiver.Listen(port);
        peer.Send(new byte[] { 1 }, 1, to);
        peer.Send(new byte[] { 2, 3 }, 2, to);
        for (var i = 0; i < 300 && received.Count < 2; i++)
            Thread.Sleep(10);
        Assert.Equal(new[] { 1, 2 }, received.Select(r => r.Buffer.Length));
        Assert.Equal(peer.Port(), received.First().RemoteEndPoint.Port);

        // Send goes out from the listening socket, so the peer sees it come from port.
        receiver.Send(new byte[] { 9 }, new IPEndPoint(IPAddress.Loopback, peer.Port()));
        peer.Client.ReceiveTimeout = 3000;
        IPEndPoint from = null;
        Assert.Equal(new byte[] { 9 }, peer.Receive(ref from));
        Assert.Equal(port, from.Port);

        receiver.Dispose();
        // Rebinding the port after Dispose throws SocketException unless Dispose closed the
        // socket.
        Streams.Server(port).Dispose();
    }
}
