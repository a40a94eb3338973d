using System;
using System.Net;
using System.Net.Sockets;
namespace Warudo.Plugins.LannoTix {
	/// <summary>
	/// A simple structure used to pass a new server's data to RPLinkServer
	/// </summary>
	[Serializable]
	public struct RPLinkServerInfo {
		public string pluginName;
		public string serverName;
		public int streamPort;
		public string[] subjects;

		/// <summary>
		/// Formats as serverName:streamPort, for example "Tracker:9000".
		/// </summary>
		public override readonly string ToString() {
			return string.Format("{0}:{1}", serverName, streamPort);
		}
	}

	public class RPLinkServer {
		public RPLinkServerInfo info;
		public IPEndPoint endPoint;
		/// <summary>
		/// Initialised at construction, so a new server counts as fresh for its first five seconds.
		/// </summary>
		public DateTime last = DateTime.Now;

		/// <summary>
		/// Checks if the last packet was received over 5 seconds ago
		/// </summary>
		public bool Expired() {
			// Uses local wall-clock time, so a change of system clock can shift expiry.
			return DateTime.Now - last > TimeSpan.FromSeconds(5);
		}
	}
}
