// Stand-in for the game's servers: the master server (session list, chat rooms) and the game
// backend (scores, leaderboards, tournaments, clans, player name) with the cloud save and its
// sign-in, all on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers
{
	public static class ServersMain
	{
		public static int BackendPort { get; private set; }
		public static int MasterPort { get; private set; }
		public static int[] ChatPorts { get; private set; }

		static Backend backend;
		static Master master;
		static ChatRoom[] rooms;

		/// The GameConfig "MultiplayerServer" value that points the game at these ports.
		public static string MultiplayerServerConfig
		{
			get
			{
				string m = "127.0.0.1:" + MasterPort;
				string chat = "127.0.0.1:";
				for (int i = 0; i < rooms.Length; i++)
					chat += (i > 0 ? "," : "") + rooms[i].Port + "," + rooms[i].Name;
				return m + ";" + m + ";" + m + ";" + chat;
			}
		}

		/// basePort 0 picks every port free; else backend basePort, master +1, rooms +2...
		public static void Start(int basePort, string dataFolder, int roomsCount = 1, int maxClanMembers = 30)
		{
			Stop();
			Directory.CreateDirectory(dataFolder);
			master = new Master(basePort == 0 ? 0 : basePort + 1);
			rooms = new ChatRoom[roomsCount];
			ChatPorts = new int[roomsCount];
			for (int i = 0; i < roomsCount; i++)
			{
				rooms[i] = new ChatRoom(basePort == 0 ? 0 : basePort + 2 + i, i == 0 ? "Global" : "Room" + (i + 1));
				ChatPorts[i] = rooms[i].Port;
			}
			MasterPort = master.Port;
			BackendPort = basePort == 0 ? FreePort() : basePort;
			backend = new Backend(BackendPort, Path.Combine(dataFolder, "servers.json"), master, maxClanMembers);
		}

		public static void Stop()
		{
			if (backend != null) backend.Stop();
			if (master != null) master.Stop();
			if (rooms != null)
				foreach (var r in rooms) r.Stop();
			backend = null;
			master = null;
			rooms = null;
		}

		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static void Main(string[] args)
		{
			int port = 7780, roomsCount = 1, maxMembers = 30;
			string data = "servers-data";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--data": data = args[i + 1]; break;
					case "--rooms": roomsCount = int.Parse(args[i + 1]); break;
					case "--max-clan-members": maxMembers = int.Parse(args[i + 1]); break;
				}
			}
			Start(port, data, roomsCount, maxMembers);
			string chat = "";
			for (int i = 0; i < rooms.Length; i++)
				chat += (i > 0 ? "," : "") + rooms[i].Port + "," + rooms[i].Name;
			Console.WriteLine("Servers ready: backend http://127.0.0.1:" + BackendPort + "/ master 127.0.0.1:" + MasterPort + " chat 127.0.0.1:" + chat);
			Console.WriteLine("MultiplayerServer=" + MultiplayerServerConfig);
			var quit = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
			quit.WaitOne();
			Stop();
		}
	}
}
