/*
 * Builds a face-tracking graph for a character from a receiver node and a blend shape mapper that
 * subclasses supply, then adds the graph to the character's scene. Apply first validates the
 * receiver result. Unless the mapper is the ARKit pass-through, it lowers three mouth mappings on
 * generic trackers. It then wires paths keyed on the receiver's tracked flag: blend shapes, which
 * switch to an empty list when untracked and are then mapped, smoothed and set on each update.
 * Bone rotation offsets switch to defaults when untracked and are merged per body part, smoothed
 * and applied after the blend shapes in the same update flow. Disabling the graph runs a reset
 * chain.
 */
using System;
using System.Collections.Generic;
using Warudo.Core;
using Warudo.Core.Data;
using Warudo.Core.Graphs;
using Warudo.Core.Localization;
using Warudo.Core.Plugins;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.Core.Assets.MotionCapture;
using Warudo.Plugins.Core.Nodes;
using UnityEngine;
using Warudo.Plugins.Core.Utils;
using System.Linq;

namespace Warudo.Bootstrap.Templates
{
    public abstract class FaceTrackingTemplate : CharacterTrackingTemplate
    {
        public override CharacterTrackingTemplateType Type => CharacterTrackingTemplateType.FaceTrackingTemplate;

        public override Type OptionsType => typeof(FaceTrackingTemplateOptions);

        /// <summary>
        /// Input port names on the merge rotation node that receive the receiver's rotation
        /// offsets. Apply throws if this is null, and it is replaced by just Face when head and
        /// body movements are off.
        /// </summary>
        protected abstract List<string> BodyPartsToOffsetRotations { get; }

        /// <summary>
        /// Fed to the SmoothTime inputs of the blend shape and bone rotation smoothing nodes;
        /// subclasses may override them.
        /// </summary>
        protected virtual float SmoothBlendShapesTime => 0.2f;
        protected virtual float SmoothBodyMovementTime => 0.6f;
        protected virtual float SmoothRootPositionTime => 0.6f;

        /// <summary>
        /// Apply throws unless the assets, node, tracked port, blend shape port and rotation
        /// offsets port are all non-null, and unless the node has the tracked and blend shape ports
        /// as data outputs. The root position port is not checked.
        /// </summary>
        protected abstract FaceTrackingTemplate.CreateReceiverResult CreateReceiver(Scene scene, CharacterAsset character, Graph graph);

        /// <summary>
        /// Called once per Apply. Its Apply inserts nodes between the switched blend shape list and
        /// the smoother, and its counts decide the VRM proxy flag.
        /// </summary>
        protected abstract IBlendShapeMapper CreateBlendShapeMapper();

        /// <summary>
        /// Returns the receiver's assets and the one created graph, which is already added to the
        /// scene by then.
        /// </summary>
        public override (List<Asset> CreatedAssets, List<Graph> CreatedGraphs) Apply(CharacterAsset character)
        {
            var assets = new List<Asset>();
            var graphs = new List<Graph>();

            var scene = character.Scene;

            var graph = new Graph
            {
                Name = "FACE_TRACKING".Localized() + " - " + Name.Localized(),
                Enabled = true,
            };
            graphs.Add(graph);

            var (receiverAssets, receiverNode, isTrackedPort, blendShapesPort, rootPositionPort, boneRotationOffsetsPort) = CreateReceiver(scene, character, graph);
            
            // Each check throws on the first failure, and the graph has not been added to the
            // scene yet at that point.
            if (receiverAssets == null)
            {
                throw new Exception("Receiver assets cannot be null");
            }

            assets.AddRange(receiverAssets);

            if (receiverNode == null)
            {
                throw new Exception("The receiver node must not be null.");
            }

            if (isTrackedPort == null)
            {
                throw new Exception("The isTrackedPort must not be null.");
            }

            if (blendShapesPort == null)
            {
                throw new Exception("The blendShapesPort must not be null.");
            }

            if (boneRotationOffsetsPort == null)
            {
                throw new Exception("The boneRotationOffsetsPort must not be null.");
            }

            // Only these two ports are checked against the node's data outputs; the rotation
            // offsets port is only null-checked.
            if (!receiverNode.DataOutputPortCollection.ContainsPort(isTrackedPort))
            {
                throw new Exception("The receiver node must have a data output port named \"" + isTrackedPort + "\".");
            }
            if (!receiverNode.DataOutputPortCollection.ContainsPort(blendShapesPort))
            {
                throw new Exception("The receiver node must have a data output port named \"" + blendShapesPort + "\".");
            }

            var blendShapeMapper = CreateBlendShapeMapper();
            var options = (FaceTrackingTemplateOptions)Options;
            // Only assets returned by the receiver are scanned, and only mappings named exactly
            // jawOpen, mouthFunnel or mouthPucker get a target minimum of -0.15; the log gives the
            // reason as keeping the mouth from opening by default.
            if (blendShapeMapper is not ARKitToARKitBlendShapeMapper)
            {
                Debug.Log($"Offsetting jawOpen, mouthFunnel and mouthPucker to prevent the mouth from opening by default");
                foreach (var asset in assets)
                {
                    if (asset is GenericTrackerAsset tracker)
                    {
                        foreach (var mappingData in tracker.BlendShapesMapping.BlendShapeMappings)
                        {
                            switch (mappingData.BlendShape)
                            {
                                case "jawOpen":
                                case "mouthFunnel":
                                case "mouthPucker":
                                    mappingData.TargetValueMin = -0.15f;
                                    break;
                            }
                        }
                    }
                }
            }

            // Everything starts here
            var switchFloatNode = graph.AddNode<SwitchFloatNode>();
            // The tracked flag drives the condition; moving to the true value of 1 and back both
            // take 2 seconds, with no delay on the way to true.
            switchFloatNode.SetDataInput("IfTrue", 1f);
            switchFloatNode.SetDataInput("ToTrueTransitionTime", 2f);
            switchFloatNode.SetDataInput("ToTrueTransitionDelay", 0f);
            switchFloatNode.SetDataInput("ToFalseTransitionTime", 2f);
            graph.AddDataConnection(receiverNode, isTrackedPort, switchFloatNode, "Condition");

            var onUpdateNode = graph.AddNode<Warudo.Plugins.Core.Nodes.Event.OnUpdateNode>();

            var emptyBlendShapeListNode = graph.AddNode<EmptyBlendShapeListNode>();
            var onDisableGraphNode = graph.AddNode<Warudo.Plugins.Core.Nodes.Event.OnDisableGraphNode>();

            // While the receiver reports tracking, its blend shapes pass through; otherwise the
            // empty list is passed on.
            var switchBlendShapeListNode = graph.AddNode<SwitchBlendShapeListNode>();
            graph.AddDataConnection(receiverNode, blendShapesPort, switchBlendShapeListNode, "IfTrue");
            graph.AddDataConnection(receiverNode, isTrackedPort, switchBlendShapeListNode, "Condition");
            graph.AddDataConnection(emptyBlendShapeListNode, "Output", switchBlendShapeListNode, "IfFalse");

            var resetCharacterTrackingBlendShapesNode = graph.AddNode<ResetCharacterTrackingBlendShapesNode>();
            resetCharacterTrackingBlendShapesNode.SetDataInput("Character", character);
            // Runs when the graph is disabled and is followed by the bone override reset that is
            // wired further down.
            graph.AddFlowConnection(onDisableGraphNode, "Exit", resetCharacterTrackingBlendShapesNode, "Enter");

            var smoothBlendShapeListNode = graph.AddNode<SmoothBlendShapeListNode>();
            smoothBlendShapeListNode.SetDataInput("SmoothTime", SmoothBlendShapesTime);
            // The mapper takes the switch's Output and returns the node and port at the end of
            // anything it added; for the ARKit pass-through, that is the switch itself.
            var (lastNode, lastOutputPort) = blendShapeMapper.Apply(character, graph, switchBlendShapeListNode, "Output");
            graph.AddDataConnection(lastNode, lastOutputPort, smoothBlendShapeListNode, "BlendShapes");
            lastNode = smoothBlendShapeListNode;

            var setCharacterTrackingBlendShapesNode = graph.AddNode<SetCharacterTrackingBlendShapesNode>();
            setCharacterTrackingBlendShapesNode.SetDataInput("Character", character);
            // Decided once, when the graph is built. For example, 10 available VRM clips against 8
            // blend shapes turns the proxy on, while 5 against 8 turns it off.
            setCharacterTrackingBlendShapesNode.SetDataInput("UseVRMBlendShapeProxy", blendShapeMapper.GetAvailableVRMBlendShapeClipCount(character) >= blendShapeMapper.GetAvailableBlendShapeCount(character));
            graph.AddDataConnection(lastNode, lastNode == smoothBlendShapeListNode ? "SmoothedBlendShapes" : "OutputBlendShapes", setCharacterTrackingBlendShapesNode, "BlendShapes");
            graph.AddFlowConnection(onUpdateNode, "Exit", setCharacterTrackingBlendShapesNode, "Enter");

            lastNode = setCharacterTrackingBlendShapesNode;

            // When untracked, the rotation switch falls back to the default bone rotation list;
            // otherwise it forwards the receiver's offsets.
            var defaultCharacterBoneRotationListNode = graph.AddNode<DefaultCharacterBoneRotationListNode>();
            var switchRotationListNode = graph.AddNode<SwitchRotationListNode>();
            graph.AddDataConnection(defaultCharacterBoneRotationListNode, "Output", switchRotationListNode, "IfFalse");
            graph.AddDataConnection(receiverNode, isTrackedPort, switchRotationListNode, "Condition");
            graph.AddDataConnection(receiverNode, boneRotationOffsetsPort, switchRotationListNode, "IfTrue");
            

            var mergeCharacterBoneRotationListNode = graph.AddNode<MergeCharacterBoneRotationListNode>();
            if (BodyPartsToOffsetRotations == null)
            {
                throw new Exception("BodyPartsToOffsetRotations must be overridden.");
            }
            
            var finalBodyPartsToOffsetRotations = BodyPartsToOffsetRotations;
            // With head and body movements off, only the merge node's Face input is connected,
            // whatever the subclass lists.
            if (!options.EnableHeadAndBodyMovements)
            {
                finalBodyPartsToOffsetRotations = new()
                {
                    "Face"
                };
            }

            // The same switched rotation list feeds one merge input for each listed name.
            foreach (var bodyPart in finalBodyPartsToOffsetRotations)
            {
                graph.AddDataConnection(switchRotationListNode, "Output", mergeCharacterBoneRotationListNode, bodyPart);
            }
            
            var smoothRotationListNode = graph.AddNode<SmoothRotationListNode>();
            smoothRotationListNode.SetDataInput("SmoothTime", SmoothBodyMovementTime);
            graph.AddDataConnection(mergeCharacterBoneRotationListNode, "BoneRotations", smoothRotationListNode, "Rotations");
            
            var overrideCharacterBoneRotationOffsetsNode = graph.AddNode<OverrideCharacterBoneRotationOffsetsNode>();
            overrideCharacterBoneRotationOffsetsNode.SetDataInput("Character", character);
            graph.AddDataConnection(smoothRotationListNode, "SmoothedRotations", overrideCharacterBoneRotationOffsetsNode, "BoneRotationOffsets");
            // Chained after the blend shape setter, so on each update blend shapes are set first,
            // then bone offsets.
            graph.AddFlowConnection(lastNode, "Exit", overrideCharacterBoneRotationOffsetsNode, "Enter");
            lastNode = overrideCharacterBoneRotationOffsetsNode;
            
            var resetOverrideCharacterBonesNode = graph.AddNode<ResetOverrideCharacterBonesNode>();
            resetOverrideCharacterBonesNode.SetDataInput("Character", character);
            // Chained after the blend shape reset, so disabling the graph resets blend shapes
            // first and then the overridden bones.
            graph.AddFlowConnection(resetCharacterTrackingBlendShapesNode, "Exit", resetOverrideCharacterBonesNode, "Enter");

            // Subclass hook to add or rewire nodes; it runs after all the built-in wiring and
            // before the graph joins the scene.
            OnPostProcessGraph(graph);

            scene.AddGraph(graph);

            return (assets, graphs);
        }

        protected virtual void OnPostProcessGraph(Graph graph)
        {
        }

        /// <summary>
        /// Holds CreateReceiver's outputs; Deconstruct lets Apply unpack all six fields into locals
        /// in declaration order.
        /// </summary>
        protected class CreateReceiverResult
        {
            public List<Asset> ReceiverAssets;

            public Node ReceiverNode;
            
            public string IsTrackedPort;
            
            public string BlendShapesPort;
            
            public string RootPositionPort;
            
            public string BoneRotationOffsetsPort;

            public void Deconstruct(out List<Asset> receiverAssets, out Node receiverNode, out string isTrackedPort, out string blendShapesPort, out string rootPositionPort, out string boneRotationOffsetsPort)
            {
                receiverAssets = ReceiverAssets;
                receiverNode = ReceiverNode;
                isTrackedPort = IsTrackedPort;
                blendShapesPort = BlendShapesPort;
                rootPositionPort = RootPositionPort;
                boneRotationOffsetsPort = BoneRotationOffsetsPort;
            }
        }
    }
}
