/*
 * Exposes a receiver asset's tracked flag, bone arrays and blendshapes as graph outputs for the
 * tracking templates to wire up. With no Receiver set, IsTracked yields false and the other
 * outputs yield null.
 */
using System.Collections.Generic;
using UnityEngine;
using Warudo.Core.Attributes;
using Warudo.Core.Graphs;
using Warudo.Plugins.Core.Assets.MotionCapture;
using Warudo.Plugins.LannoTix.Assets;

namespace Warudo.Plugins.LannoTix.Nodes
{
    [NodeType(Id = "c395d163-f9b6-422a-970a-3353f7a70043", Title = "GET_RPLINK_RECEIVER_DATA", Category = "CATEGORY_MOTION_CAPTURE")]
    public class GetRPLinkReceiverDataNode : Node
    {
        [DataInput, Label("RECEIVER")]
        public RPLinkReceiverAsset Receiver;

        [DataOutput, Label("IS_TRACKED")]
        public bool IsTracked()
        {
            return Receiver?.IsTracked ?? false;
        }

        [DataOutput, Label("BONE_POSITIONS")]
        public Vector3[] BonePositions()
        {
            return Receiver?.LatestBonePositions;
        }

        [DataOutput, Label("BONE_ROTATIONS")]
        public Quaternion[] BoneRotations()
        {
            return Receiver?.LatestBoneRotations;
        }

        [DataOutput, Label("BLENDSHAPES")]
        public Dictionary<string, float> BlendShapes()
        {
            return Receiver?.LatestBlendShapes;
        }
    }
}
