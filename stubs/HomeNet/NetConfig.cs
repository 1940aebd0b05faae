// Stand-in for the HomeNet networking library: its settings, enums and address helper. Games connect
// to each other directly over TCP on this machine; the master and chat servers are the ones of
// stubs/Servers, reached at the hosts and ports set here.
using System;

namespace HomeNet
{
	public enum DebugLevel { OFF, Error, Info, Detailed }

	public enum SendTarget { All, Others, Server }

	public enum SessionDestroyCause
	{
		UserRequest,
		QuitedSession,
		JoinSessionFailedTimeout,
		JoinSessionFailedMaxPlayersInSession,
		JoinSessionFailedNewPlayersDisabled,
		JoinSessionFailedCustomRefuse,
		LostServer,
		LostConnectionToSession,
	}

	public static class NetConfig
	{
		public static DebugLevel debugLevel;
		public static bool debugInternalLog;
		public static bool outputToDefaultLog;
		public static short gameProtocolVersion;
		public static short gameProtocolVersionOnLAN;
		public static long gameID;
		public static string masterIPReplyHost;
		public static int masterIPReplyPort;
		public static string masterSessionsHost;
		public static int masterSessionsPort;
		public static string masterForwardingHost;	// kept; games connect directly, nothing is forwarded
		public static int masterForwardingPort;
		public static bool useForwardingServer;
		public static string chatHost;
		public static int[] chatRoomPorts;
		public static string[] chatRoomNames;
		public static int defaultLanDiscoveryTimeoutMs;	// also the wait for the master's session list
		public static int defaultSessionGamePort;		// the host listens here, or on any free port if taken
		public static float resendReliableRTTRatio;	// kept; TCP resends by itself
		public static int resendReliableMinDelayMs;
		public static int sendPingIntervalMs;
		public static int joinSessionTimeoutMs;
		public static int hostMigrationTimeoutMs;

		public static void Initialize()
		{
			debugLevel = DebugLevel.Error;
			debugInternalLog = false;
			outputToDefaultLog = true;
			gameProtocolVersion = 0;
			gameProtocolVersionOnLAN = 0;
			gameID = 0;
			masterIPReplyHost = masterSessionsHost = masterForwardingHost = chatHost = string.Empty;
			masterIPReplyPort = masterSessionsPort = masterForwardingPort = 0;
			useForwardingServer = false;
			chatRoomPorts = new int[0];
			chatRoomNames = new string[0];
			defaultLanDiscoveryTimeoutMs = 5000;
			defaultSessionGamePort = 0;
			resendReliableRTTRatio = 3f;
			resendReliableMinDelayMs = 200;
			sendPingIntervalMs = 2000;
			joinSessionTimeoutMs = 10000;
			hostMigrationTimeoutMs = 5000;
		}

		static NetConfig() { Initialize(); }
	}

	public static class NetAddress
	{
		/// Splits "host:port"; false (and nothing changed) if the text has no valid port.
		public static bool GetIPPortFromString(string text, ref string host, ref int port)
		{
			if (text == null) return false;
			int colon = text.LastIndexOf(':');
			if (colon <= 0 || !int.TryParse(text.Substring(colon + 1), out int p))
				return false;
			host = text.Substring(0, colon).Trim();
			port = p;
			return true;
		}
	}
}
