/*
 * Passes the incoming node and port through unchanged. It requires no blend shapes, so both
 * availability counts are zero, and it offers Blink_L and Blink_R as blink candidates.
 */
using System.Collections.Generic;
using Warudo.Core.Graphs;
using Warudo.Plugins.Core.Assets.Character;

namespace Warudo.Bootstrap.Templates
{
    public class IdentityBlendShapeMapper : IBlendShapeMapper
    {
        public (Node, string) Apply(CharacterAsset character, Graph graph, Node initialNode, string initialOutputPort)
        {
            return (initialNode, initialOutputPort);
        }

        public List<RequiredBlendShape> RequiredBlendShapes { get; } = new();

        public List<RequiredBlendShape> BlinkBlendShapes { get; } = new()
        {
            new RequiredBlendShape("Blink_L"),
            new RequiredBlendShape("Blink_R")
        };
    }
}
