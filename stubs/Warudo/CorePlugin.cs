// Stand-in for the host program's core plug-in (Warudo.Plugins.Core.*), which can't be had here:
// its tracking template registry, its assets (game objects, cameras, characters) and the ARKit
// blend shape names. A character is a placeholder: the host would load a model, this builds a
// humanoid skeleton of bones in T-pose with no mesh.
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Warudo.Core;
using Warudo.Core.Attributes;
using Warudo.Core.Graphs;
using Warudo.Core.Plugins;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core.Assets;
using Warudo.Plugins.Core.Assets.Character;

namespace Warudo.Plugins.Core
{
    [PluginType(Id = "core", Name = "Core")]
    public class CorePlugin : Plugin
    {
        public List<CharacterTrackingTemplate> CharacterTrackingTemplates { get; } = new List<CharacterTrackingTemplate>();

        public void RegisterCharacterTrackingTemplate<T>(Plugin plugin) where T : CharacterTrackingTemplate, new()
        {
            CharacterTrackingTemplates.Add(new T());
        }

        // The host asks for leave to open a port here; nothing needs asking in this stand-in.
        public UniTask BeforeListenToPort() => default;
        public void AfterListenToPort() { }

        /// <summary>
        /// What the host does when the user applies a template to a character: options of the
        /// template's type, created with the character set, then set as the user sets them in
        /// the template's dialog (edit), then Apply.
        /// </summary>
        public (List<Asset> CreatedAssets, List<Graph> CreatedGraphs) ApplyCharacterTrackingTemplate(CharacterTrackingTemplate template, CharacterAsset character, Action<CharacterTemplateOptions> edit = null)
        {
            var options = (CharacterTemplateOptions)Activator.CreateInstance(template.OptionsType);
            options.Character = character;
            options.Create();
            edit?.Invoke(options);
            template.Options = options;
            return template.Apply(character);
        }
    }
}

namespace Warudo.Plugins.Core.Utils
{
    public static class BlendShapes
    {
        public static readonly string[] ARKitBlendShapeNames =
        {
            "eyeBlinkLeft", "eyeLookDownLeft", "eyeLookInLeft", "eyeLookOutLeft", "eyeLookUpLeft", "eyeSquintLeft", "eyeWideLeft",
            "eyeBlinkRight", "eyeLookDownRight", "eyeLookInRight", "eyeLookOutRight", "eyeLookUpRight", "eyeSquintRight", "eyeWideRight",
            "jawForward", "jawLeft", "jawRight", "jawOpen", "mouthClose", "mouthFunnel", "mouthPucker", "mouthLeft", "mouthRight",
            "mouthSmileLeft", "mouthSmileRight", "mouthFrownLeft", "mouthFrownRight", "mouthDimpleLeft", "mouthDimpleRight",
            "mouthStretchLeft", "mouthStretchRight", "mouthRollLower", "mouthRollUpper", "mouthShrugLower", "mouthShrugUpper",
            "mouthPressLeft", "mouthPressRight", "mouthLowerDownLeft", "mouthLowerDownRight", "mouthUpperUpLeft", "mouthUpperUpRight",
            "browDownLeft", "browDownRight", "browInnerUp", "browOuterUpLeft", "browOuterUpRight", "cheekPuff", "cheekSquintLeft",
            "cheekSquintRight", "noseSneerLeft", "noseSneerRight", "tongueOut",
        };
    }
}

namespace Warudo.Plugins.Core.Assets
{
    public class GameObjectAsset : Asset
    {
    }
}

namespace Warudo.Plugins.Core.Assets.Cinematography
{
    public class CameraAsset : GameObjectAsset
    {
    }
}

namespace Warudo.Plugins.Core.Assets.Character
{
    public class CharacterAsset : GameObjectAsset
    {
        /// <summary>
        /// The blend shape names of each mesh, by mesh name.
        /// </summary>
        public Dictionary<string, List<string>> BlendShapes { get; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// The model's VRM blend shape clips, keyed by their names in lower case.
        /// </summary>
        public Dictionary<string, string> VRMBlendShapeClips { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The placeholder model: a bone for every humanoid bone, in metres, standing in T-pose on
        /// the origin and facing +z, every bone unrotated, with a tip under each distal finger
        /// bone. The Animator on the root knows each bone.
        /// </summary>
        public static Animator CreatePlaceholderHumanoid(string name)
        {
            var root = new GameObject(name);
            var animator = root.AddComponent<Animator>();
            var world = new Dictionary<HumanBodyBones, Vector3>();
            for (var i = 0; i < HumanTrait.BoneCount; i++)
            {
                var bone = (HumanBodyBones)i;
                world[bone] = PlaceholderPosition(bone);
                animator.humanBones[bone] = new GameObject(bone.ToString()).transform;
            }
            for (var i = 0; i < HumanTrait.BoneCount; i++)
            {
                var bone = (HumanBodyBones)i;
                var parent = HumanTrait.GetParentBone(i);
                var transform = animator.humanBones[bone];
                transform.SetParent(parent < 0 ? root.transform : animator.humanBones[(HumanBodyBones)parent]);
                transform.localPosition = world[bone] - (parent < 0 ? new Vector3() : world[(HumanBodyBones)parent]);
                if (bone.ToString().EndsWith("Distal"))
                {
                    var tip = new GameObject(bone + "Tip").transform;
                    tip.SetParent(transform);
                    tip.localPosition = (world[bone] - world[bone - 1]) * 0.8f;
                }
            }
            return animator;
        }

        static Vector3 PlaceholderPosition(HumanBodyBones bone)
        {
            var name = bone.ToString();
            // Left is -x for a model facing +z.
            var side = name.StartsWith("Left") ? -1 : 1;
            Vector3 Sided(float x, float y, float z) => new Vector3(side * x, y, z);
            var part = name.Replace("Left", "").Replace("Right", "");
            switch (part)
            {
                case "Hips": return new Vector3(0, 1.0f, 0);
                case "Spine": return new Vector3(0, 1.1f, 0);
                case "Chest": return new Vector3(0, 1.25f, 0);
                case "UpperChest": return new Vector3(0, 1.38f, 0);
                case "Neck": return new Vector3(0, 1.5f, 0);
                case "Head": return new Vector3(0, 1.6f, 0);
                case "Jaw": return new Vector3(0, 1.6f, 0.05f);
                case "Eye": return Sided(0.03f, 1.68f, 0.08f);
                case "UpperLeg": return Sided(0.09f, 0.95f, 0);
                case "LowerLeg": return Sided(0.09f, 0.52f, 0);
                case "Foot": return Sided(0.09f, 0.08f, 0);
                case "Toes": return Sided(0.09f, 0.02f, 0.12f);
                case "Shoulder": return Sided(0.05f, 1.45f, 0);
                case "UpperArm": return Sided(0.17f, 1.45f, 0);
                case "LowerArm": return Sided(0.45f, 1.45f, 0);
                case "Hand": return Sided(0.7f, 1.45f, 0);
            }
            // Fingers: thumb, index, middle, ring and little spread along z, their three bones
            // along x (the thumb also forward).
            var fingers = new[] { "Thumb", "Index", "Middle", "Ring", "Little" };
            var finger = Array.FindIndex(fingers, f => part.StartsWith(f));
            var joint = part.EndsWith("Proximal") ? 0 : part.EndsWith("Intermediate") ? 1 : 2;
            var z = finger == 0 ? 0.03f + 0.02f * joint : 0.06f - 0.02f * finger;
            return Sided(0.73f + (finger == 0 ? 0.025f : 0.04f) * joint + (finger == 0 ? 0 : 0.05f), 1.45f, z);
        }
    }

    public enum CharacterTrackingTemplateType
    {
        FaceTrackingTemplate,
        PoseTracking,
        FACE_TEMPLATE = FaceTrackingTemplate,
        POSE_TEMPLATE = PoseTracking,
    }

    public class CharacterTemplateOptions : Entity
    {
        [DataInput]
        public CharacterAsset Character;
    }

    public abstract class CharacterTrackingTemplate
    {
        public abstract Guid Id { get; }
        public abstract CharacterTrackingTemplateType Type { get; }
        public abstract Type OptionsType { get; }
        public abstract string Name { get; }
        public abstract string AutoCompleteName { get; }
        public virtual List<Type> AssetDependencyTypes => new List<Type>();
        public CharacterTemplateOptions Options { get; internal set; }

        public abstract (List<Asset> CreatedAssets, List<Graph> CreatedGraphs) Apply(CharacterAsset character);

        /// <summary>
        /// The scene's asset of that type, made if there is none.
        /// </summary>
        protected T GetAssetDependency<T>(Scene scene) where T : Asset, new() =>
            scene.GetAssets<T>().FirstOrDefault() ?? scene.AddAsset<T>();
    }
}
