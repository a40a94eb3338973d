/*
 * Wraps a UdpClient bound to one port: Listen opens it and starts a background loop raising OnData
 * per datagram, Send goes out through the same socket, and Dispose closes it. Listen must run
 * before Send or Dispose.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

namespace LannoTix
{
    public class UdpReceiver : IDisposable
    {
        public event EventHandler<UdpReceiveResult> OnData;

        UdpClient client;

        public void Listen(int port)
        {
            Debug.Log($"\tUdpReceiver: Listen({port})");
            // EnableBroadcast lets Send target broadcast addresses.
            client = new UdpClient(port) { EnableBroadcast = true };
            Task.Run(BeginReceive);
        }

        async Task BeginReceive()
        {
            try
            {
                while (true)
                {
                    // Handlers run on a thread-pool thread; any exception, from the receive or a
                    // handler, ends the loop and is only logged.
                    OnData?.Invoke(this, await client.ReceiveAsync());
                }
            }
            catch (Exception ex)
            {
                Debug.Log($"\tUdpReceiver: {ex.Message}");
            }
        }

        public void Send(byte[] data, IPEndPoint ep)
        {
            client.Send(data, data.Length, ep);
        }

        public void Dispose()
        {
            Debug.Log($"\tUdpReceiver: Dispose");
            client.Dispose();
        }
    }
}
