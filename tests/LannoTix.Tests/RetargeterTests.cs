using System.Linq;
using LannoTix;
using UnityEngine;
using Warudo.Plugins.Core.Assets.Character;
using Xunit;

// The engine loop and the host context are one per process, as in Unity and the host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RetargeterTests
{
    /// <summary>
    /// A rig standing in T-pose: arms out, legs down, spine and neck up, every reach full, every
    /// finger straight along its hand.
    /// </summary>
    internal static IKRig TPoseRig() => new IKRig
    {
        root_pos = new Vector3(0, 1, 0),
        height = 1,
        rots = Enumerable.Repeat(Quaternion.identity, 7).ToArray(),
        dirs = new Vector3[4],
        chains = new[]
        {
            new Chain { direction = new Vector3(-1, 0, 0), pole = new Vector3(0, 0, -0.2f), len = 1 },
            new Chain { direction = new Vector3(1, 0, 0), pole = new Vector3(0, 0, -0.2f), len = 1 },
            new Chain { direction = new Vector3(0, -1, 0), pole = new Vector3(0, 0, 0.2f), len = 1 },
            new Chain { direction = new Vector3(0, -1, 0), pole = new Vector3(0, 0, 0.2f), len = 1 },
            new Chain { direction = new Vector3(0, 1, 0), pole = new Vector3(0, 0, 0.2f), len = 1 },
            new Chain { direction = new Vector3(0, 1, 0), pole = new Vector3(0, 0, -0.2f), len = 1 },
        },
        fingers = Enumerable.Range(0, 10).Select(i => new Chain { direction = new Vector3(i % 2 == 0 ? -0.1f : 0.1f, 0, 0), len = 0.1f }).ToArray(),
    };

    internal static void AssertNear(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    static (Animator, NeoCoreRetargeter) Avatar()
    {
        var animator = CharacterAsset.CreatePlaceholderHumanoid("Avatar");
        var retargeter = animator.gameObject.AddComponent<NeoCoreRetargeter>();
        return (animator, retargeter);
    }

    static Chain Curled(float x) => new Chain { direction = new Vector3(x, -0.05f, 0), len = 0.1f };

    [Fact]
    public void UpdatePosesHipsArmsAndFingersFromTheRig()
    {
        var (animator, retargeter) = Avatar();
        Vector3 P(HumanBodyBones bone) => animator.GetBoneTransform(bone).position;
        retargeter.Setup(animator);
        retargeter.shoulder_offset = 1;
        var rig = TPoseRig();
        rig.root_pos = new Vector3(0.1f, 0.5f, 0.2f);
        rig.height = 0.5f;
        // Left arm straight down at half its reach, bending toward the back; right arm forward.
        rig.chains[0] = new Chain { direction = new Vector3(0, -0.5f, 0), pole = new Vector3(0, 0, -0.2f), len = 1 };
        rig.chains[1] = new Chain { direction = new Vector3(0, 0, 1), pole = new Vector3(0, -0.2f, 0), len = 1 };
        rig.fingers[2] = Curled(-0.05f);
        retargeter.rig = rig;

        EngineLoop.RunFrame();

        // The placeholder's hips stand at 1 m, the rig's at 0.5: its root position doubles.
        AssertNear(new Vector3(0.2f, 1f, 0.4f), P(HumanBodyBones.Hips));
        // Upper arm 0.28 m and lower arm 0.25 m long.
        AssertNear(new Vector3(0, -0.265f, 0), P(HumanBodyBones.LeftHand) - P(HumanBodyBones.LeftUpperArm));
        Assert.True(P(HumanBodyBones.LeftLowerArm).z < P(HumanBodyBones.LeftUpperArm).z - 0.1f);
        AssertNear(new Vector3(0, 0, 0.53f), P(HumanBodyBones.RightHand) - P(HumanBodyBones.RightUpperArm));
        foreach (var bone in new[] { HumanBodyBones.LeftIndexProximal, HumanBodyBones.LeftIndexIntermediate, HumanBodyBones.LeftIndexDistal })
            Assert.NotEqual(Quaternion.identity, animator.GetBoneTransform(bone).localRotation);

        // Away from the world origin only the rig's root is scaled, not the avatar's place.
        animator.transform.position = new Vector3(5, 0, 0);
        EngineLoop.RunFrame();
        AssertNear(new Vector3(5.2f, 1f, 0.4f), P(HumanBodyBones.Hips));
        Object.Destroy(animator.gameObject);
    }

    [Fact]
    public void OutOfReachEffectorLaysTheLimbStraight()
    {
        var (animator, retargeter) = Avatar();
        Vector3 P(HumanBodyBones bone) => animator.GetBoneTransform(bone).position;
        retargeter.Setup(animator);
        retargeter.shoulder_offset = 1;
        retargeter.rig = TPoseRig();
        retargeter.rig.chains[0] = new Chain { direction = new Vector3(0, -2, 0), pole = new Vector3(0, 0, -0.2f), len = 1 };

        retargeter.Update();

        AssertNear(new Vector3(0, -0.28f, 0), P(HumanBodyBones.LeftLowerArm) - P(HumanBodyBones.LeftUpperArm));
        AssertNear(new Vector3(0, -0.53f, 0), P(HumanBodyBones.LeftHand) - P(HumanBodyBones.LeftUpperArm));
    }

    [Fact]
    public void FingerOfLengthZeroOrMissingABoneIsLeftAlone()
    {
        var (animator, retargeter) = Avatar();
        animator.humanBones.Remove(HumanBodyBones.LeftIndexIntermediate);
        retargeter.Setup(animator);
        retargeter.rig = TPoseRig();
        // Left index misses a bone, left middle has length 0, left ring is posed.
        retargeter.rig.fingers[2] = Curled(-0.05f);
        retargeter.rig.fingers[4] = new Chain { direction = new Vector3(-0.05f, -0.05f, 0), len = 0 };
        retargeter.rig.fingers[6] = Curled(-0.05f);

        retargeter.Update();

        Quaternion Local(HumanBodyBones bone) => animator.GetBoneTransform(bone).localRotation;
        Assert.Equal(Quaternion.identity, Local(HumanBodyBones.LeftIndexProximal));
        Assert.Equal(Quaternion.identity, Local(HumanBodyBones.LeftIndexDistal));
        Assert.Equal(Quaternion.identity, Local(HumanBodyBones.LeftMiddleProximal));
        Assert.NotEqual(Quaternion.identity, Local(HumanBodyBones.LeftRingProximal));
    }
}

public class RPLinkTestTests
{
    [Fact]
    public void StartSetsTheRetargeterUpAndAStreamOnPort21212PosesTheAvatar()
    {
        // RPLinkTest names this address and port itself.
        using var server = Streams.Server(21212);
        var avatar = CharacterAsset.CreatePlaceholderHumanoid("Avatar");
        avatar.gameObject.AddComponent<NeoCoreRetargeter>();
        avatar.gameObject.AddComponent<Warudo.Plugins.LannoTix.RPLinkReceiver>();
        avatar.gameObject.AddComponent<RPLinkTest>();
        var hand = avatar.GetBoneTransform(HumanBodyBones.LeftHand);

        EngineLoop.RunFrame();
        var client = Streams.AwaitSubscription(server, "Actor_1");
        var packet = TrackingServer.FrameEncoder.Packet(Streams.Frame);
        server.Send(packet, packet.Length, client);

        // The frame file's arms hang down from the T-pose's 1.45 m.
        Assert.True(Streams.RunFramesUntil(() => hand.position.y < 1.2f), $"hand at {hand.position}");
        Object.Destroy(avatar.gameObject);
    }
}
