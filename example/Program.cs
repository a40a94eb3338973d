// The start. The host loads the plug-in; this does the host's part through the host stand-in.
//   dotnet run --project example -- rplinktest [seconds]
//     Unity's part for RPLinkTest: one GameObject with the placeholder humanoid's Animator, a
//     NeoCoreRetargeter, an RPLinkReceiver and an RPLinkTest, run frame by frame.
using System;
using System.Linq;
using System.Threading;
using LannoTix;
using UnityEngine;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.LannoTix;

public static class Program
{
    public static void Main(string[] args)
    {
        var seconds = args.Length > 1 ? double.Parse(args[1]) : 10;
        RunRPLinkTest(seconds);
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
