// Stand-in for the host program's graph nodes (Warudo.Plugins.Core.Nodes), which can't be had
// here. The tracking templates wire these into graphs; each has only the ports that the templates
// name with nameof, and none of them computes anything.
using UnityEngine;
using Warudo.Core.Attributes;
using Warudo.Core.Graphs;
using Warudo.Plugins.Core.Assets.Character;

namespace Warudo.Plugins.Core.Nodes.Event
{
    public class OnUpdateNode : Node
    {
        public object Exit;
    }

    public class OnDisableGraphNode : Node
    {
        public object Exit;
    }
}

namespace Warudo.Plugins.Core.Nodes
{
    /// <summary>
    /// Enter and Exit are flow ports: the node runs when entered, then hands on to Exit.
    /// </summary>
    public abstract class CharacterFlowNode : Node
    {
        [DataInput] public CharacterAsset Character;
        public object Enter;
        public object Exit;
    }

    public class ResetOverrideCharacterBonesNode : CharacterFlowNode { }
    public class ResetCharacterTransformOffsetNode : CharacterFlowNode { }

    public class OverrideCharacterBoneRotationsNode : CharacterFlowNode
    {
        [DataInput] public float[] BoneRotationWeights;
        [DataInput] public Quaternion[] BoneLocalRotations;
    }

    public class OverrideCharacterBonePositionsNode : CharacterFlowNode
    {
        [DataInput] public float[] BonePositionWeights;
        [DataInput] public Vector3[] BoneLocalPositions;
    }

    public class OverrideCharacterBoneRotationOffsetsNode : CharacterFlowNode
    {
        [DataInput] public Quaternion[] BoneRotationOffsets;
    }

    public class OffsetCharacterTransformNode : CharacterFlowNode
    {
        [DataInput] public object Offset;
    }

    public class GetCharacterAnimationPipelineDataNode : Node
    {
        [DataInput] public CharacterAsset Character;
        [DataOutput] public Quaternion[] OverrideBoneRotations;
        [DataOutput] public float[] OverrideBoneRotationWeights;
    }

    public class MaximumCharacterBoneWeightsNode : Node
    {
        [DataOutput] public float[] Output;
    }

    public class MinimumCharacterBoneWeightsNode : Node
    {
        [DataOutput] public float[] Output;
    }

    public class DefaultCharacterBoneRotationListNode : Node
    {
        [DataOutput] public Quaternion[] Output;
    }

    public class SwitchFloatListNode : Node
    {
        [DataInput] public bool Condition;
        [DataInput] public float[] IfTrue;
        [DataInput] public float[] IfFalse;
        [DataOutput] public float[] Output;
    }

    public class MergeCharacterBoneRotationListNode : Node
    {
        [DataOutput] public Quaternion[] BoneRotations;
    }

    public class MergeCharacterBoneWeightsNode : Node
    {
        [DataOutput] public float[] BoneWeights;
    }

    public class SmoothRotationListNode : Node
    {
        [DataInput] public float SmoothTime;
        [DataInput] public Quaternion[] Rotations;
        [DataOutput] public Quaternion[] SmoothedRotations;
    }

    public class SmoothPositionListNode : Node
    {
        [DataInput] public float SmoothTime;
        [DataInput] public Vector3[] Positions;
        [DataOutput] public Vector3[] SmoothedPositions;
    }

    public class SmoothTransformNode : Node
    {
        [DataInput] public float SmoothTime;
        [DataInput] public object InputTransform;
        [DataOutput] public object SmoothedTransform;
    }

    // The face template names the ports of these by string only.
    public class SwitchRotationListNode : Node { }
    public class SwitchFloatNode : Node { }
    public class EmptyBlendShapeListNode : Node { }
    public class SwitchBlendShapeListNode : Node { }
    public class SmoothBlendShapeListNode : Node { }
    public class ResetCharacterTrackingBlendShapesNode : Node { }
    public class SetCharacterTrackingBlendShapesNode : Node { }
}
