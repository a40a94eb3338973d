/*
 * Describes which character blend shapes a mapper needs and which ones it uses for blinking.
 * Default interface methods count how many requirements the character can satisfy, either as mesh
 * blend shapes or as VRM clips. RequiredBlendShape resolves each requirement to its first matching
 * candidate name.
 */
using System.Collections.Generic;
using System.Linq;
using Warudo.Core.Graphs;
using Warudo.Plugins.Core.Assets.Character;

namespace Warudo.Bootstrap.Templates
{
    public interface IBlendShapeMapper
    {
        List<RequiredBlendShape> RequiredBlendShapes { get; }
        
        List<RequiredBlendShape> BlinkBlendShapes { get; }
        
        /// <summary>
        /// Given an initial node and its output port, create and apply the necessary node chain to produce the final
        /// blend shape values for the character for each blend shape produced by this mapper, which can be derived from
        /// the <see cref="RequiredBlendShape.Names"/> field.
        /// </summary>
        (Node, string) Apply(CharacterAsset character, Graph graph, Node initialNode, string initialOutputPort);

        public int GetAvailableBlendShapeCount(CharacterAsset character)
        {
            // All mesh blend shape names are flattened into one lowercase set, so matching ignores
            // case. Example: candidates {"Blink","blink_l"} against a shape "BLINK" count once.
            var availableBlendShapes = character.BlendShapes.SelectMany(it => it.Value)
                .Select(it => it.ToLower())
                .ToHashSet();
            return RequiredBlendShapes.Count(it => it.Names.Any(name => availableBlendShapes.Contains(name.ToLower())));
        }
        
        public int GetAvailableVRMBlendShapeClipCount(CharacterAsset character)
        {
            // Only the candidate name is lowercased, so a match needs a clip key equal to that
            // lowercase form.
            return RequiredBlendShapes.Count(it => it.Names.Any(name => character.VRMBlendShapeClips.ContainsKey(name.ToLower())));
        }
        
        public string[] GetBlinkBlendShapes(CharacterAsset character)
        {
            // Requirements with no match are dropped, so the array can be shorter than
            // BlinkBlendShapes.
            return BlinkBlendShapes
                .Select(it => it.FindFirstAvailableBlendShapeOrVRMBlendShapeClip(character))
                .Where(it => it != null)
                .ToArray();
        }
    }

    public class RequiredBlendShape
    {
        public readonly string[] Names;

        public RequiredBlendShape(params string[] names)
        {
            Names = names;
        }
        
        public string FindFirstAvailableBlendShapeOrVRMBlendShapeClip(CharacterAsset character)
        {
            // VRM clips win over mesh blend shapes. Within each source, candidates are tried in
            // Names order, and the name is returned as written in Names. The result is null if
            // nothing matches.
            var vrmBlendShape = Names.FirstOrDefault(name => character.VRMBlendShapeClips.ContainsKey(name.ToLower()));
            if (vrmBlendShape != null)
            {
                return vrmBlendShape;
            }

            var availableBlendShapes = character.BlendShapes.SelectMany(it => it.Value)
                .Select(it => it.ToLower())
                .ToHashSet();
            return Names.FirstOrDefault(name => availableBlendShapes.Contains(name.ToLower()));
        }
    }
}
