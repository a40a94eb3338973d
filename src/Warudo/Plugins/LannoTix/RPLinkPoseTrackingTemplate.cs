/*
 * Pose tracking template that depends on the same RPLinkReceiverAsset type as the face template.
 * It drives body bones from the data node's rotation and position outputs.
 */
using System;
using System.Collections.Generic;
using Warudo.Bootstrap.Templates;
using Warudo.Core.Graphs;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.LannoTix.Assets;
using Warudo.Plugins.LannoTix.Nodes;

namespace Warudo.Plugins.LannoTix
{
    public class RPLinkPoseTrackingTemplate : GenericPoseTrackingTemplate
    {
        public override Guid Id => Guid.Parse("5acbc47c-240e-448f-ab48-e6de2e199a4e");
        public override CharacterTrackingTemplateType Type => CharacterTrackingTemplateType.POSE_TEMPLATE;
        public override string Name => "NeoCore";
        public override string AutoCompleteName => "NeoCore";
        public override List<Type> AssetDependencyTypes => new List<Type> {
            typeof(RPLinkReceiverAsset),
        };

        /// <summary>
        /// Sets the asset's Character input and adds a node reading from it. The port names come
        /// from nameof on the node's output methods.
        /// </summary>
        protected override CreateReceiverResult CreateReceiver(Scene scene, CharacterAsset character, Graph graph)
        {
            var receiver = GetAssetDependency<RPLinkReceiverAsset>(scene);
            receiver.SetDataInput("Character", character);

            var getReceiverDataNode = graph.AddNode<GetRPLinkReceiverDataNode>();
            getReceiverDataNode.SetDataInput("Receiver", receiver);

            return new CreateReceiverResult
            {
                ReceiverAssets = new List<Asset> { receiver },
                ReceiverNode = getReceiverDataNode,
                IsTrackedPort = nameof(getReceiverDataNode.IsTracked),
                BoneRotationsPort = nameof(getReceiverDataNode.BoneRotations),
                BonePositionsPort = nameof(getReceiverDataNode.BonePositions),
            };
        }
    }
}
