// Stand-in for an RPLink tracking server, which can't be had here. It announces itself every
// second to a discovery address as ASCII JSON, and streams the frame file's values to every peer
// that subscribes with "warudo:<subject>" on its stream port. The socket never enables broadcast,
// so a broadcast address is refused by the system.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace TrackingServer
{
    public static class Program
    {
        const string Usage = "usage: TrackingServer --frames FILE [--discovery HOST:PORT] [--port N] [--name NAME] [--subjects A,B] [--packets N]";

        public static int Main(string[] args)
        {
            var options = args.Select((a, i) => (a, i)).Where(p => p.a.StartsWith("--") && p.i + 1 < args.Length)
                .ToDictionary(p => p.a.Substring(2), p => args[p.i + 1]);
            string Option(string name, string fallback) => options.TryGetValue(name, out var v) ? v : fallback;
            if (!options.ContainsKey("frames"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var discovery = IPEndPoint.Parse(Option("discovery", "127.0.0.1:11000"));
            var port = int.Parse(Option("port", "21212"));
            var name = Option("name", "TrackingServer");
            var subjects = Option("subjects", "Actor_1").Split(',');
            var packets = options.ContainsKey("packets") ? int.Parse(options["packets"]) : (int?)null;
            Run(options["frames"], discovery, port, name, subjects, packets).Wait();
            return 0;
        }

        /// <summary>
        /// Serves until stopped. The frame file is read again whenever it changes. With packets
        /// set, a subscriber gets that many packets, then the end byte, and is dropped.
        /// </summary>
        static async Task Run(string framesPath, IPEndPoint discovery, int port, string name, string[] subjects, int? packets)
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            var subscribers = new ConcurrentDictionary<IPEndPoint, int>();
            var announcement = Encoding.ASCII.GetBytes(JsonSerializer.Serialize(new
            {
                pluginName = "WarudoLink",
                serverName = name,
                streamPort = port,
                subjects,
            }));
            Console.WriteLine($"{name}: streaming {string.Join(",", subjects)} on 127.0.0.1:{port}, announcing to {discovery}");

            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var received = await udp.ReceiveAsync();
                    var message = Encoding.ASCII.GetString(received.Buffer);
                    if (message.StartsWith("warudo:") && subjects.Contains(message.Substring(7)) && subscribers.TryAdd(received.RemoteEndPoint, 0))
                        Console.WriteLine($"{name}: {received.RemoteEndPoint} subscribed to {message.Substring(7)}");
                }
            });

            byte[] packet = null;
            var frameTime = DateTime.MinValue;
            var nextAnnouncement = DateTime.MinValue;
            while (true)
            {
                if (DateTime.Now >= nextAnnouncement)
                {
                    await udp.SendAsync(announcement, discovery);
                    nextAnnouncement = DateTime.Now.AddSeconds(1);
                }
                if (File.GetLastWriteTime(framesPath) != frameTime)
                {
                    frameTime = File.GetLastWriteTime(framesPath);
                    try
                    {
                        packet = FrameEncoder.Packet(Frame.Load(framesPath));
                    }
                    catch (Exception e) when (packet != null)
                    {
                        // A file caught half written keeps the last packet until it changes again.
                        Console.Error.WriteLine($"{name}: {framesPath}: {e.Message}");
                    }
                }
                foreach (var (subscriber, sent) in subscribers)
                {
                    var end = sent == packets;
                    await udp.SendAsync(end ? new[] { FrameEncoder.End } : packet, subscriber);
                    if (end)
                        subscribers.TryRemove(subscriber, out _);
                    else
                        subscribers[subscriber] = sent + 1;
                }
                await Task.Delay(50);
            }
        }
    }
}
