// Stand-in for the host program's motion capture assets (Warudo.Plugins.Core.Assets.MotionCapture),
// which can't be had here. A tracker copies its character into a daemon, a placeholder humanoid
// that the tracker may pose; each frame it asks UpdateRawData whether it is tracking and then
// publishes the raw data as the latest.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Warudo.Core.Attributes;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core.Assets.Character;

namespace Warudo.Plugins.Core.Assets.MotionCapture
{
    public abstract class GenericTrackerAsset : Asset
    {
        const int BoneCount = (int)HumanBodyBones.LastBone;

        [DataInput]
        public CharacterAsset Character;

        [DataInput]
        public bool MirroredTracking;

        public BlendShapesMappingData BlendShapesMapping { get; private set; }
        public CharacterDaemon CharacterDaemon { get; private set; }
        public bool IsStarted { get; protected set; }
        public bool IsTracked { get; private set; }

        protected Quaternion[] RawBoneRotations { get; } = new Quaternion[BoneCount];
        protected Vector3[] RawBonePositions { get; } = new Vector3[BoneCount];
        protected Dictionary<string, float> RawBlendShapes { get; } = new Dictionary<string, float>();
        public Quaternion[] LatestBoneRotations { get; private set; } = new Quaternion[BoneCount];
        public Vector3[] LatestBonePositions { get; private set; } = new Vector3[BoneCount];
        public Dictionary<string, float> LatestBlendShapes { get; private set; } = new Dictionary<string, float>();

        protected virtual bool ProvideHeadTracking => true;
        protected virtual bool CanCalibrate => true;
        public virtual List<string> InputBlendShapes => new List<string>();

        GameObject frameRunner;

        protected override void OnCreate()
        {
            BlendShapesMapping = new BlendShapesMappingData
            {
                BlendShapeMappings = InputBlendShapes.Select(name => new BlendShapeMappingData { BlendShape = name }).ToList(),
            };
            frameRunner = new GameObject("TrackerFrames");
            frameRunner.AddComponent<TrackerFrames>().tracker = this;
            Watch(nameof(Character), ResetCharacterDaemon);
        }

        protected override void OnDestroy()
        {
            Object.Destroy(frameRunner);
            CharacterDaemon?.Destroy();
        }

        void ResetCharacterDaemon()
        {
            CharacterDaemon?.Destroy();
            CharacterDaemon = null;
            if (Character == null)
                return;
            CharacterDaemon = new CharacterDaemon(CharacterAsset.CreatePlaceholderHumanoid("CharacterDaemon"));
            OnCreateCharacterDaemon();
        }

        protected virtual void OnCreateCharacterDaemon() { }

        protected abstract bool UpdateRawData();

        internal void RunFrame()
        {
            IsTracked = UpdateRawData();
            if (!IsTracked)
                return;
            LatestBoneRotations = (Quaternion[])RawBoneRotations.Clone();
            LatestBonePositions = (Vector3[])RawBonePositions.Clone();
            LatestBlendShapes = new Dictionary<string, float>(RawBlendShapes);
        }

        class TrackerFrames : MonoBehaviour
        {
            internal GenericTrackerAsset tracker;

            void Update() => tracker.RunFrame();
        }
    }

    public abstract class GenericFullBodyTrackerAsset : GenericTrackerAsset
    {
    }

    public class BlendShapesMappingData
    {
        public List<BlendShapeMappingData> BlendShapeMappings;
    }

    public class BlendShapeMappingData
    {
        public string BlendShape;
        public float TargetValueMin;
    }

    /// <summary>
    /// The tracker's own copy of its character, with the Animancer animation component that the
    /// host would drive it with (here it drives nothing).
    /// </summary>
    public class CharacterDaemon
    {
        public Animator Animator { get; }
        public Behaviour Animancer { get; }

        public CharacterDaemon(Animator animator)
        {
            Animator = animator;
            Animancer = animator.gameObject.AddComponent<Behaviour>();
        }

        public bool IsCreated() => Animator != null;

        public Quaternion[] BoneRotations => Bones.Select(bone => bone?.localRotation ?? Quaternion.identity).ToArray();
        public Vector3[] BonePositions => Bones.Select(bone => bone?.localPosition ?? new Vector3()).ToArray();

        IEnumerable<Transform> Bones => Enumerable.Range(0, (int)HumanBodyBones.LastBone).Select(i => Animator.GetBoneTransform((HumanBodyBones)i));

        internal void Destroy() => Object.Destroy(Animator.gameObject);
    }
}
