using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Cysharp.Threading.Tasks;
using LannoTix;
using Warudo.Core.Attributes;
using Warudo.Core.Context;
using Warudo.Core.Data;
using Warudo.Core.Plugins;
using Warudo.Core.Utils;
using Warudo.Plugins.Core;

namespace Warudo.Plugins.LannoTix
{
    [PluginType(
        Id = "com.lannotix.neocore",
        Name = "NeoCore",
        Version = "0.0.1",
        Author = "PriveTix",
        Description = "LannoTix NeoCore Warudo Plugin",
        AssetTypes = new Type[] { typeof(Assets.RPLinkReceiverAsset) },
        NodeTypes = new Type[] { typeof(Nodes.GetRPLinkReceiverDataNode) }
    )]
    public class NeoCorePlugin : Plugin
    {
        [DataInput, AutoComplete("GetServers")]
        string AvailableSubjects;

        public async UniTask<AutoCompleteList> GetServers()
        {
            List<AutoCompleteCategory> list = Servers.Values.Select((RPLinkServer server) =>
                new AutoCompleteCategory
                {
                    title = $"{server.info.serverName} ({server.endPoint})",
                    entries = server.info.subjects.Select((string subject) =>
                        new AutoCompleteEntry
                        {
                            label = subject,
                            value = $"neocore://{server.endPoint.Address}:{server.info.streamPort}/{subject}"
                        }).ToList()
                }).ToList();
            return new AutoCompleteList() { categories = list };
        }

        // Entries whose Expired() returns true are removed on each read, so callers only ever see
        // live servers.
        ConcurrentDictionary<string, RPLinkServer> Servers
        {
            get
            {
                foreach (var expired in _servers.Where((item) => item.Value.Expired()).ToList())
                {
                    _servers.Remove(expired.Key, out var _);
                }
                return _servers;
            }
        }

        // Port 0 and repeated ports are skipped when the sockets are opened.
        [DataInput] int[] ListenPorts = new int[] { 11000 };
        readonly ConcurrentDictionary<string, RPLinkServer> _servers = new();
        readonly ConcurrentDictionary<int, UdpClient> udps = new();

        void OnListenPortsChange()
        {
            // Every change closes all existing sockets and reopens the whole list.
            udps.ForEach((pair) => pair.Value.Dispose());
            udps.Clear();
            ListenPorts.ForEach((port) =>
            {
                if (udps.ContainsKey(port) || port == 0) return;
                UdpClient udp = udps[port] = new UdpClient(port) { EnableBroadcast = true };
                udp.StartReceiveLoop(
                    (UdpClient sender, UdpReceiveResult result) =>
                {
                    RPLinkServerInfo info = UnityEngine.JsonUtility.FromJson<RPLinkServerInfo>(Encoding.ASCII.GetString(result.Buffer));
                    // Logs an announcement only the first time its key is seen. Repeats then
                    // overwrite the stored entry with a fresh RPLinkServer.
                    if (!_servers.ContainsKey(info.ToString()))
                        UnityEngine.Debug.Log($"\tRPLinkPlugin: UdpReceiver: OnData: \"{info}\"");

                    if (info.pluginName == "WarudoLink")
                        _servers[info.ToString()] = new RPLinkServer()
                        {
                            info = info,
                            endPoint = result.RemoteEndPoint,
                        };

                });
            });
        }

        protected override void OnCreate()
        {
            UnityEngine.Debug.Log("\tRPLinkPlugin: OnCreate");

            var core = Context.PluginManager.GetPlugin<CorePlugin>();
            core.RegisterCharacterTrackingTemplate<RPLinkPoseTrackingTemplate>(this);
            core.RegisterCharacterTrackingTemplate<RPLinkFaceTrackingTemplate>(this);

            Watch(nameof(ListenPorts), OnListenPortsChange, true);
            // Called directly as well as watched, so the sockets open as soon as the plugin is
            // created.
            OnListenPortsChange();

            // AvailableSubjects is only for browsing discovered subjects. Any pick is reset to ""
            // and broadcast back to the editor.
            Watch(nameof(AvailableSubjects), () =>
            {
                if (AvailableSubjects != "")
                {
                    AvailableSubjects = "";
                    BroadcastDataInput(nameof(AvailableSubjects));
                }
            }, true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            udps.ForEach((pair) => pair.Value.Dispose());
        }
    }
}
