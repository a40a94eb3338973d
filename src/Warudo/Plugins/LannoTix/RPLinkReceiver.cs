using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LannoTix;
using UnityEngine;

namespace Warudo.Plugins.LannoTix
{
    public class RPLinkReceiver : MonoBehaviour
    {
        public Dictionary<string, float> LatestBlendShapes { get; private set; } = new Dictionary<string, float>();
        public event EventHandler<string> OnClose;
        UdpClient udp;

        public NeoCoreRetargeter retargeter;

        void Start()
        {
            // The retargeter must already be on the same GameObject when Start runs. Otherwise IK
            // rig frames are dropped.
            retargeter = GetComponent<NeoCoreRetargeter>();
        }

        protected void OnDestroy()
        {
            UnityEngine.Debug.Log("\tRPLinkReceiver: OnDestroy");
            udp?.Dispose();
        }

        void OnData(UdpClient client, UdpReceiveResult result)
        {
            try
            {
                foreach (var (type, frame) in FrameParser.Parse(result.Buffer))
                {
                    switch (type)
                    {
                        case FrameType.MORPHS:
                            // A new dictionary is built and swapped in whole, so readers holding
                            // the previous one never see it half filled.
                            var blendShapes = new Dictionary<string, float>();
                            // Entries below index 17 are not copied. Each remaining value takes
                            // its name from BlendShapesMap.names at the same index.
                            for (int i = 17; i < ((float[])frame).Length; i++)
                            {
                                blendShapes[BlendShapesMap.names[i]] = ((float[])frame)[i];
                            }
                            LatestBlendShapes = blendShapes;
                            break;
                        case FrameType.IKRIG:
                            if (retargeter != null) retargeter.rig = (IKRig)frame;
                            break;
                        case FrameType.DISCONNECT:
                            client?.Dispose();
                            OnClose?.Invoke(this, null);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in one datagram is logged and not passed on to the caller.
                UnityEngine.Debug.LogError($"\tRPLinkReceiver: OnData: {ex.Message}");
            }
        }

        public void StartServer(string server)
        {
            UnityEngine.Debug.Log($"\tRPLinkReceiver: StartServer: \"{server}\"");
            if (string.IsNullOrEmpty(server)) return;
            // The host must be a literal IP address, because IPAddress.Parse rejects host names.
            // The resulting exception reaches ResetReceiver's catch.
            Uri uri = new Uri(server);

            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(uri.Host), uri.Port);
            string subject = uri.Segments[uri.Segments.Length - 1];

            udp?.Dispose();
            udp = new UdpClient();
            udp.Connect(endPoint);
            udp.StartReceiveLoop(OnData);
            UdpClient client = udp;

            // The subscription message "warudo:<subject>" is sent again every 2000 ms, on this
            // call's socket, so the loop ends when a later call or OnDestroy closes it.
            System.Threading.Tasks.Task.Run(SubscribingLoop);

            async System.Threading.Tasks.Task SubscribingLoop()
            {
                byte[] subscribe_msg_bytes = Encoding.ASCII.GetBytes($"warudo:{subject}");
                while (true)
                {
                    client.Send(subscribe_msg_bytes, subscribe_msg_bytes.Length);
                    await System.Threading.Tasks.Task.Delay(2000);
                }
            }
        }
    }
}
