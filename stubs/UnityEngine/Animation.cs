// Stand-in for the Unity engine's humanoid animation types: Animator, HumanBodyBones and
// HumanTrait. The bone list and its hierarchy are Unity's humanoid layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot,
        Spine, Chest, Neck, Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm,
        LeftLowerArm, RightLowerArm, LeftHand, RightHand, LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal,
        LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal,
        LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal,
        RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal,
        RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest,
        LastBone,
    }

    public static class HumanTrait
    {
        public static int BoneCount => (int)HumanBodyBones.LastBone;

        /// <summary>
        /// The bone names with spaces between their words, e.g. "Left Upper Leg".
        /// </summary>
        public static string[] BoneName { get; } = Enumerable.Range(0, BoneCount)
            .Select(i => Regex.Replace(((HumanBodyBones)i).ToString(), "(?<=[a-z])(?=[A-Z])", " ")).ToArray();

        /// <summary>
        /// The parent in the humanoid hierarchy, -1 for the hips.
        /// </summary>
        public static int GetParentBone(int i)
        {
            var bone = (HumanBodyBones)i;
            var name = bone.ToString();
            var side = name.StartsWith("Left") ? "Left" : name.StartsWith("Right") ? "Right" : "";
            HumanBodyBones Sided(string part) => Enum.Parse<HumanBodyBones>(side + part);
            switch (bone)
            {
                case HumanBodyBones.Hips: return -1;
                case HumanBodyBones.Spine: return (int)HumanBodyBones.Hips;
                case HumanBodyBones.Chest: return (int)HumanBodyBones.Spine;
                case HumanBodyBones.UpperChest: return (int)HumanBodyBones.Chest;
                case HumanBodyBones.Neck: return (int)HumanBodyBones.UpperChest;
                case HumanBodyBones.Head: return (int)HumanBodyBones.Neck;
                case HumanBodyBones.Jaw: return (int)HumanBodyBones.Head;
            }
            var part = name.Substring(side.Length);
            var chain = new Dictionary<string, string>
            {
                ["UpperLeg"] = null, ["LowerLeg"] = "UpperLeg", ["Foot"] = "LowerLeg", ["Toes"] = "Foot",
                ["Shoulder"] = null, ["UpperArm"] = "Shoulder", ["LowerArm"] = "UpperArm", ["Hand"] = "LowerArm",
                ["Eye"] = null,
            };
            if (chain.TryGetValue(part, out var parentPart))
            {
                if (parentPart != null) return (int)Sided(parentPart);
                return (int)(part == "UpperLeg" ? HumanBodyBones.Hips : part == "Eye" ? HumanBodyBones.Head : HumanBodyBones.UpperChest);
            }
            // Fingers: the proximal bone hangs from the hand, the others from the bone before.
            return (int)(part.EndsWith("Proximal") ? Sided("Hand") : bone - 1);
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Which transform stands for each humanoid bone; Unity reads this from the avatar of the
        /// loaded model, the host stand-in fills it for its placeholder humanoid.
        /// </summary>
        internal readonly Dictionary<HumanBodyBones, Transform> humanBones = new Dictionary<HumanBodyBones, Transform>();

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) =>
            humanBones.TryGetValue(humanBoneId, out var bone) ? bone : null;
    }
}
