/*
 * Motion-capture asset that owns a hidden GameObject holding a NeoCoreRetargeter and an
 * RPLinkReceiver. The user picks a stream URI in Server from the plugin's discovered servers.
 * Changing Server, or recreating the character daemon, tears the receiver down and builds it
 * again. Each frame, UpdateRawData copies bone rotations and positions from the character daemon
 * and blendshapes from the receiver into the base tracker's raw buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using LannoTix;
using UnityEngine;
using Warudo.Core;
using Warudo.Core.Attributes;
using Warudo.Core.Context;
using Warudo.Core.Data;
using Warudo.Core.Localization;
using Warudo.Core.Utils;
using Warudo.Plugins.Core;
using Warudo.Plugins.Core.Assets.MotionCapture;
using Warudo.Plugins.Core.Utils;

namespace Warudo.Plugins.LannoTix.Assets
{
    [AssetType(Id = "8450cf9e-deff-4632-937e-7a49cbdd7391", Title = "RPLINK_RECEIVER", Category = "CATEGORY_MOTION_CAPTURE")]
    public class RPLinkReceiverAsset : GenericFullBodyTrackerAsset
    {
        [Markdown]
        public string Status = "RECEIVER_NOT_STARTED".Localized();

        [DataInput, AutoComplete("GetServers")]
        public string Server = "";

        [DataInput, FloatSlider(0.1f, 10f, 0.01f)]
        public float ShoulderOffset = 1f;

        protected override bool ProvideHeadTracking => false;
        protected override bool CanCalibrate => false;

        public override List<string> InputBlendShapes => BlendShapes.ARKitBlendShapeNames.ToList();

        // The root GameObject for this receiver
        GameObject gameObject;

        // The actual receiver MonoBehavior that contains the receiver code
        RPLinkReceiver receiver;

        NeoCoreRetargeter neocoreRetargeter;

        public async UniTask<AutoCompleteList> GetServers()
        {
            // Hands off to the owning plugin's discovery list. The cast expects that plugin to be
            // a NeoCorePlugin.
            return await ((NeoCorePlugin)Plugin).GetServers();
        }

        /// <summary>
        /// Destroys the Unity object and nulls the field, so the null checks in UpdateRawData and
        /// the other lifecycle methods see it as gone straight away, even though Unity only removes
        /// the object at the end of the frame.
        /// </summary>
        static void Destroy<T>(ref T obj) where T : UnityEngine.Object
        {
            if (obj != null)
            {
                UnityEngine.Object.Destroy(obj);
                obj = null;
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Must exist before the watchers and ResetReceiver run, because both add components to
            // it.
            gameObject = new GameObject("RPLinkReceiver");

            Watch(nameof(ShoulderOffset), () =>
            {
                if (neocoreRetargeter != null)
                    neocoreRetargeter.shoulder_offset = ShoulderOffset;
            }, true);
            Watch(nameof(Server), ResetReceiver, true);

            ResetReceiver();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Destroy(ref gameObject);
        }

        protected override void OnCreateCharacterDaemon()
        {
            base.OnCreateCharacterDaemon();

            // Turns off Animancer and turns on the plain Animator, which the retargeter is set up
            // with below.
            CharacterDaemon.Animancer.enabled = false;
            CharacterDaemon.Animator.enabled = true;

            // Replaces any retargeter left from an earlier character daemon, so only one sits on
            // the GameObject.
            Destroy(ref neocoreRetargeter);
            neocoreRetargeter = gameObject.AddComponent<NeoCoreRetargeter>();
            neocoreRetargeter.shoulder_offset = ShoulderOffset;
            neocoreRetargeter.Setup(CharacterDaemon.Animator);

            // RPLinkReceiver looks up the retargeter with GetComponent in its Start, so the
            // receiver is rebuilt here to pick up the new one.
            ResetReceiver();
        }

        /// <summary>
        /// Declared async void, so callers don't wait for it. Failures are caught inside, and
        /// Status is broadcast whether or not the start succeeded.
        /// </summary>
        public async void ResetReceiver()
        {
            UnityEngine.Debug.Log($"\tRPLinkReceiverAsset: ResetReceiver ({Server})");
            IsStarted = false;
            SetActive(false);

            Destroy(ref receiver);
            receiver = gameObject.AddComponent<RPLinkReceiver>();
            try
            {
                await Context.PluginManager.GetPlugin<CorePlugin>().BeforeListenToPort();
                receiver.StartServer(Server);
                Context.PluginManager.GetPlugin<CorePlugin>().AfterListenToPort();
                IsStarted = true;
                Status = "RECEIVER_STARTED".Localized();
                SetActive(true);
            }
            catch (Exception e)
            {
                Log.UserError("Failed to start RPG receiver: " + e.Message);
                Status = "FAILED_TO_START_RECEIVER".Localized();
                // Clearing Server means a later reset calls StartServer with an empty string,
                // which returns without opening a socket.
                Server = "";
            }
            BroadcastDataInput(nameof(Status));
        }

        protected override bool UpdateRawData()
        {
            // Returns false while either component is missing. It returns true without a character
            // daemon, which leaves the raw buffers unchanged.
            if (receiver == null || neocoreRetargeter == null) return false;

            if (!CharacterDaemon.IsCreated()) return true;

            CharacterDaemon.BoneRotations.CopyTo(RawBoneRotations, 0);
            CharacterDaemon.BonePositions.CopyTo(RawBonePositions, 0);
            RawBlendShapes.CopyFrom(receiver.LatestBlendShapes);

            return true;
        }
    }
}
