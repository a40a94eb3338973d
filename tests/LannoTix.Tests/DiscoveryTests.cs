/*
 * Checks the plug-in's server discovery. The plug-in listens on its configured UDP ports for JSON
 * announcements and keeps known servers in a private concurrent dictionary keyed by server name
 * and stream port. It lists them as auto-complete categories, one per server, with one entry per
 * subject. Each test loads the plug-in on a port of its own and unloads it in Dispose.
 * Announcements arrive asynchronously, so the helpers send from a throwaway loopback socket and
 * poll for the listing.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Warudo.Core.Context;
using Warudo.Core.Data;
using Warudo.Plugins.LannoTix;
using Xunit;

public class DiscoveryTests : IDisposable
{
    readonly HostContext host = new HostContext();
    readonly NeoCorePlugin plugin;
    readonly int port = FreePort();

    public DiscoveryTests()
    {
        plugin = host.PluginManager.LoadPlugin<NeoCorePlugin>();
        plugin.SetDataInput("ListenPorts", new[] { port });
    }

    public void Dispose() => host.PluginManager.UnloadPlugin(plugin);

    /// <summary>
    /// Binding port 0 lets the system pick a free loopback port; the socket is released again once
    /// its number is read.
    /// </summary>
    internal static int FreePort()
    {
        using var udp = Streams.Server();
        return udp.Port();
    }

    /// <summary>
    /// A port counts as free when a new loopback socket can bind it. A SocketException on bind
    /// means something still holds it.
    /// </summary>
    static bool IsFree(int port)
    {
        try
        {
            Streams.Server(port).Dispose();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// pluginName defaults to the name the plug-in accepts, and the subjects are always Actor_1 and
    /// Actor_2. The string is ASCII, so json.Length is also its byte count.
    /// </summary>
    internal static void Announce(int port, string pluginName = "WarudoLink", string serverName = "Studio", int streamPort = 9000)
    {
        using var udp = Streams.Server();
        var json = $"{{\"pluginName\":\"{pluginName}\",\"serverName\":\"{serverName}\",\"streamPort\":{streamPort},\"subjects\":[\"Actor_1\",\"Actor_2\"]}}";
        udp.Send(Encoding.ASCII.GetBytes(json), json.Length, new IPEndPoint(IPAddress.Loopback, port));
    }

    AutoCompleteList Servers() => plugin.GetServers().GetAwaiter().GetResult();

    /// <summary>
    /// Tries up to 300 times, 10 ms apart (about 3 s), and then returns one more fresh listing. If
    /// the count is never reached, the caller's asserts see that last listing.
    /// </summary>
    internal static AutoCompleteList AwaitServers(Func<AutoCompleteList> servers, int count)
    {
        for (var i = 0; i < 300 && servers().categories.Count != count; i++)
            Thread.Sleep(10);
        return servers();
    }

    /// <summary>
    /// Reads the plug-in's private server table by reflection, so the tests can inspect and
    /// backdate its entries.
    /// </summary>
    ConcurrentDictionary<string, RPLinkServer> Known() => (ConcurrentDictionary<string, RPLinkServer>)typeof(NeoCorePlugin)
        .GetField("_servers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);

    [Fact]
    public void AnnouncedServerIsListedWithItsSubjectsStreams()
    {
        Announce(port);

        var category = Assert.Single(AwaitServers(Servers, 1).categories);

        // The title is the server name followed by the sender's address. The sender's port belongs
        // to the throwaway socket, so only the prefix is fixed.
        Assert.StartsWith("Studio (127.0.0.1:", category.title);
        Assert.Equal(new[] { "Actor_1", "Actor_2" }, category.entries.Select(e => e.label));
        // The value joins the sender's IP, stream port 9000 from the announcement, and the
        // subject.
        Assert.Equal("neocore://127.0.0.1:9000/Actor_2", category.entries[1].value);
        // The key is built from the server name and stream port, not from the sender's address.
        Assert.Equal("Studio:9000", Assert.Single(Known().Keys));
    }

    [Fact]
    public void OtherPluginsAreIgnoredRepeatsRefreshAndOldAnnouncementsExpire()
    {
        // The announcement naming another plug-in is dropped, so only Studio remains.
        Announce(port, pluginName: "Other", serverName: "Elsewhere");
        Announce(port);
        AwaitServers(Servers, 1);
        var server = Assert.Single(Known().Values);
        Assert.Equal("Studio", server.info.serverName);

        // The entry is backdated 4 s. The loop waits until a repeat announcement replaces the
        // entry with a new object, and that new entry is not expired.
        server.last = DateTime.Now.AddSeconds(-4);
        Announce(port);
        for (var i = 0; i < 300 && Known()["Studio:9000"] == server; i++)
            Thread.Sleep(10);
        Assert.False(Known()["Studio:9000"].Expired());

        // An entry backdated 6 s is left out of the listing.
        Known()["Studio:9000"].last = DateTime.Now.AddSeconds(-6);
        Assert.Empty(Servers().categories);
    }

    [Fact]
    public void ChangingListenPortsRebindsAndUnloadingFreesThem()
    {
        var other = FreePort();

        // The list holds a duplicate and a 0. Setting it must not throw, must release the old
        // port, and must bind the new one.
        plugin.SetDataInput("ListenPorts", new[] { other, other, 0 });

        Assert.True(IsFree(port));
        Assert.False(IsFree(other));
        Announce(other);
        Assert.Single(AwaitServers(Servers, 1).categories);
        host.PluginManager.UnloadPlugin(plugin);
        Assert.True(IsFree(other));
    }

    [Fact]
    public void PickingAnAvailableSubjectClearsIt()
    {
        // AvailableSubjects works as a picker: once a value is set, the plug-in resets the field
        // to an empty string.
        plugin.SetDataInput("AvailableSubjects", "neocore://127.0.0.1:9000/Actor_1");

        Assert.Equal("", typeof(NeoCorePlugin).GetField("AvailableSubjects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin));
    }
}
