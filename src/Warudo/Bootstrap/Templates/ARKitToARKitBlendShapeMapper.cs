/*
 * A pass-through blend shape mapper: Apply adds no nodes and returns the given node and port as
 * they are, every ARKit blend shape name is required, and eyeBlinkLeft and eyeBlinkRight are its
 * blink shapes.
 */
using System.Collections.Generic;
using System.Linq;
using Warudo.Core.Graphs;
using Warudo.Plugins.Core.Assets.Character;
using Warudo.Plugins.Core.Utils;

namespace Warudo.Bootstrap.Templates
{
    public class ARKitToARKitBlendShapeMapper : IBlendShapeMapper
    {
        public (Node, string) Apply(CharacterAsset character, Graph graph, Node initialNode, string initialOutputPort)
        {
            return (initialNode, initialOutputPort);
        }

        /// <summary>
        /// Built per mapper instance, with one entry for each name in the shared ARKit list.
        /// </summary>
        public List<RequiredBlendShape> RequiredBlendShapes { get; } = BlendShapes.ARKitBlendShapeNames.Select(it => new RequiredBlendShape(it)).ToList();
        
        public List<RequiredBlendShape> BlinkBlendShapes { get; } = new()
        {
            new RequiredBlendShape("eyeBlinkLeft"),
            new RequiredBlendShape("eyeBlinkRight"),
        };
    }
}
