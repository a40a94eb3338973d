/*
 * Checks what the plug-in adds to character tracking. Loading it registers its asset and node
 * types and a pose template and a face template. Applying a template to a character adds a
 * receiver asset and a graph of wired nodes to the scene. The graph only records its wiring, so
 * tests render connections as "FromNode.FromPort -> ToPort" strings and compare those. Each test
 * starts with a loaded plug-in and a scene holding a camera and a character, and Dispose removes
 * every asset and unloads the plug-in. Other tests cover port-name checks, face template options
 * and blend shape mappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warudo.Bootstrap.Templates;
using Warudo.Core.Context;
using Warudo.Core.Graphs;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.Core.Assets.Cinematography;
using Warudo.Plugins.Core.Nodes;
using Warudo.Plugins.LannoTix;
using Warudo.Plugins.LannoTix.Assets;
using Warudo.Plugins.LannoTix.Nodes;
using Xunit;
using static Warudo.Bootstrap.Templates.FaceTrackingTemplateOptions;

public class TemplateTests : IDisposable
{
    readonly HostContext host = new HostContext();
    readonly NeoCorePlugin plugin;
    readonly CorePlugin core;
    readonly Scene scene = new Scene();
    readonly CharacterAsset character;

    public TemplateTests()
    {
        // Set first, so code that looks at the opened scene finds this one, for example the face
        // options picking its camera as the look-at target.
        host.OpenedScene = scene;
        plugin = host.PluginManager.LoadPlugin<NeoCorePlugin>();
        core = host.PluginManager.GetPlugin<CorePlugin>();
        scene.AddAsset<CameraAsset>();
        character = scene.AddAsset<CharacterAsset>();
    }

    public void Dispose()
    {
        // ToList is needed because GetAssets lazily walks the list that RemoveAsset changes, and
        // changing a list while walking it throws.
        scene.GetAssets<Asset>().ToList().ForEach(scene.RemoveAsset);
        host.PluginManager.UnloadPlugin(plugin);
    }

    /// <summary>
    /// Single fails the test if no template of type T, or more than one, is registered.
    /// </summary>
    T Template<T>() => core.CharacterTrackingTemplates.OfType<T>().Single();

    /// <summary>
    /// The data wired into nodes of type T, as "FromNode.FromPort -> ToPort".
    /// </summary>
    static IEnumerable<string> InputsOf<T>(Graph graph) => graph.DataConnections
        .Where(c => c.To is T).Select(c => $"{c.From.Name}.{c.FromPort} -> {c.ToPort}");

    [Fact]
    public void LoadingThePluginRegistersItsTypesAndTemplates()
    {
        // These registrations are what AddAsset uses to set an asset's owning plug-in.
        Assert.Same(plugin, host.PluginManager.RegisteredTypes[typeof(RPLinkReceiverAsset)]);
        Assert.Same(plugin, host.PluginManager.RegisteredTypes[typeof(GetRPLinkReceiverDataNode)]);
        Assert.Equal(CharacterTrackingTemplateType.POSE_TEMPLATE, Template<RPLinkPoseTrackingTemplate>().Type);
        Assert.Equal(CharacterTrackingTemplateType.FACE_TEMPLATE, Template<RPLinkFaceTrackingTemplate>().Type);
    }

    [Fact]
    public void PoseTemplateBindsTheReceiverAndOverridesEveryBodyPart()
    {
        // The callback sets options before the template runs. Mirrored tracking is turned on to
        // show that it reaches the receiver.
        var (assets, graphs) = core.ApplyCharacterTrackingTemplate(Template<RPLinkPoseTrackingTemplate>(), character,
            options => options.SetDataInput(nameof(GenericPoseTrackingTemplateOptions.MirroredTracking), true));

        var receiver = Assert.IsType<RPLinkReceiverAsset>(Assert.Single(assets));
        Assert.Same(receiver, Assert.Single(scene.GetAssets<RPLinkReceiverAsset>()));
        Assert.Same(character, receiver.Character);
        Assert.True(receiver.MirroredTracking);
        Assert.Same(plugin, receiver.Plugin);
        var graph = Assert.Single(graphs);
        Assert.Same(graph, Assert.Single(scene.Graphs));
        Assert.Equal("POSE_TRACKING - NeoCore", graph.Name);
        Assert.Same(receiver, graph.Nodes.OfType<GetRPLinkReceiverDataNode>().Single().Receiver);
        // Each of the eight body-part inputs of the merge node takes the receiver node's rotations
        // directly.
        Assert.Equal(new[] { "Head", "Pelvis", "LeftArm", "RightArm", "LeftFingers", "RightFingers", "LeftLeg", "RightLeg" }
            .Select(part => $"GetRPLinkReceiverDataNode.BoneRotations -> {part}"), InputsOf<MergeCharacterBoneRotationListNode>(graph));
        // Positions go through a smoother, and the tracked flag drives a switch.
        Assert.Contains("GetRPLinkReceiverDataNode.BonePositions -> Positions", InputsOf<SmoothPositionListNode>(graph));
        Assert.Contains("GetRPLinkReceiverDataNode.IsTracked -> Condition", InputsOf<SwitchFloatListNode>(graph));
        // On update, rotations are overridden and then positions; disabling the graph resets the
        // overrides. Both lists are sorted, so the order connections were added in is not checked.
        Assert.Equal(new[] { "OnUpdateNode.Exit -> OverrideCharacterBoneRotationsNode.Enter", "OverrideCharacterBoneRotationsNode.Exit -> OverrideCharacterBonePositionsNode.Enter", "OnDisableGraphNode.Exit -> ResetOverrideCharacterBonesNode.Enter" }.OrderBy(s => s),
            graph.FlowConnections.Select(c => $"{c.From.Name}.{c.FromPort} -> {c.To.Name}.{c.ToPort}").OrderBy(s => s));
    }

    [Fact]
    public void PoseTemplateForChosenPartsKeepsTheOthersFromTheCharacter()
    {
        var (_, graphs) = core.ApplyCharacterTrackingTemplate(Template<RPLinkPoseTrackingTemplate>(), character, options =>
        {
            // With only the head and left arm chosen, those two pass through a switch fed by the
            // receiver. The other parts, Face included, keep the character's own override
            // rotations, which gives nine inputs, and no position override node is added.
            options.SetDataInput(nameof(GenericPoseTrackingTemplateOptions.TrackAllBones), false);
            options.SetDataInput(nameof(GenericPoseTrackingTemplateOptions.TrackedBodyParts),
                new[] { GenericPoseTrackingTemplateOptions.TrackedBodyPart.Head, GenericPoseTrackingTemplateOptions.TrackedBodyPart.LeftArm });
        });

        var merged = InputsOf<MergeCharacterBoneRotationListNode>(graphs.Single()).ToList();
        Assert.Equal(9, merged.Count);
        Assert.Contains("SwitchRotationListNode.Output -> Head", merged);
        Assert.Contains("SwitchRotationListNode.Output -> LeftArm", merged);
        Assert.Contains("GetCharacterAnimationPipelineDataNode.OverrideBoneRotations -> Face", merged);
        Assert.Contains("GetCharacterAnimationPipelineDataNode.OverrideBoneRotations -> RightArm", merged);
        Assert.Contains("GetRPLinkReceiverDataNode.BoneRotations -> IfTrue", InputsOf<SwitchRotationListNode>(graphs.Single()));
        Assert.Empty(graphs.Single().Nodes.OfType<OverrideCharacterBonePositionsNode>());
    }

    /// <summary>
    /// Renames a port to one the receiver node lacks, so the template's port check refuses it.
    /// </summary>
    class MisnamedPoseTemplate : RPLinkPoseTrackingTemplate
    {
        protected override CreateReceiverResult CreateReceiver(Scene scene, CharacterAsset character, Graph graph)
        {
            var result = base.CreateReceiver(scene, character, graph);
            result.BonePositionsPort = "Positions";
            return result;
        }
    }

    class MisnamedFaceTemplate : RPLinkFaceTrackingTemplate
    {
        protected override CreateReceiverResult CreateReceiver(Scene scene, CharacterAsset character, Graph graph)
        {
            var result = base.CreateReceiver(scene, character, graph);
            result.BlendShapesPort = "Weights";
            return result;
        }
    }

    [Fact]
    public void ReceiverNodeWithoutANamedPortIsRefused()
    {
        // The pose and face templates refuse with different messages, and neither failure leaves a
        // graph in the scene.
        var pose = Assert.Throws<Exception>(() => core.ApplyCharacterTrackingTemplate(new MisnamedPoseTemplate(), character));
        Assert.Equal("Receiver node GetRPLinkReceiverDataNode does not contain port Positions", pose.Message);
        var face = Assert.Throws<Exception>(() => core.ApplyCharacterTrackingTemplate(new MisnamedFaceTemplate(), character));
        Assert.Equal("The receiver node must have a data output port named \"Weights\".", face.Message);
        Assert.Empty(scene.Graphs);
    }

    [Fact]
    public void FaceTemplateLowersTheMouthAndOffsetsOnlyTheFace()
    {
        var template = Template<RPLinkFaceTrackingTemplate>();
        var (assets, graphs) = core.ApplyCharacterTrackingTemplate(template, character);

        var options = Assert.IsType<RPLinkFaceTrackingTemplateOption>(template.Options);
        // By default the face template turns head and body movements and idle head animation off.
        Assert.False(options.EnableHeadAndBodyMovements);
        Assert.Equal(PassiveProceduralAnimationMode.Disabled, options.IdleHeadAnimation);
        var receiver = Assert.IsType<RPLinkReceiverAsset>(Assert.Single(assets));
        // Three mouth shapes get a target minimum of -0.15, out of 52 mappings in all.
        var lowered = receiver.BlendShapesMapping.BlendShapeMappings.Where(m => m.TargetValueMin == -0.15f).Select(m => m.BlendShape);
        Assert.Equal(new[] { "jawOpen", "mouthFunnel", "mouthPucker" }, lowered);
        Assert.Equal(52, receiver.BlendShapesMapping.BlendShapeMappings.Count);
        var graph = Assert.Single(graphs);
        Assert.Equal("FACE_TRACKING - NeoCore", graph.Name);
        // In the face graph only the Face input of the merge node gets rotations.
        Assert.Equal(new[] { "SwitchRotationListNode.Output -> Face" }, InputsOf<MergeCharacterBoneRotationListNode>(graph));
        // The identity mapper hands the switched blend shapes straight to the smoother.
        Assert.Equal(new[] { "SwitchBlendShapeListNode.Output -> BlendShapes" }, InputsOf<SmoothBlendShapeListNode>(graph));
        Assert.Contains("GetRPLinkReceiverDataNode.BlendShapes -> IfTrue", InputsOf<SwitchBlendShapeListNode>(graph));
        Assert.Contains("GetRPLinkReceiverDataNode.BoneRotations -> IfTrue", InputsOf<SwitchRotationListNode>(graph));
    }

    /// <summary>
    /// Exposes the protected section checks to the test.
    /// </summary>
    class FaceOptions : FaceTrackingTemplateOptions
    {
        public bool LookAtHidden => HideLookAtSection();
        public bool LipSyncHidden => HideLipSyncSection();
    }

    [Fact]
    public void FaceOptionsFollowTheIdleAnimationTheSceneAndTheCharacter()
    {
        var options = new FaceOptions();
        // Create picks the scene's camera as the look-at target.
        options.Create();

        Assert.Same(scene.GetAssets<CameraAsset>().Single(), options.LookAtTarget);
        options.SetDataInput(nameof(options.IdleHeadAnimation), PassiveProceduralAnimationMode.AlwaysEnabled);
        // Only EnableWhenNotTracking turns on the automatic eye and head movements; blinking stays
        // on in all three modes.
        Assert.Equal((true, false, false), (options.AutoBlinking, options.AutoEyeMovements, options.AutoHeadMovements));
        options.SetDataInput(nameof(options.IdleHeadAnimation), PassiveProceduralAnimationMode.Disabled);
        Assert.Equal((true, false, false), (options.AutoBlinking, options.AutoEyeMovements, options.AutoHeadMovements));
        options.SetDataInput(nameof(options.IdleHeadAnimation), PassiveProceduralAnimationMode.EnableWhenNotTracking);
        Assert.Equal((true, true, true), (options.AutoBlinking, options.AutoEyeMovements, options.AutoHeadMovements));

        Assert.Null(options.LipSyncBlendShapeInfo);
        options.SetDataInput(nameof(options.Character), character);
        // Lip sync info fills in asynchronously after the character is set, so it is polled for up
        // to 3 s. The placeholder character lacks the default lip sync shapes.
        for (var i = 0; i < 300 && options.LipSyncBlendShapeInfo == null; i++)
            System.Threading.Thread.Sleep(10);
        Assert.Equal("DEFAULT_LIP_SYNC_BLENDSHAPES_NOT_FOUND", options.LipSyncBlendShapeInfo);

        Assert.False(options.LookAtHidden);
        // The look-at section hides when head and body movements are off, or when look-at is
        // disabled.
        options.EnableHeadAndBodyMovements = false;
        Assert.True(options.LookAtHidden);
        options.EnableHeadAndBodyMovements = true;
        options.LookAt = ActiveProceduralAnimationMode.Disabled;
        Assert.True(options.LookAtHidden);
        // The lip sync section is hidden in its starting state and shown once set to
        // AlwaysEnabled.
        Assert.True(options.LipSyncHidden);
        options.LipSync = PassiveProceduralAnimationMode.AlwaysEnabled;
        Assert.False(options.LipSyncHidden);
    }

    [Fact]
    public void MappersCountAvailableShapesAndPreferVRMClips()
    {
        // Names differ in case across meshes and VRM clip keys. The counts below pin down how each
        // mapper matches them.
        character.BlendShapes["Face"] = new List<string> { "EyeBlinkLeft", "jawOpen", "Blink_R" };
        character.BlendShapes["Teeth"] = new List<string> { "JAWOPEN", "Blink" };
        character.VRMBlendShapeClips["eyeblinkright"] = "EyeBlinkRight";
        character.VRMBlendShapeClips["blink_l"] = "Blink_L";
        IBlendShapeMapper arkit = new ARKitToARKitBlendShapeMapper();
        IBlendShapeMapper identity = new IdentityBlendShapeMapper();

        Assert.Equal(52, arkit.RequiredBlendShapes.Count);
        Assert.Equal(2, arkit.GetAvailableBlendShapeCount(character));
        Assert.Equal(1, arkit.GetAvailableVRMBlendShapeClipCount(character));
        Assert.Equal(new[] { "eyeBlinkLeft", "eyeBlinkRight" }, arkit.GetBlinkBlendShapes(character));
        Assert.Equal(0, identity.GetAvailableBlendShapeCount(character));
        Assert.Equal(new[] { "Blink_L", "Blink_R" }, identity.GetBlinkBlendShapes(character));
        // The VRM clip Blink_L comes back even though the Teeth mesh has a shape named Blink.
        Assert.Equal("Blink_L", new RequiredBlendShape("Blink", "Blink_L").FindFirstAvailableBlendShapeOrVRMBlendShapeClip(character));
        Assert.Null(new RequiredBlendShape("mouthClose").FindFirstAvailableBlendShapeOrVRMBlendShapeClip(character));

        var graph = new Graph();
        var node = graph.AddNode<SwitchBlendShapeListNode>();
        // Both mappers hand the given node and port straight through and add no node.
        Assert.Equal((node, "Output"), arkit.Apply(character, graph, node, "Output"));
        Assert.Equal((node, "Output"), identity.Apply(character, graph, node, "Output"));
        Assert.Single(graph.Nodes);
    }
}
