// Stand-in for the host program's scenes and graphs (Warudo.Core.Scenes, Warudo.Core.Graphs),
// which can't be had here. A graph records its nodes and their wiring; it runs nothing.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Warudo.Core.Attributes;
using Warudo.Core.Context;
using Warudo.Core.Plugins;

namespace Warudo.Core.Scenes
{
    public class Scene
    {
        readonly List<Asset> assets = new List<Asset>();
        public List<Graphs.Graph> Graphs { get; } = new List<Graphs.Graph>();

        public void AddGraph(Graphs.Graph graph) => Graphs.Add(graph);

        public IEnumerable<T> GetAssets<T>() => assets.OfType<T>();

        /// <summary>
        /// The asset belongs to the plug-in that registered its type, if any; then it is created.
        /// </summary>
        public T AddAsset<T>() where T : Asset, new()
        {
            Plugin plugin = null;
            HostContext.Current?.PluginManager.RegisteredTypes.TryGetValue(typeof(T), out plugin);
            var asset = new T { Scene = this, Plugin = plugin };
            assets.Add(asset);
            asset.Create();
            return asset;
        }

        public void RemoveAsset(Asset asset)
        {
            if (assets.Remove(asset))
                asset.Destroy();
        }
    }

    public abstract class Asset : Entity
    {
        public Scene Scene { get; internal set; }
        public Plugin Plugin { get; internal set; }
        public bool Active { get; private set; }

        public void SetActive(bool active) => Active = active;
    }
}

namespace Warudo.Core.Graphs
{
    public class Graph
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public List<Node> Nodes { get; } = new List<Node>();
        public List<(Node From, string FromPort, Node To, string ToPort)> DataConnections { get; } = new();
        public List<(Node From, string FromPort, Node To, string ToPort)> FlowConnections { get; } = new();

        public T AddNode<T>() where T : Node, new()
        {
            var node = new T();
            Nodes.Add(node);
            node.Create();
            return node;
        }

        public void AddDataConnection(Node from, string fromPort, Node to, string toPort) => DataConnections.Add((from, fromPort, to, toPort));
        public void AddFlowConnection(Node from, string fromPort, Node to, string toPort) => FlowConnections.Add((from, fromPort, to, toPort));
    }

    public abstract class Node : Entity
    {
        public string Name => GetType().Name;
        public PortCollection DataOutputPortCollection => new PortCollection(this);
    }

    /// <summary>
    /// A node's data output ports: its members marked [DataOutput].
    /// </summary>
    public class PortCollection
    {
        readonly Node node;

        public PortCollection(Node node) => this.node = node;

        public bool ContainsPort(string name) => node.GetType()
            .GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Any(member => member.IsDefined(typeof(DataOutputAttribute)));
    }
}
