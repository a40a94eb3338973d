/*
 * Holds the face-tracking template's editor options. Labels and descriptions are given as keys,
 * and hidden-if rules tie each section to other choices. On creation, it watches the idle head
 * animation choice to preset the three auto toggles and picks the scene's first camera as the
 * look-at target. It then waits until a character is set and fills in the lip sync info text.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Warudo.Core;
using Warudo.Core.Attributes;
using Warudo.Core.Graphs;
using Warudo.Core.Localization;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core.Assets;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.Core.Assets.Cinematography;
using Warudo.Plugins.Core.Utils;

namespace Warudo.Bootstrap.Templates
{
    public class FaceTrackingTemplateOptions : CharacterTemplateOptions
    {
        /// <summary>
        /// Off, on only while untracked, or always on; used by idle head animation and lip sync.
        /// </summary>
        public enum PassiveProceduralAnimationMode
        {
            [Label("DISABLED")]
            Disabled,
            [Label("ENABLE_WHEN_NOT_TRACKING")]
            EnableWhenNotTracking,
            [Label("ALWAYS_ENABLED")]
            AlwaysEnabled,
        }
        
        /// <summary>
        /// Off, on only while tracked, or always on; used by look-at.
        /// </summary>
        public enum ActiveProceduralAnimationMode
        {
            [Label("DISABLED")]
            Disabled,
            [Label("ENABLE_WHEN_TRACKING")]
            EnableWhenTracking,
            [Label("ALWAYS_ENABLED")]
            AlwaysEnabled
        }
        
        /// <summary>
        /// The template's Apply reads this: when false, rotation offsets reach only Face. Here it
        /// also hides the look-at section.
        /// </summary>
        [DataInput(1000)]
        [Label("ENABLE_HEAD_AND_BODY_MOVEMENTS")]
        [Description("ENABLE_HEAD_AND_BODY_MOVEMENTS_DESCRIPTION")]
        public bool EnableHeadAndBodyMovements = true;
        
        [DataInput(1001)]
        [Label("IDLE_HEAD_ANIMATION")]
        [Description("IDLE_HEAD_ANIMATION_DESCRIPTION")]
        public PassiveProceduralAnimationMode IdleHeadAnimation = PassiveProceduralAnimationMode.EnableWhenNotTracking;
        
        /// <summary>
        /// The three auto toggles are hidden while idle head animation is Disabled, and the watcher
        /// overwrites them whenever that choice changes.
        /// </summary>
        [DataInput(1002)]
        [HiddenIf(nameof(IdleHeadAnimation), If.Is, PassiveProceduralAnimationMode.Disabled)]
        [Label("AUTO_BLINKING")]
        public bool AutoBlinking = true;
        
        [DataInput(1003)]
        [HiddenIf(nameof(IdleHeadAnimation), If.Is, PassiveProceduralAnimationMode.Disabled)]
        [Label("AUTO_EYE_MOVEMENTS")]
        public bool AutoEyeMovements = true;
        
        [DataInput(1004)]
        [HiddenIf(nameof(IdleHeadAnimation), If.Is, PassiveProceduralAnimationMode.Disabled)]
        [Label("AUTO_HEAD_MOVEMENTS")]
        public bool AutoHeadMovements = true;
        
        [DataInput(1050)]
        [Label("LOOK_AT")]
        [Description("LOOK_AT_DESCRIPTION")]
        [HiddenIf("EnableHeadAndBodyMovements", Is.False)]
        public ActiveProceduralAnimationMode LookAt = ActiveProceduralAnimationMode.EnableWhenTracking;
        
        [DataInput(1051)]
        [Label("TARGET")]
        [HiddenIf(nameof(HideLookAtSection))]
        public GameObjectAsset LookAtTarget;
        
        [Markdown(1052, false, false)]
        [HiddenIf(nameof(HideLookAtSection))]
        public string LookAtInfo = "LOOK_AT_INFO".Localized();
        
        [DataInput(1100)]
        [Label("LIP_SYNC")]
        [Description("LIP_SYNC_DESCRIPTION")]
        public PassiveProceduralAnimationMode LipSync = PassiveProceduralAnimationMode.Disabled;
        
        [DataInput(1102)]
        [Label("HYBRID_MODE")]
        [Description("HYBRID_MODE_DESCRIPTION")]
        [HiddenIf(nameof(HideLipSyncSection))]
        public bool HybridMode;
        
        [Markdown(1103, false, false)]
        [HiddenIf(nameof(HideLipSyncSection))]
        public string LipSyncBlendShapeInfo;

        /// <summary>
        /// For example, LookAt set to EnableWhenTracking still hides the section when head and body
        /// movements are off.
        /// </summary>
        protected bool HideLookAtSection()
        {
            return LookAt == ActiveProceduralAnimationMode.Disabled || !EnableHeadAndBodyMovements;
        }
        
        protected bool HideLipSyncSection()
        {
            return LipSync == PassiveProceduralAnimationMode.Disabled;
        }
        
        /// <summary>
        /// Registers the watch before awaiting, so the code after the await runs on a later frame,
        /// once a character is assigned.
        /// </summary>
        protected override async void OnCreate()
        {
            base.OnCreate();
            // EnableWhenNotTracking turns all three toggles on, while AlwaysEnabled keeps blinking
            // and turns eye and head movements off. Disabled leaves them as they are, since they
            // are hidden then. Each set value is broadcast by name.
            Watch(nameof(IdleHeadAnimation), () =>
            {
                if (IdleHeadAnimation == PassiveProceduralAnimationMode.EnableWhenNotTracking)
                {
                    AutoBlinking = true;
                    AutoEyeMovements = true;
                    AutoHeadMovements = true;
                    BroadcastDataInput(nameof(AutoBlinking));
                    BroadcastDataInput(nameof(AutoEyeMovements));
                    BroadcastDataInput(nameof(AutoHeadMovements));
                }
                else if (IdleHeadAnimation == PassiveProceduralAnimationMode.AlwaysEnabled)
                {
                    AutoBlinking = true;
                    AutoEyeMovements = false;
                    AutoHeadMovements = false;
                    BroadcastDataInput(nameof(AutoBlinking));
                    BroadcastDataInput(nameof(AutoEyeMovements));
                    BroadcastDataInput(nameof(AutoHeadMovements));
                }
            }, true);
            // Null when the opened scene has no camera asset.
            LookAtTarget = Context.OpenedScene.GetAssets<CameraAsset>().FirstOrDefault();
            // Polls until Character is assigned; if it never is, the info text stays unset.
            await UniTask.WaitUntil(() => Character != null);
            UpdateLipSyncBlendShapeInfo();
        }

        /// <summary>
        /// Sets the not-found message whatever the character holds, then broadcasts the field so
        /// its shown value updates.
        /// </summary>
        private void UpdateLipSyncBlendShapeInfo()
        {
            LipSyncBlendShapeInfo = "DEFAULT_LIP_SYNC_BLENDSHAPES_NOT_FOUND".Localized();
            BroadcastDataInput("LipSyncBlendShapeInfo");
        }
    }
}
