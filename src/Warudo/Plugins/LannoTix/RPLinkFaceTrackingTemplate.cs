/*
 * Face tracking template that pairs an RPLinkReceiverAsset with a GetRPLinkReceiverDataNode. The
 * node's outputs feed the face pipeline: blendshapes directly, and bone rotations as rotation
 * offsets on the Face body part. Its options start with head and body movement and the idle head
 * animation turned off.
 */
using System;
using System.Collections.Generic;
using Warudo.Bootstrap.Templates;
using Warudo.Core.Attributes;
using Warudo.Core.Graphs;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.LannoTix.Assets;
using Warudo.Plugins.LannoTix.Nodes;

namespace Warudo.Plugins.LannoTix
{
    public class RPLinkFaceTrackingTemplateOption : FaceTrackingTemplateOptions
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            EnableHeadAndBodyMovements = false;
            IdleHeadAnimation = PassiveProceduralAnimationMode.Disabled;
        }
    }

    public class RPLinkFaceTrackingTemplate : FaceTrackingTemplate
    {
        public override Guid Id => Guid.Parse("1258c5a2-7a0c-4aed-87b3-673e8bcf58c1");
        public override CharacterTrackingTemplateType Type => CharacterTrackingTemplateType.FACE_TEMPLATE;
        public override Type OptionsType => typeof(RPLinkFaceTrackingTemplateOption);
        public override string Name => "NeoCore";
        public override string AutoCompleteName => "NeoCore";

        protected override IBlendShapeMapper CreateBlendShapeMapper()
        {
            // Blendshape names go through unchanged, matching the ARKit names the asset lists in
            // InputBlendShapes.
            return new IdentityBlendShapeMapper();
        }

        protected override List<string> BodyPartsToOffsetRotations => new List<string> { "Face" };
        public override List<Type> AssetDependencyTypes => new List<Type> {
            typeof(RPLinkReceiverAsset),
        };

        /// <summary>
        /// Binds the shared receiver asset to the character, adds a data node pointing at it, and
        /// reports the node's ports by nameof so they always match the node's method names. No root
        /// position port is given.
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
                BlendShapesPort = nameof(getReceiverDataNode.BlendShapes),
                RootPositionPort = null,
                BoneRotationOffsetsPort = nameof(getReceiverDataNode.BoneRotations)
            };
        }
    }
}
