// The start. The host loads the plug-in; this does the host's part through the host stand-in.
//   dotnet run --project example -- [seconds]
//     Loads NeoCorePlugin, opens a scene with a placeholder character and a camera, applies the
//     NeoCore pose and face templates, waits for a discovered stream, sets the receiver asset's
//     Server to it, runs frames for the given seconds (default 10) printing what the receiver
//     node gives, then unloads the plug-in.
//   dotnet run --project example -- rplinktest [seconds]
//     Unity's part for RPLinkTest: one GameObject with the placeholder humanoid's Animator, a
//     NeoCoreRetargeter, an RPLinkReceiver and an RPLinkTest, run frame by frame.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LannoTix;
using UnityEngine;
using Warudo.Core.Context;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.Core.Assets.Cinematography;
using Warudo.Plugins.LannoTix;
using Warudo.Plugins.LannoTix.Assets;
using Warudo.Plugins.LannoTix.Nodes;

public static class Program
{
    public static int Main(string[] args)
    {
        var rplinktest = args.FirstOrDefault() == "rplinktest";
        var seconds = args.Skip(rplinktest ? 1 : 0).Select(double.Parse).FirstOrDefault(10);
        if (rplinktest)
        {
            RunRPLinkTest(seconds);
            return 0;
        }
        return RunHost(seconds);
    }

    static readonly HumanBodyBones[] ShownBones = { HumanBodyBones.Hips, HumanBodyBones.Head, HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.RightUpperArm, HumanBodyBones.LeftUpperLeg };

    static int RunHost(double seconds)
    {
        var host = new HostContext();
        var plugin = host.PluginManager.LoadPlugin<NeoCorePlugin>();
        var scene = host.OpenedScene = new Scene();
        scene.AddAsset<CameraAsset>();
        var character = scene.AddAsset<CharacterAsset>();
        var core = host.PluginManager.GetPlugin<CorePlugin>();
        foreach (var template in core.CharacterTrackingTemplates.Where(t => t.Name == "NeoCore"))
        {
            foreach (var graph in core.ApplyCharacterTrackingTemplate(template, character).CreatedGraphs)
            {
                Console.WriteLine($"{graph.Name}: {graph.Nodes.Count} nodes, {graph.DataConnections.Count} data and {graph.FlowConnections.Count} flow connections");
                foreach (var c in graph.DataConnections.Where(c => c.From is GetRPLinkReceiverDataNode))
                    Console.WriteLine($"  {c.From.Name}.{c.FromPort} -> {c.To.Name}.{c.ToPort}");
            }
        }
        var receiver = scene.GetAssets<RPLinkReceiverAsset>().Single();
        var node = scene.Graphs.SelectMany(g => g.Nodes).OfType<GetRPLinkReceiverDataNode>().First();

        Console.WriteLine("Waiting for a tracking server to announce itself on 127.0.0.1:11000...");
        var clock = Stopwatch.StartNew();
        var stream = (string)null;
        while (stream == null && clock.Elapsed.TotalSeconds < 10)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(33);
            stream = receiver.GetServers().GetAwaiter().GetResult().categories.SelectMany(c => c.entries).FirstOrDefault()?.value;
        }
        if (stream == null)
        {
            Console.WriteLine("No tracking server found. Start one first (see README).");
            host.PluginManager.UnloadPlugin(plugin);
            return 1;
        }
        receiver.SetDataInput(nameof(RPLinkReceiverAsset.Server), stream);
        Console.WriteLine($"Server {receiver.Server}: {receiver.Status}");

        RunFrames(seconds, () =>
        {
            Console.WriteLine($"IsTracked {node.IsTracked()}");
            foreach (var bone in ShownBones)
                Console.WriteLine($"  {bone,-13} {node.BoneRotations()[(int)bone]}");
            foreach (var (name, weight) in node.BlendShapes().Where(b => b.Value != 0))
                Console.WriteLine($"  {name} = {weight:F3}");
        });
        host.PluginManager.UnloadPlugin(plugin);
        return 0;
    }

    static void RunRPLinkTest(double seconds)
    {
        var avatar = CharacterAsset.CreatePlaceholderHumanoid("Avatar");
        avatar.gameObject.AddComponent<NeoCoreRetargeter>();
        avatar.gameObject.AddComponent<RPLinkReceiver>();
        avatar.gameObject.AddComponent<RPLinkTest>();
        RunFrames(seconds, () =>
        {
            foreach (var bone in new[] { HumanBodyBones.Hips, HumanBodyBones.Head, HumanBodyBones.LeftHand, HumanBodyBones.RightHand, HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot })
            {
                var t = avatar.GetBoneTransform(bone);
                Console.WriteLine($"{bone,-10} position {t.position} rotation {t.rotation}");
            }
        });
        UnityEngine.Object.Destroy(avatar.gameObject);
    }

    /// <summary>
    /// Runs 30 frames a second, reporting once a second.
    /// </summary>
    static void RunFrames(double seconds, Action report)
    {
        for (var frame = 1; frame <= seconds * 30; frame++)
        {
            EngineLoop.RunFrame();
            if (frame % 30 == 0)
            {
                Console.WriteLine($"-- {frame / 30} s");
                report();
            }
            Thread.Sleep(33);
        }
    }
}
