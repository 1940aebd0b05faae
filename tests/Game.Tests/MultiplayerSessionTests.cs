using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using UnityEngine;
using Xunit;

public class MultiplayerSessionTests
{
	/// <summary>
	/// One player creates a session in its lobby; the other, a second copy of the game in this
	/// process, finds it in the master's list and joins it over loopback; both list the two players.
	/// </summary>
	[Fact]
	public void SessionCreatedInOneLobbyIsJoinedFromAnother()
	{
		string folder = Directory.CreateTempSubdirectory("multiplayer").FullName;
		Servers.ServersMain.Start(0, Path.Combine(folder, "servers"));
		OtherGame other = new OtherGame();
		try
		{
			Lobby.Enter("Alice", 1, Path.Combine(folder, "a"), Servers.ServersMain.MultiplayerServerConfig, Servers.ServersMain.BackendPort);
			other.Call("Enter", "Bobby", 2u, Path.Combine(folder, "b"), Servers.ServersMain.MultiplayerServerConfig, Servers.ServersMain.BackendPort);
			Lobby.CreateSession();
			WaitFor(other, () => Lobby.Registered());
			other.Call("ListSessions");
			WaitFor(other, () => (bool)other.Call("Listed"));
			other.Call("JoinFirst");
			WaitFor(other, () => Lobby.Players() == "Alice,Bobby" && (string)other.Call("Players") == "Alice,Bobby");
			Assert.Equal("Alice,Bobby", Lobby.Players());
			Assert.Equal("Alice,Bobby", (string)other.Call("Players"));
		}
		finally
		{
			other.Call("Quit");
			Lobby.Quit();
			other.Unload();
			Servers.ServersMain.Stop();
		}
	}

	/// <summary>
	/// Runs frames of both games until done, for at most 5 seconds (the sockets run in real time).
	/// </summary>
	internal static void WaitFor(OtherGame other, Func<bool> done)
	{
		Stopwatch time = Stopwatch.StartNew();
		while (!done() && time.ElapsedMilliseconds < 5000)
		{
			Lobby.Frame();
			if (other != null)
				other.Call("Frame");
			Thread.Sleep(5);
		}
	}

	/// <summary>
	/// The game's own assemblies loaded once more, with statics of their own.
	/// </summary>
	public class OtherGame : AssemblyLoadContext
	{
		public OtherGame() : base(true) { }

		protected override Assembly Load(AssemblyName name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			bool own = name.Name == "Game" || name.Name == "UnityEngine" || name.Name == "Stubs" || name.Name == "Host" || name.Name == "Game.Tests";
			return own && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
		}

		/// <summary>
		/// Calls a public static method of a class of this test assembly (Lobby by default) in the other game.
		/// </summary>
		public object Call(string method, params object[] args)
		{
			return CallOn(typeof(Lobby), method, args);
		}

		public object CallOn(Type type, string method, params object[] args)
		{
			Assembly tests = LoadFromAssemblyPath(type.Assembly.Location);
			return tests.GetType(type.FullName).GetMethod(method).Invoke(null, args);
		}
	}

	/// <summary>
	/// One player's side, called directly for this game and through OtherGame for the other.
	/// </summary>
	public static class Lobby
	{
		static MultiplayerSession session;

		/// <summary>
		/// A fresh game whose settings point at the servers' stand-in of the test.
		/// </summary>
		public static void Start(string folder, string multiplayerServer, int backendPort)
		{
			EngineHost.Reset();
			EngineHost.dataFolder = folder;
			EngineHost.log = line => { };
			TestKit.SetConfig("MultiplayerServer", multiplayerServer);
			TestKit.SetConfig("MultiplayerWWWServer", "http://127.0.0.1:" + backendPort + "/");
			TestKit.SetConfig("CloudSaveServer", "http://127.0.0.1:" + backendPort + "/");
		}

		/// <summary>
		/// A signed-in player enters the lobby; its Start sets HomeNet up from the game's config.
		/// </summary>
		public static void Enter(string name, uint accountId, string folder, string multiplayerServer, int backendPort)
		{
			Start(folder, multiplayerServer, backendPort);
			CloudSave_UserSession.logged_account_id = accountId;
			CloudSave_UserSession.logged_player_name = name;
			session = new GameObject("MultiplayerSession").AddComponent(typeof(MultiplayerSession)) as MultiplayerSession;
			EngineHost.Frame();
		}

		public static void CreateSession()
		{
			session.OnCreateSessionFromStartScreen();
			MultiplayerGameConfig config = new MultiplayerGameConfig();
			config.localPlayerName = CloudSave_UserSession.logged_player_name;
			config.playersCount = 2;
			session.StartGame(config);
		}

		public static bool Registered() { return MultiplayerSession.instance.GetNetSession().GetSessionInfo().masterServerSessionID != 0; }
		public static void ListSessions() { session.OnJoinSessionFromStartScreen(); }
		public static bool Listed() { return !MultiplayerSession.instance.IsGettingHostsFromMaster() && MultiplayerSession.instance.GetListHostsFromMaster().Count > 0; }
		public static void JoinFirst() { session.OnSelectedManualHost(session.GetListHostsFromMaster()[0].localUID); }
		public static void Frame() { EngineHost.Frame(); }

		public static void Quit()
		{
			EngineHost.Reset();
			CloudSave_UserSession.logged_account_id = 0;
			CloudSave_UserSession.logged_player_name = string.Empty;
		}

		/// <summary>
		/// The session's players as the game lists them, e.g. "Alice,Bobby".
		/// </summary>
		public static string Players()
		{
			if (!MultiplayerGame.instance)
				return string.Empty;
			string names = string.Empty;
			foreach (MultiplayerPlayer p in MultiplayerGame.instance.GetPlayers())
				names += (names.Length > 0 ? "," : string.Empty) + p.name;
			return names;
		}
	}
}
