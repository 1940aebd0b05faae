// Stand-in for the master server and the chat rooms the HomeNet library talks to: one text line per
// message, TAB-separated percent-encoded fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
	/// A TCP listener on 127.0.0.1 handing each line of each connection to a handler on its thread.
	public abstract class LineServer
	{
		public int Port { get; private set; }
		TcpListener listener;
		readonly List<LineClient> clients = new List<LineClient>();
		volatile bool stopped;

		protected LineServer(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(AcceptLoop) { IsBackground = true }.Start();
		}

		void AcceptLoop()
		{
			while (!stopped)
			{
				TcpClient tcp;
				try { tcp = listener.AcceptTcpClient(); }
				catch { return; }
				var c = new LineClient(tcp);
				lock (clients) clients.Add(c);
				new Thread(() => ReadLoop(c)) { IsBackground = true }.Start();
			}
		}

		void ReadLoop(LineClient c)
		{
			try
			{
				string line;
				while ((line = c.reader.ReadLine()) != null)
				{
					if (line.Length == 0) continue;
					string[] parts = line.Split('\t');
					for (int i = 0; i < parts.Length; i++)
						parts[i] = Uri.UnescapeDataString(parts[i]);
					try { OnLine(c, parts); }
					catch (Exception e) { c.Send("ERROR", e.Message); }
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			lock (clients) clients.Remove(c);
			c.Close();
			OnClosed(c);
		}

		protected abstract void OnLine(LineClient c, string[] f);
		protected abstract void OnClosed(LineClient c);

		public void Stop()
		{
			stopped = true;
			listener.Stop();
			LineClient[] all;
			lock (clients) all = clients.ToArray();
			foreach (var c in all) c.Close();
		}
	}

	public class LineClient
	{
		readonly TcpClient tcp;
		readonly StreamWriter writer;
		public readonly StreamReader reader;
		public readonly string address;
		public object tag;

		public LineClient(TcpClient tcp)
		{
			this.tcp = tcp;
			var s = tcp.GetStream();
			reader = new StreamReader(s, new UTF8Encoding(false));
			writer = new StreamWriter(s, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
			address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString();
		}

		public void Send(params object[] fields)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < fields.Length; i++)
			{
				if (i > 0) sb.Append('\t');
				sb.Append(Uri.EscapeDataString(Convert.ToString(fields[i], System.Globalization.CultureInfo.InvariantCulture)));
			}
			try { lock (writer) writer.WriteLine(sb.ToString()); }
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}

		public void Close()
		{
			try { tcp.Close(); } catch { }
		}
	}

	/// The session list: sessions registered by hosts, listed to searching games.
	public class Master : LineServer
	{
		class Session
		{
			public uint id, key;
			public long gameID;
			public int version, hostPort, players, maxPlayers;
			public string hostAddress;
			public bool open;
			public string[] customParams;
			public LineClient owner;
		}

		readonly List<Session> sessions = new List<Session>();
		readonly Dictionary<uint, uint> issued = new Dictionary<uint, uint>();	// every id/key pair given out
		readonly Dictionary<long, int> newestVersion = new Dictionary<long, int>();
		uint nextId = 1;
		readonly Random random = new Random();

		public Master(int port) : base(port) { }

		/// True if the master gave out this session id with this key (the backend checks scores with it).
		public bool IsIssued(uint id, uint key)
		{
			lock (sessions) return id != 0 && issued.TryGetValue(id, out uint k) && k == key;
		}

		void NewId(Session s)
		{
			s.id = nextId++;
			s.key = (uint)random.Next(1, int.MaxValue);
			issued[s.id] = s.key;
		}

		Session Find(LineClient c, string id, string key)
		{
			foreach (var s in sessions)
				if (s.owner == c && s.id.ToString() == id && s.key.ToString() == key)
					return s;
			return null;
		}

		static string[] Rest(string[] f, int from)
		{
			var r = new string[Math.Max(0, f.Length - from)];
			Array.Copy(f, from, r, 0, r.Length);
			return r;
		}

		protected override void OnLine(LineClient c, string[] f)
		{
			lock (sessions)
			{
				switch (f[0])
				{
					case "IP":
						c.Send("IP", c.address);
						break;
					case "REGISTER":
					{
						var s = new Session {
							gameID = long.Parse(f[1]), version = int.Parse(f[2]),
							hostAddress = f[3].Length > 0 ? f[3] : c.address, hostPort = int.Parse(f[4]),
							players = int.Parse(f[5]), maxPlayers = int.Parse(f[6]), open = f[7] == "1",
							customParams = Rest(f, 8), owner = c };
						NewId(s);
						sessions.Add(s);
						int masked = s.version & ~16384;
						if (!newestVersion.TryGetValue(s.gameID, out int v) || masked > v)
							newestVersion[s.gameID] = masked;
						c.Send("REGISTERED", s.id, s.key);
						break;
					}
					case "UPDATE":
					{
						var s = Find(c, f[1], f[2]);
						if (s == null) break;
						s.players = int.Parse(f[3]);
						s.maxPlayers = int.Parse(f[4]);
						s.open = f[5] == "1";
						s.customParams = Rest(f, 6);
						break;
					}
					case "NEWID":
					{
						var s = Find(c, f[1], f[2]);
						if (s == null) { c.Send("ERROR", "no such session"); break; }
						NewId(s);
						c.Send("REGISTERED", s.id, s.key);
						break;
					}
					case "REMOVE":
					{
						var s = Find(c, f[1], f[2]);
						if (s != null) sessions.Remove(s);
						break;
					}
					case "LIST":
					{
						long gameID = long.Parse(f[1]);
						int version = int.Parse(f[2]), offset = int.Parse(f[3]), count = int.Parse(f[4]);
						int matched = 0, sent = 0;
						foreach (var s in sessions)
						{
							if (s.gameID != gameID || s.version != version || !s.open)
								continue;
							if (matched++ < offset)
								continue;
							if (sent >= count)
								continue;
							sent++;
							var fields = new List<object> { "SESSION", s.id, s.hostAddress, s.hostPort, s.players, s.maxPlayers };
							fields.AddRange(s.customParams);
							c.Send(fields.ToArray());
						}
						int diff = newestVersion.TryGetValue(gameID, out int newest) ? newest - (version & ~16384) : 0;
						c.Send("END", matched > offset + sent ? 1 : 0, diff);
						break;
					}
					default:
						c.Send("ERROR", "unknown command " + f[0]);
						break;
				}
			}
		}

		protected override void OnClosed(LineClient c)
		{
			lock (sessions) sessions.RemoveAll(s => s.owner == c);
		}
	}

	/// One chat room: players join with their account id and name, and every line said goes to all.
	public class ChatRoom : LineServer
	{
		class Member { public string accountId = "0", name = ""; public bool joined; }

		public readonly string Name;
		readonly List<LineClient> members = new List<LineClient>();

		public ChatRoom(int port, string name) : base(port) { Name = name; }

		protected override void OnLine(LineClient c, string[] f)
		{
			lock (members)
			{
				var m = c.tag as Member ?? (Member)(c.tag = new Member());
				if (f[0] == "JOIN" && !m.joined)
				{
					m.joined = true;
					m.accountId = f[1];
					m.name = f[2];
					members.Add(c);
					foreach (var o in members) o.Send("COUNT", members.Count);
				}
				else if (f[0] == "SAY" && m.joined)
				{
					foreach (var o in members) o.Send("TEXT", m.accountId, m.name, f[1]);
				}
			}
		}

		protected override void OnClosed(LineClient c)
		{
			lock (members)
			{
				if (members.Remove(c))
					foreach (var o in members) o.Send("COUNT", members.Count);
			}
		}
	}
}
