/*
 * Builds a pose-tracking graph for a character from a receiver that a subclass supplies. Apply
 * first asks CreateReceiver for the receiver assets, a receiver node and that node's output port
 * names, and checks that those ports exist. It then wires either a full-body chain or a
 * per-body-part chain. Each update, that chain feeds smoothed rotations and tracked/untracked
 * weights into the character's bone overrides, and disabling the graph resets those overrides.
 * Subclasses can tune SmoothTime, ResetOffsetRotations and BodyPartsToOverrideRotations, and can
 * add nodes through OnPostProcessGraph before the graph is added to the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warudo.Core.Attributes;
using Warudo.Core.Data;
using Warudo.Core.Graphs;
using Warudo.Core.Localization;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.Core.Nodes;
using Warudo.Plugins.Core.Nodes.Event;
using Warudo.Plugins.Core.Assets.MotionCapture;

namespace Warudo.Bootstrap.Templates
{
    /// <summary>
    /// Subclasses only implement CreateReceiver; all other graph construction is shared in Apply.
    /// </summary>
    public abstract class GenericPoseTrackingTemplate : CharacterTrackingTemplate
    {
        public override CharacterTrackingTemplateType Type => CharacterTrackingTemplateType.PoseTracking;

        public override Type OptionsType => typeof(GenericPoseTrackingTemplateOptions);

        /// <summary>
        /// When true and the full-body chain is built, the update flow ends by overriding bone
        /// rotation offsets with the character's default bone rotations. If an offset transform
        /// port exists, disabling the graph also resets the character transform offset. It stays
        /// false unless a subclass sets it.
        /// </summary>
        protected virtual bool ResetOffsetRotations { get; set; }

        /// <summary>
        /// One value handed to every smoothing node Apply creates: the rotation list smoother in
        /// both chains, plus the position and transform smoothers in the full-body chain when those
        /// ports are given.
        /// </summary>
        protected virtual float SmoothTime => 0.6f;

        /// <summary>
        /// Read only by the full-body chain. Each entry must be an input port name on
        /// MergeCharacterBoneRotationListNode, and the receiver's rotation output is wired into the
        /// input of every listed part. A null or empty list makes Apply skip the merge node and
        /// smooth the receiver rotations directly. The property has no setter, but the list
        /// contents can still be changed.
        /// </summary>
        protected List<string> BodyPartsToOverrideRotations { get; } = new List<string>
        {
            nameof(GenericPoseTrackingTemplateOptions.TrackedBodyPart.Head),
            nameof(GenericPoseTrackingTemplateOptions.TrackedBodyPart.Pelvis),
            nameof(GenericPoseTrackingTemplateOptions.TrackedBodyPart.LeftArm),
            nameof(GenericPoseTrackingTemplateOptions.TrackedBodyPart.RightArm),
            nameof(GenericPoseTrackingTemplateOptions.TrackedBodyPart.LeftFingers),
            nameof(GenericPoseTrackingTemplateOptions.TrackedBodyPart.RightFingers),
            nameof(GenericPoseTrackingTemplateOptions.TrackedBodyPart.LeftLeg),
            nameof(GenericPoseTrackingTemplateOptions.TrackedBodyPart.RightLeg)
        };

        /// <summary>
        /// Must return non-null ReceiverAssets and a node whose data outputs include IsTrackedPort
        /// and BoneRotationsPort, otherwise Apply throws. BonePositionsPort and OffsetTransformPort
        /// may be null, which skips their stages. The graph passed in is the same one Apply wires
        /// and later adds to the scene.
        /// </summary>
        protected abstract CreateReceiverResult CreateReceiver(Scene scene, CharacterAsset character, Graph graph);

        /// <summary>
        /// Runs after all wiring and just before scene.AddGraph. The base version does nothing.
        /// </summary>
        protected virtual void OnPostProcessGraph(Graph graph)
        {
        }

        /// <summary>
        /// Returns the receiver assets and a one-element graph list, and that graph is already
        /// added to the scene on return. If any check below throws, the graph is never added to the
        /// scene.
        /// </summary>
        public override (List<Asset> CreatedAssets, List<Graph> CreatedGraphs) Apply(CharacterAsset character)
        {
            var assets = new List<Asset>();
            var graphs = new List<Graph>();

            var scene = character.Scene;
            // A direct cast, so it throws InvalidCastException if Options holds any other options
            // type.
            var options = (GenericPoseTrackingTemplateOptions)Options;
            var graph = new Graph()
            {
                Name = "POSE_TRACKING".Localized() + " - " + Name.Localized(),
                Enabled = true
            };
            graphs.Add(graph);
            
            // Relies on CreateReceiverResult.Deconstruct, so the six variables bind by position,
            // not by name.
            var (receiverAssets, receiverNode, isTrackedPort, boneRotationsPort, bonePositionsPort, offsetTransformPort) = CreateReceiver(scene, character, graph);
            if (receiverAssets == null)
            {
                throw new Exception("Receiver assets cannot be null");
            }
            // Mirroring is pushed into every GenericTrackerAsset among the receiver assets. Assets
            // of other types are passed through untouched.
            foreach (var receiverAsset in receiverAssets)
            {
                if (receiverAsset is GenericTrackerAsset genericTrackerAsset)
                {
                    genericTrackerAsset.SetDataInput(nameof(GenericTrackerAsset.MirroredTracking), 
                        options.MirroredTracking);
                }
            }
            assets.AddRange(receiverAssets);

            // The two required ports are always checked. The optional ones are checked only when
            // they are non-null.
            if (!receiverNode.DataOutputPortCollection.ContainsPort(isTrackedPort))
            {
                throw new Exception($"Receiver node {receiverNode.Name} does not contain port {isTrackedPort}");
            }
            if (!receiverNode.DataOutputPortCollection.ContainsPort(boneRotationsPort))
            {
                throw new Exception($"Receiver node {receiverNode.Name} does not contain port {boneRotationsPort}");
            }
            if (bonePositionsPort != null && !receiverNode.DataOutputPortCollection.ContainsPort(bonePositionsPort))
            {
                throw new Exception($"Receiver node {receiverNode.Name} does not contain port {bonePositionsPort}");
            }
            if (offsetTransformPort != null && !receiverNode.DataOutputPortCollection.ContainsPort(offsetTransformPort))
            {
                throw new Exception($"Receiver node {receiverNode.Name} does not contain port {offsetTransformPort}");
            }
            
            // Full-body flow on each update: rotation override, then the optional position
            // override, then the optional transform offset, then the optional rotation-offset
            // reset. All of these stages share one weight switch.
            if (options.TrackAllBones)
            {
                var onUpdatePoseGraphNode = graph.AddNode<OnUpdateNode>();

                var maximumCharacterBoneWeightsNode = graph.AddNode<MaximumCharacterBoneWeightsNode>();
                var minimumCharacterBoneWeightsNode = graph.AddNode<MinimumCharacterBoneWeightsNode>();
                // Disabling the graph triggers ResetOverrideCharacterBones on this character,
                // clearing the bone overrides this graph applies.
                var onDisableGraphNode = graph.AddNode<OnDisableGraphNode>();
                var resetOverrideCharacterBonesNode = graph.AddNode<ResetOverrideCharacterBonesNode>();
                resetOverrideCharacterBonesNode.SetDataInput(nameof(ResetOverrideCharacterBonesNode.Character), character);
                graph.AddFlowConnection(onDisableGraphNode, nameof(OnDisableGraphNode.Exit), resetOverrideCharacterBonesNode,
                    nameof(ResetOverrideCharacterBonesNode.Enter));
                
                // While the receiver's tracked port is true, weights come from
                // MaximumCharacterBoneWeights; otherwise they come from
                // MinimumCharacterBoneWeights.
                var switchBoneWeightsNode = graph.AddNode<SwitchFloatListNode>();
                graph.AddDataConnection(maximumCharacterBoneWeightsNode, 
                    nameof(MaximumCharacterBoneWeightsNode.Output), 
                    switchBoneWeightsNode, 
                    nameof(SwitchFloatListNode.IfTrue));
                graph.AddDataConnection(minimumCharacterBoneWeightsNode, 
                    nameof(MinimumCharacterBoneWeightsNode.Output), 
                    switchBoneWeightsNode, 
                    nameof(SwitchFloatListNode.IfFalse));
                graph.AddDataConnection(receiverNode, isTrackedPort, 
                    switchBoneWeightsNode, 
                    nameof(SwitchFloatListNode.Condition));
                
                var smoothRotationListNode = graph.AddNode<SmoothRotationListNode>();
                smoothRotationListNode.SetDataInput(nameof(SmoothRotationListNode.SmoothTime), SmoothTime);
                
                // A null list and an empty list both fall through to the direct
                // receiver-to-smoother connection in the else branch.
                if (BodyPartsToOverrideRotations != null && BodyPartsToOverrideRotations.Count > 0)
                {
                    var mergeBoneRotationListNode = graph.AddNode<MergeCharacterBoneRotationListNode>();
                    foreach (var bodyPart in BodyPartsToOverrideRotations)
                    {
                        // The same receiver rotation output is connected once per listed part,
                        // using the part name as the merge node's input port name.
                        graph.AddDataConnection(receiverNode, boneRotationsPort, mergeBoneRotationListNode, bodyPart);
                    }
                    graph.AddDataConnection(mergeBoneRotationListNode, nameof(MergeCharacterBoneRotationListNode.BoneRotations), smoothRotationListNode, nameof(SmoothRotationListNode.Rotations));
                }
                else
                {
                    graph.AddDataConnection(receiverNode, boneRotationsPort, smoothRotationListNode,
                        nameof(SmoothRotationListNode.Rotations));
                }
                
                var overrideCharacterBoneRotationsNode = graph.AddNode<OverrideCharacterBoneRotationsNode>();
                overrideCharacterBoneRotationsNode.SetDataInput(nameof(OverrideCharacterBoneRotationsNode.Character), character);
                graph.AddDataConnection(switchBoneWeightsNode, nameof(SwitchFloatListNode.Output), overrideCharacterBoneRotationsNode,
                    nameof(OverrideCharacterBoneRotationsNode.BoneRotationWeights));
                graph.AddDataConnection(smoothRotationListNode, nameof(SmoothRotationListNode.SmoothedRotations),
                    overrideCharacterBoneRotationsNode, nameof(OverrideCharacterBoneRotationsNode.BoneLocalRotations));
                graph.AddFlowConnection(onUpdatePoseGraphNode, nameof(OnUpdateNode.Exit), overrideCharacterBoneRotationsNode,
                    nameof(OverrideCharacterBoneRotationsNode.Enter));

                // lastNode holds the tail of the update flow so that each optional stage attaches
                // after the previous one. With both optional ports set, the order is rotations,
                // then positions, then transform offset.
                Node lastNode = overrideCharacterBoneRotationsNode;

                // Add additional node chain to override bone positions if provided
                if (bonePositionsPort != null)
                {
                    var overrideCharacterBonePositionsNode = graph.AddNode<OverrideCharacterBonePositionsNode>();
                    overrideCharacterBonePositionsNode.SetDataInput(nameof(OverrideCharacterBonePositionsNode.Character), character);
                    var smoothPositionListNode = graph.AddNode<SmoothPositionListNode>();
                    smoothPositionListNode.SetDataInput(nameof(SmoothPositionListNode.SmoothTime), SmoothTime);
                    
                    graph.AddDataConnection(receiverNode, bonePositionsPort, smoothPositionListNode, nameof(SmoothPositionListNode.Positions));
                    graph.AddDataConnection(smoothPositionListNode, nameof(SmoothPositionListNode.SmoothedPositions), overrideCharacterBonePositionsNode, nameof(OverrideCharacterBonePositionsNode.BoneLocalPositions));
                    // Positions reuse the rotation weight switch, so both overrides move between
                    // maximum and minimum weights together.
                    graph.AddDataConnection(switchBoneWeightsNode, nameof(SwitchFloatListNode.Output), overrideCharacterBonePositionsNode, nameof(OverrideCharacterBonePositionsNode.BonePositionWeights));
                    
                    // Only the strings "Exit" and "Enter" matter here. nameof on another node type
                    // just produces those port names.
                    graph.AddFlowConnection(lastNode, nameof(OverrideCharacterBoneRotationsNode.Exit), overrideCharacterBonePositionsNode, nameof(OverrideCharacterBoneRotationsNode.Enter));
                    
                    lastNode = overrideCharacterBonePositionsNode;
                }
                if (offsetTransformPort != null)
                {
                    var offsetCharacterTransformNode = graph.AddNode<OffsetCharacterTransformNode>();
                    offsetCharacterTransformNode.SetDataInput(nameof(OffsetCharacterTransformNode.Character), character);
                    var smoothTransformNode = graph.AddNode<SmoothTransformNode>();
                    smoothTransformNode.SetDataInput(nameof(SmoothTransformNode.SmoothTime), SmoothTime);
                    graph.AddDataConnection(receiverNode, offsetTransformPort, smoothTransformNode, nameof(SmoothTransformNode.InputTransform));
                    graph.AddDataConnection(smoothTransformNode, nameof(SmoothTransformNode.SmoothedTransform), offsetCharacterTransformNode, nameof(OffsetCharacterTransformNode.Offset));
                    // As above, these nameof expressions only supply the "Exit" and "Enter" port
                    // name strings.
                    graph.AddFlowConnection(lastNode, nameof(OverrideCharacterBoneRotationsNode.Exit), offsetCharacterTransformNode, nameof(OverrideCharacterBonePositionsNode.Enter));
                    lastNode = offsetCharacterTransformNode;

                    // This is chained after the bone reset, so disabling the graph also clears the
                    // transform offset this stage applied.
                    if (ResetOffsetRotations)
                    {
                        var resetCharacterTransformNode = graph.AddNode<ResetCharacterTransformOffsetNode>();
                        resetCharacterTransformNode.SetDataInput(nameof(ResetCharacterTransformOffsetNode.Character), 
                            character);
                        graph.AddFlowConnection(resetOverrideCharacterBonesNode, nameof(ResetOverrideCharacterBonesNode.Exit),
                            resetCharacterTransformNode, nameof(ResetCharacterTransformOffsetNode.Enter));
                    }
                }
                
                // This stage attaches after whichever stage ran last, and it takes its rotation
                // offsets from the character's default bone rotations.
                if (ResetOffsetRotations)
                {
                    var overrideCharacterBoneRotationOffsets = graph.AddNode<OverrideCharacterBoneRotationOffsetsNode>();
                    overrideCharacterBoneRotationOffsets.SetDataInput(nameof(OverrideCharacterBoneRotationOffsetsNode.Character), character);
                    var defaultCharacterBoneRotationsNode = graph.AddNode<DefaultCharacterBoneRotationListNode>();
                    graph.AddFlowConnection(lastNode, nameof(OverrideCharacterBoneRotationsNode.Exit),
                        overrideCharacterBoneRotationOffsets, nameof(OverrideCharacterBoneRotationOffsetsNode.Enter));
                    graph.AddDataConnection(defaultCharacterBoneRotationsNode,
                        nameof(DefaultCharacterBoneRotationListNode.Output), overrideCharacterBoneRotationOffsets,
                        nameof(OverrideCharacterBoneRotationOffsetsNode.BoneRotationOffsets));
                    lastNode = overrideCharacterBoneRotationOffsets;
                }
            }
            else
            {
                // Per-part chain: only parts selected in TrackedBodyParts take receiver data,
                // while the other parts and the face keep the pipeline's current override
                // rotations and weights. The position and offset ports are not wired in this
                // branch, and ResetOffsetRotations has no effect here.
                var onUpdatePoseGraphNode = graph.AddNode<OnUpdateNode>();
                var onDisableGraphNode = graph.AddNode<OnDisableGraphNode>();
                
                var maximumCharacterBoneWeightsNode = graph.AddNode<MaximumCharacterBoneWeightsNode>();
                var minimumCharacterBoneWeightsNode = graph.AddNode<MinimumCharacterBoneWeightsNode>();
                
                var resetOverrideCharacterBonesNode = graph.AddNode<ResetOverrideCharacterBonesNode>();
                resetOverrideCharacterBonesNode.SetDataInput(nameof(ResetOverrideCharacterBonesNode.Character), character);
                graph.AddFlowConnection(onDisableGraphNode, nameof(OnDisableGraphNode.Exit), resetOverrideCharacterBonesNode,
                    nameof(ResetOverrideCharacterBonesNode.Enter));
                
                var switchBoneRotationsNode = graph.AddNode<SwitchRotationListNode>();
                var switchBoneWeightsNode = graph.AddNode<SwitchFloatListNode>();
                
                var getCharacterAnimationPipelineDataNode =
                    graph.AddNode<GetCharacterAnimationPipelineDataNode>();
                getCharacterAnimationPipelineDataNode.SetDataInput(
                    nameof(GetCharacterAnimationPipelineDataNode.Character), character);
                
                // When untracked, the rotation switch falls back to the pipeline's existing
                // override rotations rather than to the receiver's values.
                graph.AddDataConnection(receiverNode, isTrackedPort, switchBoneRotationsNode, "Condition");
                graph.AddDataConnection(receiverNode, boneRotationsPort, switchBoneRotationsNode, "IfTrue");
                graph.AddDataConnection(getCharacterAnimationPipelineDataNode,
                    nameof(GetCharacterAnimationPipelineDataNode.OverrideBoneRotations), switchBoneRotationsNode,
                    "IfFalse");
                
                graph.AddDataConnection(receiverNode, isTrackedPort, switchBoneWeightsNode, "Condition");
                graph.AddDataConnection(maximumCharacterBoneWeightsNode, 
                    nameof(MaximumCharacterBoneWeightsNode.Output), 
                    switchBoneWeightsNode, 
                    nameof(SwitchFloatListNode.IfTrue));
                graph.AddDataConnection(minimumCharacterBoneWeightsNode,
                    nameof(MinimumCharacterBoneWeightsNode.Output), switchBoneWeightsNode, 
                    nameof(SwitchFloatListNode.IfFalse));
                
                // The Face inputs of both merge nodes always read from the pipeline, whatever
                // parts are selected.
                var mergeBoneRotationsNode = graph.AddNode<MergeCharacterBoneRotationListNode>();
                graph.AddDataConnection(getCharacterAnimationPipelineDataNode,
                    nameof(GetCharacterAnimationPipelineDataNode.OverrideBoneRotations), mergeBoneRotationsNode,
                    "Face");
                var mergeBoneWeightsNode = graph.AddNode<MergeCharacterBoneWeightsNode>();
                graph.AddDataConnection(getCharacterAnimationPipelineDataNode,
                    nameof(GetCharacterAnimationPipelineDataNode.OverrideBoneRotationWeights), mergeBoneWeightsNode,
                    "Face");

                // Enum values become their names so they can be matched against Enum.GetNames.
                // Duplicates collapse, and an empty array routes every part to the pipeline.
                // Example: {Head, LeftArm} sends the switch outputs to the Head and LeftArm inputs
                // and the pipeline outputs to the other six.
                var configuredBodyParts = options.TrackedBodyParts
                    .Select(it => it.ToString()).ToHashSet();
                // Every enum name gets exactly one connection on each merge node, so no body-part
                // input is left unconnected.
                foreach (var bodyPart in Enum.GetNames(typeof(GenericPoseTrackingTemplateOptions.TrackedBodyPart)))
                {
                    if (configuredBodyParts.Contains(bodyPart))
                    {
                        graph.AddDataConnection(switchBoneRotationsNode, "Output", 
                            mergeBoneRotationsNode, 
                            bodyPart);
                        graph.AddDataConnection(switchBoneWeightsNode, "Output", 
                            mergeBoneWeightsNode, 
                            bodyPart);
                    }
                    else
                    {
                        graph.AddDataConnection(getCharacterAnimationPipelineDataNode,
                            nameof(GetCharacterAnimationPipelineDataNode.OverrideBoneRotations), 
                            mergeBoneRotationsNode, 
                            bodyPart);
                        graph.AddDataConnection(getCharacterAnimationPipelineDataNode,
                            nameof(GetCharacterAnimationPipelineDataNode.OverrideBoneRotationWeights), mergeBoneWeightsNode, 
                            bodyPart);
                    }
                }

                // Only rotations are smoothed in this branch; the merged weights go straight to
                // the override.
                var smoothRotationListNode = graph.AddNode<SmoothRotationListNode>();
                smoothRotationListNode.SetDataInput(nameof(SmoothRotationListNode.SmoothTime), SmoothTime);
                graph.AddDataConnection(mergeBoneRotationsNode, nameof(MergeCharacterBoneRotationListNode.BoneRotations),
                    smoothRotationListNode, nameof(SmoothRotationListNode.Rotations));
                
                var overrideCharacterBoneRotationsNode = graph.AddNode<OverrideCharacterBoneRotationsNode>();
                overrideCharacterBoneRotationsNode.SetDataInput(nameof(OverrideCharacterBoneRotationsNode.Character), character);
                graph.AddDataConnection(smoothRotationListNode, nameof(SmoothRotationListNode.SmoothedRotations),
                    overrideCharacterBoneRotationsNode, nameof(OverrideCharacterBoneRotationsNode.BoneLocalRotations));
                graph.AddDataConnection(mergeBoneWeightsNode, nameof(MergeCharacterBoneWeightsNode.BoneWeights),
                    overrideCharacterBoneRotationsNode,
                    nameof(OverrideCharacterBoneRotationsNode.BoneRotationWeights));
                graph.AddFlowConnection(onUpdatePoseGraphNode, nameof(OnUpdateNode.Exit), overrideCharacterBoneRotationsNode,
                    nameof(OverrideCharacterBoneRotationsNode.Enter));
            }
            
            OnPostProcessGraph(graph);
            
            scene.AddGraph(graph);

            return (assets, graphs);
        }

        /// <summary>
        /// Carrier for CreateReceiver's output. Deconstruct fixes the order (assets, node, tracked,
        /// rotations, positions, offset) that Apply's tuple pattern depends on.
        /// </summary>
        protected class CreateReceiverResult
        {
            public List<Asset> ReceiverAssets;
            public Node ReceiverNode;
            public string IsTrackedPort;
            public string BoneRotationsPort;
            public string BonePositionsPort;
            public string OffsetTransformPort;

            public void Deconstruct(out List<Asset> receiverAssets, out Node receiverNode, out string isTrackedPort,
                out string boneRotationsPort, out string bonePositionsPort, out string offsetTransformPort)
            {
                receiverAssets = ReceiverAssets;
                receiverNode = ReceiverNode;
                isTrackedPort = IsTrackedPort;
                boneRotationsPort = BoneRotationsPort;
                bonePositionsPort = BonePositionsPort;
                offsetTransformPort = OffsetTransformPort;
            }
        }
    }

    public class GenericPoseTrackingTemplateOptions : CharacterTemplateOptions
    {
        /// <summary>
        /// Member names double as input port names on both merge node types in Apply, so renaming a
        /// member changes which port gets wired.
        /// </summary>
        public enum TrackedBodyPart
        {
            [Label("BONE_WEIGHTS_HEAD")]
            Head,
            [Label("BONE_WEIGHTS_PELVIS")]
            Pelvis,
            [Label("BONE_WEIGHTS_LEFT_ARM")]
            LeftArm,
            [Label("BONE_WEIGHTS_RIGHT_ARM")]
            RightArm,
            [Label("BONE_WEIGHTS_LEFT_FINGERS")]
            LeftFingers,
            [Label("BONE_WEIGHTS_RIGHT_FINGERS")]
            RightFingers,
            [Label("BONE_WEIGHTS_LEFT_LEG")]
            LeftLeg,
            [Label("BONE_WEIGHTS_RIGHT_LEG")]
            RightLeg
        }

        /// <summary>
        /// Applied to each GenericTrackerAsset the receiver returns, in both chains.
        /// </summary>
        [DataInput(-998)]
        [Label("MIRRORED_TRACKING")]
        public bool MirroredTracking;
        
        /// <summary>
        /// True selects the full-body chain in Apply; false hands part selection to
        /// TrackedBodyParts.
        /// </summary>
        [DataInput(-1000)]
        [Label("TRACK_FULL_BODY")]
        [Description("TRACK_FULL_BODY_DESCRIPTION")]
        public bool TrackAllBones = true;

        /// <summary>
        /// Hidden while TrackAllBones is true, matching Apply ignoring it then. Array order does
        /// not matter, because Apply turns it into a set.
        /// </summary>
        [DataInput(-999)]
        [Label("TRACKED_BODY_PARTS")]
        [HiddenIf(nameof(TrackAllBones), Is.True)]
        public TrackedBodyPart[] TrackedBodyParts = new TrackedBodyPart[]
        {
            TrackedBodyPart.Pelvis,
            TrackedBodyPart.Head,
            TrackedBodyPart.LeftArm,
            TrackedBodyPart.RightArm,
            TrackedBodyPart.LeftFingers,
            TrackedBodyPart.RightFingers,
            TrackedBodyPart.LeftLeg,
            TrackedBodyPart.RightLeg
        };
    }
}
