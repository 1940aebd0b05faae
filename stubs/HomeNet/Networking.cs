// Stand-in for the HomeNet networking library: the Networking object. The game creates it on its own
// GameObject; it kept alive across scenes, and each frame (Update) it hands what the sockets
// received to the game's events, so they fire on the main thread inside the player loop. The first
// one made is Instance; a test may make more (each with its own sessions and events).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace HomeNet
{
	public class Networking : MonoBehaviour
	{
		static Networking instance;
		public static Networking Instance { get { return instance; } }

		public event Action destroyingNetworking;
		public event Action destroyedNetworking;
		public event Action<NetSession, SessionDestroyCause, int> destroyedSession;
		public event Action<DebugLevel, string> customLog;
		public event Action<NetSession, short, sbyte, short, byte[]> receivePacket;
		public event Action<NetSession> joinSessionCompleted;
		public event Action<NetSession, short> hostMigrated;
		public event Action<NetSession, short> playerJoined;
		public event Action<NetSession, short, SessionDestroyCause> playerDisconnected;
		public event Action<NetSessionInfo> receivedMasterServerSession;
		public event Action<bool, bool, int> finishedReceiveMasterServerSessions;

		readonly ConcurrentQueue<Action> received = new ConcurrentQueue<Action>();
		readonly List<NetSession> sessions = new List<NetSession>();
		readonly Dictionary<int, LineLink> chatRooms = new Dictionary<int, LineLink>();
		internal string publicIP;
		int nextLocalUID = 1;
		bool destroying;

		public static string GetPrivateIP() { return "127.0.0.1"; }

		public void Awake()
		{
			if (instance == null)
				instance = this;
			DontDestroyOnLoad(gameObject);
			AskPublicIP();
		}

		public void Update()
		{
			Action a;
			while (received.TryDequeue(out a))
				a();
			foreach (var s in sessions.ToArray())
				s.Tick();
		}

		public void OnDestroy()
		{
			Shutdown(false);
		}

		internal void Post(Action a) { received.Enqueue(a); }

		internal void Log(DebugLevel level, string text)
		{
			if (level == DebugLevel.OFF || level > NetConfig.debugLevel) return;
			if (customLog != null) customLog(level, text);
			if (NetConfig.outputToDefaultLog) Debug.Log("HomeNet: " + text);
		}

		/// The address the master sees this machine at (NetSession.GetPublicIP).
		void AskPublicIP()
		{
			if (string.IsNullOrEmpty(NetConfig.masterIPReplyHost)) return;
			LineLink link = null;
			link = new LineLink(NetConfig.masterIPReplyHost, NetConfig.masterIPReplyPort,
				f => { if (f[0] == "IP") { publicIP = f[1]; link.Close(); } }, () => { });
			link.Send("IP");
		}

		// ---- sessions ----

		/// Creates a session with this game as its server, listed on the master when asked.
		public NetSession CreateSession(int maxPlayers, string[] customParams, bool registerOnMaster)
		{
			var s = new NetSession(this);
			sessions.Add(s);
			s.Create(maxPlayers, customParams, registerOnMaster);
			return s;
		}

		/// Joins a listed session; joinSessionCompleted or destroyedSession (JoinSessionFailed...) follows.
		/// joinParams goes to the server's NetSession.acceptJoin.
		public NetSession JoinSession(NetSessionInfo session, string joinParams)
		{
			var s = new NetSession(this);
			sessions.Add(s);
			s.Join(session, joinParams);
			return s;
		}

		/// Asks the master for open sessions of this game and protocol version: receivedMasterServerSession
		/// for each, then finishedReceiveMasterServerSessions(timeout, haveMore, versionDiff).
		public void RequestMasterServerSessions(int offset, int count)
		{
			string host = NetConfig.masterSessionsHost;
			int port = NetConfig.masterSessionsPort, timeout = NetConfig.defaultLanDiscoveryTimeoutMs;
			string request = "LIST\t" + NetConfig.gameID + "\t" + NetConfig.gameProtocolVersion + "\t" + offset + "\t" + count;
			Task.Run(() => {
				var found = new List<NetSessionInfo>();
				bool timedOut = true, more = false;
				int versionDiff = 0;
				try
				{
					using (var c = new TcpClient())
					{
						if (!c.ConnectAsync(host, port).Wait(timeout)) throw new TimeoutException();
						var stream = c.GetStream();
						stream.ReadTimeout = timeout;
						var w = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
						var r = new StreamReader(stream, new UTF8Encoding(false));
						w.WriteLine(request);
						string line;
						while ((line = r.ReadLine()) != null)
						{
							string[] f = line.Split('\t');
							for (int i = 0; i < f.Length; i++) f[i] = Uri.UnescapeDataString(f[i]);
							if (f[0] == "SESSION")
							{
								var info = new NetSessionInfo { masterServerSessionID = uint.Parse(f[1]), hostAddress = f[2],
									hostPort = int.Parse(f[3]), playersCount = int.Parse(f[4]), maxPlayersCount = int.Parse(f[5]) };
								info.customParams = new string[f.Length - 6];
								Array.Copy(f, 6, info.customParams, 0, info.customParams.Length);
								found.Add(info);
							}
							else if (f[0] == "END")
							{
								timedOut = false;
								more = f[1] == "1";
								versionDiff = int.Parse(f[2]);
								break;
							}
						}
					}
				}
				catch (Exception) { }
				Post(() => {
					foreach (var info in found)
					{
						info.localUID = nextLocalUID++;
						if (receivedMasterServerSession != null) receivedMasterServerSession(info);
					}
					if (!timedOut) Log(DebugLevel.Detailed, "master listed " + found.Count + " sessions");
					else Log(DebugLevel.Error, "no reply from the master at " + host + ":" + port);
					if (finishedReceiveMasterServerSessions != null) finishedReceiveMasterServerSessions(timedOut, more, versionDiff);
				});
			});
		}

		internal void OnSessionDestroyed(NetSession s, SessionDestroyCause cause, int customParam)
		{
			sessions.Remove(s);
			Log(DebugLevel.Info, "session ended: " + cause);
			if (destroyedSession != null) destroyedSession(s, cause, customParam);
		}

		internal void RaiseReceivePacket(NetSession s, short from, sbyte channel, short type, byte[] data) { if (receivePacket != null) receivePacket(s, from, channel, type, data); }
		internal void RaiseJoinSessionCompleted(NetSession s) { if (joinSessionCompleted != null) joinSessionCompleted(s); }
		internal void RaiseHostMigrated(NetSession s, short id) { if (hostMigrated != null) hostMigrated(s, id); }
		internal void RaisePlayerJoined(NetSession s, short id) { if (playerJoined != null) playerJoined(s, id); }
		internal void RaisePlayerDisconnected(NetSession s, short id, SessionDestroyCause cause) { if (playerDisconnected != null) playerDisconnected(s, id, cause); }

		// ---- chat rooms ----

		public void ConnectToChatRoom(int port, uint accountId, string playerName, Action<int, int> changedPlayers, Action<int, uint, string, string> chatText)
		{
			DisconnectFromChat(port);
			LineLink link = null;
			link = new LineLink(NetConfig.chatHost, port, f => Post(() => {
				if (!chatRooms.ContainsKey(port) || chatRooms[port] != link) return;
				if (f[0] == "COUNT") changedPlayers(port, int.Parse(f[1]));
				else if (f[0] == "TEXT") chatText(port, uint.Parse(f[1]), f[2], f[3]);
			}), () => Post(() => {
				if (chatRooms.ContainsKey(port) && chatRooms[port] == link)
				{
					chatRooms.Remove(port);
					Log(DebugLevel.Error, "lost the chat room " + port);
					changedPlayers(port, 0);
				}
			}));
			chatRooms[port] = link;
			link.Send("JOIN", accountId, playerName);
		}

		public void DisconnectFromChat(int port)
		{
			if (chatRooms.TryGetValue(port, out LineLink link))
			{
				chatRooms.Remove(port);
				link.Close();
			}
		}

		public void SendTextToChatRoom(int port, string text)
		{
			if (chatRooms.TryGetValue(port, out LineLink link))
				link.Send("SAY", text);
		}

		// ---- shutting down ----

		/// Shuts down at once: sessions end, chat rooms close, the object goes.
		public void Destroy()
		{
			Shutdown(false);
			Destroy(gameObject);
		}

		/// Shuts down telling the other games first (they see QuitedSession, not a lost connection).
		public void GracefulDestroy()
		{
			Shutdown(true);
			Destroy(gameObject);
		}

		void Shutdown(bool tellOthers)
		{
			if (destroying) return;
			destroying = true;
			if (instance == this) instance = null;
			if (destroyingNetworking != null) destroyingNetworking();
			foreach (var s in sessions.ToArray())
			{
				if (tellOthers) s.Leave();
				else s.Destroy(SessionDestroyCause.UserRequest, 0);
			}
			foreach (int port in new List<int>(chatRooms.Keys))
				DisconnectFromChat(port);
			if (destroyedNetworking != null) destroyedNetworking();
		}
	}
}
