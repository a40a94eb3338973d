/*
 * Drives the receiver asset and its data node end to end inside a fresh host context. Each test
 * gets a loaded plug-in, a scene holding one receiver asset, and a data node wired to that
 * receiver, and Dispose tears them down again. The main test follows the whole path: a discovery
 * announcement on a loopback port, picking the listed stream, an engine frame to start the
 * receiver, one encoded frame from a local stream server, and then the node's outputs. The other
 * tests cover an address that is not an IP address, the shoulder offset reaching the retargeter,
 * and a node with no receiver.
 */
using System;
using System.Linq;
using System.Reflection;
using LannoTix;
using UnityEngine;
using Warudo.Core.Context;
using Warudo.Core.Graphs;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.LannoTix;
using Warudo.Plugins.LannoTix.Assets;
using Warudo.Plugins.LannoTix.Nodes;
using Xunit;

public class AssetTests : IDisposable
{
    readonly HostContext host = new HostContext();
    readonly NeoCorePlugin plugin;
    readonly Scene scene = new Scene();
    readonly RPLinkReceiverAsset receiver;
    readonly GetRPLinkReceiverDataNode node;

    public AssetTests()
    {
        // AddAsset takes an asset's plug-in from the registered types when the asset is created.
        // Setting the scene and loading the plug-in before adding the receiver therefore makes
        // this plug-in the receiver's owner.
        host.OpenedScene = scene;
        plugin = host.PluginManager.LoadPlugin<NeoCorePlugin>();
        receiver = scene.AddAsset<RPLinkReceiverAsset>();
        // The graph is never added to the scene. It only serves to create the node, since AddNode
        // also calls the node's Create.
        node = new Graph().AddNode<GetRPLinkReceiverDataNode>();
        node.SetDataInput("Receiver", receiver);
    }

    public void Dispose()
    {
        // RemoveAsset calls Destroy only for an asset still in the scene's list, so the receiver
        // is destroyed before its plug-in unloads.
        scene.RemoveAsset(receiver);
        host.PluginManager.UnloadPlugin(plugin);
    }

    /// <summary>
    /// Reads the receiver's private retargeter by reflection. If that field is renamed, GetField
    /// gives null and this throws.
    /// </summary>
    NeoCoreRetargeter Retargeter() => (NeoCoreRetargeter)typeof(RPLinkReceiverAsset)
        .GetField("neocoreRetargeter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(receiver);

    [Fact]
    public void StreamPickedFromGetServersReachesTheNodeAsBlendShapesAndPosedBones()
    {
        var listenPort = DiscoveryTests.FreePort();
        plugin.SetDataInput("ListenPorts", new[] { listenPort });
        using var server = Streams.Server();
        // The announcement advertises the local stream server's port as its stream port, so the
        // address picked below points at that server.
        DiscoveryTests.Announce(listenPort, streamPort: server.Port());
        // Polls the listing until it holds one category. The first entry is Actor_1, the first
        // subject in the announcement, and its value is the stream address.
        var stream = DiscoveryTests.AwaitServers(() => receiver.GetServers().GetAwaiter().GetResult(), 1).categories[0].entries[0].value;
        receiver.SetDataInput("Character", scene.AddAsset<CharacterAsset>());

        receiver.SetDataInput("Server", stream);
        // Start runs on the first frame; a rig that arrives before it finds no retargeter.
        EngineLoop.RunFrame();
        // Once started, the receiver subscribes to Actor_1. The endpoint it subscribed from is
        // where the frame packet must go.
        var client = Streams.AwaitSubscription(server, "Actor_1");
        var packet = TrackingServer.FrameEncoder.Packet(Streams.Frame);
        server.Send(packet, packet.Length, client);

        Assert.Equal("RECEIVER_STARTED", receiver.Status);
        // Starting with a character turns off the character's Animancer and aims the retargeter at
        // its Animator.
        Assert.False(receiver.CharacterDaemon.Animancer.enabled);
        Assert.Same(receiver.CharacterDaemon.Animator, Retargeter().target);
        var arm = (int)HumanBodyBones.LeftUpperArm;
        // Runs frames for up to 3 s, until blend shapes have arrived and the left upper arm's
        // rotation has moved off zero in z.
        Assert.True(Streams.RunFramesUntil(() => node.BlendShapes().Count > 0 && node.BoneRotations()[arm].z > 0.1f));
        Assert.True(node.IsTracked());
        // The frame's jawOpen byte of 128 comes out scaled to 0..1, as 128/255.
        Assert.Equal(128 / 255f, node.BlendShapes()["jawOpen"]);
        // Index 0 of the node's positions is the hips' local position as the retargeter left it.
        Assert.Equal(receiver.CharacterDaemon.Animator.GetBoneTransform(HumanBodyBones.Hips).localPosition, node.BonePositions()[0]);
    }

    [Fact]
    public void AddressThatIsNoIPAddressFailsAndClearsTheServer()
    {
        // The host name is not an IP address, so the start fails, the status says so, and Server
        // is reset to an empty string.
        receiver.SetDataInput("Server", "neocore://tracker.local:9000/Actor_1");

        Assert.Equal("FAILED_TO_START_RECEIVER", receiver.Status);
        Assert.Equal("", receiver.Server);
        Assert.False(receiver.IsStarted);
    }

    [Fact]
    public void ShoulderOffsetReachesTheRetargeterMadeBeforeAndAfterItIsSet()
    {
        // An offset set before any character exists must reach the retargeter made when the
        // character is set. A later change must reach that same retargeter.
        receiver.SetDataInput("ShoulderOffset", 2f);
        receiver.SetDataInput("Character", scene.AddAsset<CharacterAsset>());
        Assert.Equal(2f, Retargeter().shoulder_offset);

        receiver.SetDataInput("ShoulderOffset", 3f);
        Assert.Equal(3f, Retargeter().shoulder_offset);
    }

    [Fact]
    public void NodeWithoutAReceiverGivesFalseAndNulls()
    {
        // Without a receiver the node gives false and nulls, not empty collections.
        node.SetDataInput("Receiver", null);

        Assert.False(node.IsTracked());
        Assert.Null(node.BonePositions());
        Assert.Null(node.BoneRotations());
        Assert.Null(node.BlendShapes());
    }
}
