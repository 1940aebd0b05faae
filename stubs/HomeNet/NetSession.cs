// Stand-in for the HomeNet networking library: a game session. The creating game is the server: it
// listens on 127.0.0.1, gives player ids (server 1, others 2, 3, ...), relays packets and registers
// the session on the master. Every member also listens, so that when the server leaves after
// EnableHostMigration the lowest remaining id becomes the server and the others reconnect to it.
// All state changes and events run on the main thread (Networking.Update).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HomeNet
{
	public class NetPlayer
	{
		internal short id;
		internal Link link;			// on the server: the connection to this player
		internal string address = "127.0.0.1";
		internal int listenPort;
		internal int rtt;			// on a player: this player's round trip to the server

		public short GetPlayerID() { return id; }
	}

	public class NetSessionInfo
	{
		public uint masterServerSessionID;
		public uint masterServerSessionKey;
		public string[] customParams = new string[0];
		public int playersCount;
		public int maxPlayersCount;
		public string hostAddress = string.Empty;
		public int hostPort;
		public int localUID;			// this game's own number for a session listed by the master
	}

	public class NetSession
	{
		const byte JoinRequest = 1, JoinAccept = 2, JoinRefuse = 3, PlayerJoined = 4, PlayerLeft = 5, Data = 6,
			Info = 7, Rtts = 8, Quit = 9, Migration = 10, Rejoin = 11, RejoinAccept = 12;
		const short ToAll = -1, ToOthers = -2, ToServer = -3;

		readonly Networking net;
		bool isServer;
		short localId = -1, serverId = -1, nextId = 2;
		bool joined, destroyed, newPlayersDisabled, migrationEnabled, hostQuit;
		readonly List<NetPlayer> players = new List<NetPlayer>();
		readonly NetSessionInfo info = new NetSessionInfo();
		Link hostLink;
		TcpListener listener;
		int listenPort;
		LineLink master;
		bool masterRegisterFailed;
		readonly Stopwatch clock = Stopwatch.StartNew();
		long joinStartMs, lastPingMs, migrationStartMs = -1;
		readonly List<short> awaitingRejoin = new List<short>();

		/// On the server: asked with the joining game's parameter string; false refuses the join
		/// with JoinSessionFailedCustomRefuse.
		public Func<string, bool> acceptJoin;

		internal NetSession(Networking net) { this.net = net; }

		// ---- creating and joining (called by Networking) ----

		internal void Create(int maxPlayers, string[] customParams, bool registerOnMaster)
		{
			isServer = true;
			joined = true;
			localId = serverId = 1;
			players.Add(new NetPlayer { id = 1 });
			info.maxPlayersCount = maxPlayers;
			info.customParams = (string[])customParams.Clone();
			info.playersCount = 1;
			StartListener(NetConfig.defaultSessionGamePort);
			info.hostAddress = Networking.GetPrivateIP();
			info.hostPort = listenPort;
			if (registerOnMaster)
				RegisterOnMaster();
		}

		internal void Join(NetSessionInfo target, string joinParams)
		{
			StartListener(0);
			joinStartMs = clock.ElapsedMilliseconds;
			info.hostAddress = target.hostAddress;
			info.hostPort = target.hostPort;
			Link.Connect(target.hostAddress, target.hostPort, net.Post, link => {
				if (destroyed) { link.Close(); return; }
				hostLink = link;
				link.Start(OnFrameThread, OnClosedThread);
				Send(link, JoinRequest, NetConfig.gameID.ToString(), NetConfig.gameProtocolVersion, joinParams ?? string.Empty, listenPort);
			}, () => { if (!destroyed) Destroy(SessionDestroyCause.JoinSessionFailedTimeout, 0); });
		}

		void StartListener(int port)
		{
			try { listener = new TcpListener(IPAddress.Loopback, port); listener.Start(); }
			catch (SocketException) { listener = new TcpListener(IPAddress.Loopback, 0); listener.Start(); }
			listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			var l = listener;
			new Thread(() => {
				while (true)
				{
					TcpClient c;
					try { c = l.AcceptTcpClient(); }
					catch { return; }
					new Link(c).Start(OnFrameThread, OnClosedThread);
				}
			}) { IsBackground = true }.Start();
		}

		void RegisterOnMaster()
		{
			master = new LineLink(NetConfig.masterSessionsHost, NetConfig.masterSessionsPort,
				f => net.Post(() => OnMasterLine(f)),
				() => net.Post(() => { if (!destroyed && info.masterServerSessionID == 0) { masterRegisterFailed = true; net.Log(DebugLevel.Error, "can't register the session on the master"); } }));
			var fields = new List<object> { "REGISTER", NetConfig.gameID, NetConfig.gameProtocolVersion, info.hostAddress, info.hostPort,
				players.Count, info.maxPlayersCount, newPlayersDisabled ? 0 : 1 };
			fields.AddRange(info.customParams);
			master.Send(fields.ToArray());
		}

		void OnMasterLine(string[] f)
		{
			if (destroyed || f[0] != "REGISTERED") return;
			info.masterServerSessionID = uint.Parse(f[1]);
			info.masterServerSessionKey = uint.Parse(f[2]);
			UpdateMaster();
			SendInfo();
		}

		void UpdateMaster()
		{
			info.playersCount = players.Count;
			if (master == null || info.masterServerSessionID == 0 || !isServer) return;
			var fields = new List<object> { "UPDATE", info.masterServerSessionID, info.masterServerSessionKey, players.Count,
				info.maxPlayersCount, newPlayersDisabled ? 0 : 1 };
			fields.AddRange(info.customParams);
			master.Send(fields.ToArray());
		}

		// ---- the game's side ----

		public bool IsServer() { return isServer; }
		public bool IsJoined() { return joined && !destroyed; }
		public bool IsMasterRegisterFailed() { return masterRegisterFailed; }
		public NetPlayer GetLocalPlayer() { return FindPlayer(localId); }
		public NetPlayer GetServerPlayer() { return FindPlayer(serverId); }
		public NetPlayer[] GetPlayers() { return players.ToArray(); }
		public NetSessionInfo GetSessionInfo() { info.playersCount = players.Count; return info; }
		public string GetPublicIP() { return net.publicIP ?? Networking.GetPrivateIP(); }

		NetPlayer FindPlayer(short id)
		{
			foreach (var p in players)
				if (p.id == id) return p;
			return null;
		}

		public void SendR(SendTarget target, short packetType) { SendR(target, packetType, null); }
		public void SendR(SendTarget target, short packetType, NetByteStream stream) { SendData((short)(-1 - (int)target), packetType, stream); }
		public void SendR(short playerID, short packetType) { SendR(playerID, packetType, null); }
		public void SendR(short playerID, short packetType, NetByteStream stream) { SendData(playerID, packetType, stream); }

		void SendData(short target, short packetType, NetByteStream stream)
		{
			if (destroyed || !joined) return;
			byte[] payload = stream == null ? new byte[0] : stream.GetBytes();
			if (isServer)
				Route(localId, null, target, packetType, payload);
			else
			{
				if (target == ToAll || target == localId)
					DeliverLocal(localId, packetType, payload);
				if (target != localId && hostLink != null)
					Send(hostLink, Data, localId, target, packetType, payload);
			}
		}

		/// On the server: delivers a packet here and forwards it to the players it is meant for.
		void Route(short from, Link origin, short target, short packetType, byte[] payload)
		{
			if (target == ToAll || target == ToServer || target == localId || (target == ToOthers && from != localId))
				DeliverLocal(from, packetType, payload);
			foreach (var p in players)
			{
				if (p.link == null || p.link == origin) continue;
				if (target == ToAll || target == ToOthers || target == p.id)
					Send(p.link, Data, from, target, packetType, payload);
			}
		}

		void DeliverLocal(short from, short packetType, byte[] payload)
		{
			net.Post(() => { if (!destroyed) net.RaiseReceivePacket(this, from, 0, packetType, payload); });
		}

		public int GetPlayerRTTByID(short playerID)
		{
			if (playerID == localId) return 0;
			var p = FindPlayer(playerID);
			if (p == null) return 0;
			if (isServer) return p.link != null ? p.link.Rtt : 0;
			int toServer = hostLink != null ? hostLink.Rtt : 0;
			return playerID == serverId ? toServer : toServer + p.rtt;
		}

		public void UpdateCustomParams(int index, string value)
		{
			if (!isServer) return;
			if (index >= info.customParams.Length)
				Array.Resize(ref info.customParams, index + 1);
			for (int i = 0; i < info.customParams.Length; i++)
				if (info.customParams[i] == null) info.customParams[i] = string.Empty;
			info.customParams[index] = value;
			UpdateMaster();
			SendInfo();
		}

		public void DisableNewPlayers()
		{
			newPlayersDisabled = true;
			UpdateMaster();
		}

		public void EnableHostMigration()
		{
			migrationEnabled = true;
			if (isServer)
				foreach (var p in players)
					if (p.link != null) Send(p.link, Migration);
		}

		public void RequestNewMasterServerSessionID()
		{
			if (!isServer || master == null || info.masterServerSessionID == 0) return;
			master.Send("NEWID", info.masterServerSessionID, info.masterServerSessionKey);
			// no id until the master's reply (OnMasterLine), so the game waits for the new one
			info.masterServerSessionID = info.masterServerSessionKey = 0;
		}

		/// Leaves the session (the server ends it for everyone unless host migration is on).
		public void Leave()
		{
			if (destroyed) return;
			if (hostLink != null) Send(hostLink, Quit);
			foreach (var p in players)
				if (p.link != null) Send(p.link, Quit);
			Destroy(SessionDestroyCause.UserRequest, 0);
		}

		internal void Destroy(SessionDestroyCause cause, int customParam)
		{
			if (destroyed) return;
			destroyed = true;
			if (listener != null) listener.Stop();
			if (master != null) master.Close();
			if (hostLink != null) hostLink.Close();
			foreach (var p in players)
				if (p.link != null) p.link.Close();
			net.OnSessionDestroyed(this, cause, customParam);
		}

		// ---- frames ----

		void Send(Link link, byte kind, params object[] values)
		{
			var s = new NetByteStream();
			s.Write(kind);
			foreach (object v in values) s.Write(v);
			link.Send(s.GetBytes());
		}

		void SendInfo()
		{
			if (!isServer) return;
			foreach (var p in players)
				if (p.link != null)
					Send(p.link, Info, info.masterServerSessionID, info.masterServerSessionKey, info.customParams, info.maxPlayersCount);
		}

		void OnFrameThread(Link link, byte[] body) { net.Post(() => { if (!destroyed) OnFrame(link, new NetByteStream(body)); }); }
		void OnClosedThread(Link link) { net.Post(() => { if (!destroyed) OnClosed(link); }); }

		void OnFrame(Link link, NetByteStream s)
		{
			byte kind = s.Read<byte>();
			switch (kind)
			{
				case JoinRequest: OnJoinRequest(link, s); break;
				case JoinAccept:
				{
					localId = s.Read<short>();
					serverId = s.Read<short>();
					short[] ids = s.Read<short[]>();
					int[] ports = s.Read<int[]>();
					string[] addresses = s.Read<string[]>();
					for (int i = 0; i < ids.Length; i++)
						players.Add(new NetPlayer { id = ids[i], listenPort = ports[i], address = addresses[i] });
					ReadInfo(s);
					migrationEnabled = s.Read<bool>();
					joined = true;
					link.playerId = serverId;
					link.SendPing();
					net.RaiseJoinSessionCompleted(this);
					break;
				}
				case JoinRefuse:
					Destroy((SessionDestroyCause)s.Read<int>(), s.Read<int>());
					break;
				case PlayerJoined:
				{
					var p = new NetPlayer { id = s.Read<short>(), listenPort = s.Read<int>(), address = s.Read<string>() };
					players.Add(p);
					info.playersCount = players.Count;
					net.RaisePlayerJoined(this, p.id);
					break;
				}
				case PlayerLeft:
				{
					short id = s.Read<short>();
					var cause = (SessionDestroyCause)s.Read<int>();
					if (RemovePlayer(id))
						net.RaisePlayerDisconnected(this, id, cause);
					break;
				}
				case Data:
				{
					short from = s.Read<short>(), target = s.Read<short>(), packetType = s.Read<short>();
					byte[] payload = s.Read<byte[]>();
					if (isServer)
					{
						if (link.playerId < 0) return;
						Route(link.playerId, link, target, packetType, payload);
					}
					else
						DeliverLocal(from, packetType, payload);
					break;
				}
				case Info: ReadInfo(s); break;
				case Rtts:
				{
					short[] ids = s.Read<short[]>();
					int[] rtts = s.Read<int[]>();
					for (int i = 0; i < ids.Length; i++)
					{
						var p = FindPlayer(ids[i]);
						if (p != null) p.rtt = rtts[i];
					}
					break;
				}
				case Quit:
					link.leaving = true;
					if (!isServer && link == hostLink) hostQuit = true;
					link.Close();
					break;
				case Migration: migrationEnabled = true; break;
				case Rejoin:
				{
					short id = s.Read<short>();
					var p = FindPlayer(id);
					if (!isServer || p == null || !awaitingRejoin.Remove(id)) { link.Close(); return; }
					p.link = link;
					link.playerId = id;
					Send(link, RejoinAccept, info.masterServerSessionID, info.masterServerSessionKey, info.customParams, info.maxPlayersCount);
					link.SendPing();
					break;
				}
				case RejoinAccept:
				{
					ReadInfo(s);
					short oldServer = serverId;
					serverId = link.playerId;
					hostLink = link;
					link.SendPing();
					net.RaiseHostMigrated(this, serverId);
					net.RaisePlayerDisconnected(this, oldServer, SessionDestroyCause.LostServer);
					break;
				}
			}
		}

		void ReadInfo(NetByteStream s)
		{
			info.masterServerSessionID = s.Read<uint>();
			info.masterServerSessionKey = s.Read<uint>();
			info.customParams = s.Read<string[]>();
			info.maxPlayersCount = s.Read<int>();
			info.playersCount = players.Count;
		}

		void OnJoinRequest(Link link, NetByteStream s)
		{
			string gameID = s.Read<string>();
			short version = s.Read<short>();
			string joinParams = s.Read<string>();
			int port = s.Read<int>();
			SessionDestroyCause refuse = SessionDestroyCause.UserRequest;
			if (!isServer || newPlayersDisabled) refuse = SessionDestroyCause.JoinSessionFailedNewPlayersDisabled;
			else if (players.Count >= info.maxPlayersCount) refuse = SessionDestroyCause.JoinSessionFailedMaxPlayersInSession;
			else if (gameID != NetConfig.gameID.ToString() || version != NetConfig.gameProtocolVersion
				|| (acceptJoin != null && !acceptJoin(joinParams)))
				refuse = SessionDestroyCause.JoinSessionFailedCustomRefuse;
			if (refuse != SessionDestroyCause.UserRequest)
			{
				Send(link, JoinRefuse, (int)refuse, 0);
				return;
			}
			var p = new NetPlayer { id = nextId++, link = link, listenPort = port, address = Networking.GetPrivateIP() };
			link.playerId = p.id;
			foreach (var o in players)
				if (o.link != null) Send(o.link, PlayerJoined, p.id, p.listenPort, p.address);
			players.Add(p);
			var ids = new short[players.Count];
			var ports = new int[players.Count];
			var addresses = new string[players.Count];
			for (int i = 0; i < players.Count; i++)
			{
				ids[i] = players[i].id;
				ports[i] = players[i].id == localId ? listenPort : players[i].listenPort;
				addresses[i] = players[i].address;
			}
			Send(link, JoinAccept, p.id, localId, ids, ports, addresses, info.masterServerSessionID, info.masterServerSessionKey,
				info.customParams, info.maxPlayersCount, migrationEnabled);
			link.SendPing();
			UpdateMaster();
			net.RaisePlayerJoined(this, p.id);
		}

		bool RemovePlayer(short id)
		{
			var p = FindPlayer(id);
			if (p == null) return false;
			players.Remove(p);
			info.playersCount = players.Count;
			return true;
		}

		void OnClosed(Link link)
		{
			if (isServer)
			{
				if (link.playerId < 0 || FindPlayer(link.playerId) == null || FindPlayer(link.playerId).link != link) return;
				PlayerGone(link.playerId, link.leaving ? SessionDestroyCause.QuitedSession : SessionDestroyCause.LostConnectionToSession);
			}
			else if (link == hostLink)
			{
				hostLink = null;
				if (!joined) Destroy(SessionDestroyCause.JoinSessionFailedTimeout, 0);
				else if (migrationEnabled) Migrate();
				else Destroy(hostQuit ? SessionDestroyCause.QuitedSession : SessionDestroyCause.LostServer, 0);
			}
		}

		/// On the server: a player left or was lost; the others are told.
		void PlayerGone(short id, SessionDestroyCause cause)
		{
			if (!RemovePlayer(id)) return;
			foreach (var p in players)
				if (p.link != null) Send(p.link, PlayerLeft, id, (int)cause);
			UpdateMaster();
			net.RaisePlayerDisconnected(this, id, cause);
		}

		/// The server is gone: the lowest remaining id becomes the server and the others reconnect to it.
		void Migrate()
		{
			short oldServer = serverId;
			RemovePlayer(oldServer);
			short newServer = localId;
			foreach (var p in players)
				if (p.id < newServer) newServer = p.id;
			if (newServer == localId)
			{
				isServer = true;
				serverId = localId;
				info.hostAddress = Networking.GetPrivateIP();
				info.hostPort = listenPort;
				awaitingRejoin.Clear();
				foreach (var p in players)
					if (p.id != localId) awaitingRejoin.Add(p.id);
				migrationStartMs = clock.ElapsedMilliseconds;
				net.RaiseHostMigrated(this, serverId);
				net.RaisePlayerDisconnected(this, oldServer, SessionDestroyCause.LostServer);
				return;
			}
			var target = FindPlayer(newServer);
			Link.Connect(target.address, target.listenPort, net.Post, link => {
				if (destroyed) { link.Close(); return; }
				link.playerId = newServer;
				link.Start(OnFrameThread, OnClosedThread);
				hostLink = link;
				Send(link, Rejoin, localId);
			}, () => { if (!destroyed) Destroy(SessionDestroyCause.LostServer, 0); });
		}

		/// Each frame: pings and round trip times, the join and migration time limits.
		internal void Tick()
		{
			long now = clock.ElapsedMilliseconds;
			if (!joined && now - joinStartMs > NetConfig.joinSessionTimeoutMs)
			{
				Destroy(SessionDestroyCause.JoinSessionFailedTimeout, 0);
				return;
			}
			if (migrationStartMs >= 0 && now - migrationStartMs > NetConfig.hostMigrationTimeoutMs)
			{
				migrationStartMs = -1;
				foreach (short id in awaitingRejoin.ToArray())
					PlayerGone(id, SessionDestroyCause.LostConnectionToSession);
				awaitingRejoin.Clear();
			}
			if (now - lastPingMs < NetConfig.sendPingIntervalMs) return;
			lastPingMs = now;
			if (!isServer)
			{
				if (hostLink != null && joined) hostLink.SendPing();
				return;
			}
			var ids = new short[players.Count];
			var rtts = new int[players.Count];
			for (int i = 0; i < players.Count; i++)
			{
				ids[i] = players[i].id;
				rtts[i] = players[i].link != null ? players[i].link.Rtt : 0;
			}
			foreach (var p in players)
			{
				if (p.link == null) continue;
				p.link.SendPing();
				Send(p.link, Rtts, ids, rtts);
			}
		}
	}
}
