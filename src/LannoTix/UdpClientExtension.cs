/*
 * Extends UdpClient with a background loop handing each received datagram and its client to a
 * callback.
 */
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LannoTix
{
    public static class UdpClientExtension
    {
        public static void StartReceiveLoop(
            this UdpClient client,
            System.Action<UdpClient, UdpReceiveResult> action
        )
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    // The callback runs off the caller's thread, and the next receive starts only
                    // after it returns.
                    action(client, await client.ReceiveAsync());
                }
            });
        }
    }
}
