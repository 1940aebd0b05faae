using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Two players' games (this one and a second copy of the game in this process) with the
/// servers' stand-in on free ports, each driven by the host's typed commands.
/// </summary>
public class MultiplayerTests
{
	/// <summary>
	/// The rules screen shows the config's rules; Alice creates a session on the map she
	/// picked; Bobby finds it in the list and joins; both list the two players in two teams; the
	/// start waits for every player to be ready; then both games load the same map with the same seed
	/// and show Alice's flag in her colours.
	/// </summary>
	[Fact]
	public void LobbyCreateListJoinReadyAndStart()
	{
		using (Two two = new Two())
		{
			two.A("click GameRules");
			Assert.Contains("count once in 60 minutes", Side.Text("GameRulesScreen/Info").Replace("\n", " "));
			two.A("click Back", "click CreateSession", "click MapNext", "click Start");
			two.Wait(() => Side.Registered());
			two.B("click JoinSession");
			two.Wait(() => (bool)two.InB("Active", "Session(Clone)"));
			Assert.StartsWith("Host: Alice - Humans", (string)two.InB("Text", "Session(Clone)/Info1"));
			Assert.Contains("Hayton", (string)two.InB("Text", "Session(Clone)/Info2"));
			two.B("click Session(Clone)");
			two.Wait(() => (string)two.InB("Players") == Side.Players() && Side.Text("LaunchSessionScreen/Player1") != "");
			Assert.Equal("Alice:TeamA,Bobby:TeamB", Side.Players());
			Assert.Equal("Alice:TeamA,Bobby:TeamB", (string)two.InB("Players"));
			Assert.Equal("Bobby - Humans", (string)two.InB("Text", "LaunchSessionScreen/Player1"));

			two.A("click Ready", "click Start");
			two.Wait(() => false, 0.5f);
			Assert.Equal("Multiplayer", Application.loadedLevelName);
			two.B("click Ready");
			two.Wait(() => Side.AllReady());
			two.A("click Start");
			two.Wait(() => Side.Started() && (bool)two.InB("Started"));
			Assert.Equal("N_Hayton2", Application.loadedLevelName);
			Assert.Equal("N_Hayton2", (string)two.InB("Level"));
			Assert.Equal(Side.Rand(), (int)two.InB("Rand"));
			Assert.Equal(Side.Flag((int)eParty.netPlayer1), (string)two.InB("Flag", (int)eParty.netPlayer1));
		}
	}

	/// <summary>
	/// In a capture-the-flag match Alice's crossbowmen shoot, her hero takes Bobby's flag and
	/// she writes to Bobby; he sees it all in his game, answers and ends his turn with the flag still
	/// held, a whole round: Alice wins and Bobby loses in both games, each reads the other's chat;
	/// her list of the match's players shows him; both ask for revenge and the match starts again
	/// on the same map, and Alice's win of it counts as a second game.
	/// </summary>
	[Fact]
	public void MatchToVictoryAndDefeatWithChatBothWaysThenRevenge()
	{
		using (Two two = new Two())
		{
			two.Match();
			two.A("hex 2 2", "hex 1 7", "hex 1 7", "wait 5", "hex 3 2", "hex 3 6", "hex 3 6", "wait 3",
				"click Chat", "type hello Bobby", "key Return", "click CloseChat", "click EndTurn");
			two.Wait(() => (bool)two.InB("LocalTurn"));
			Assert.Equal(Side.Units(), (string)two.InB("Units"));
			Assert.Contains("Hero netPlayer1 3;6", Side.Units());
			Assert.DoesNotContain("Crossbowmen netPlayer4 1;7 480", Side.Units());
			Assert.Equal("Alice: hello Bobby", (string)two.InB("Text", "UI/Multiplayer/Message"));

			two.B("click Chat", "type hi Alice", "key Return", "click CloseChat", "click EndTurn");
			two.Wait(() => Side.Text("FinishWindow/Title") != "" && (string)two.InB("Text", "FinishWindow/Title") != "");
			Assert.Equal(Trl.Get("tVictoryMsg"), Side.Text("FinishWindow/Title"));
			Assert.Equal(Trl.Get("tDefeatMsg"), (string)two.InB("Text", "FinishWindow/Title"));
			Assert.Equal("Alice: hello Bobby,Bobby: hi Alice", Side.Chat());
			Assert.Equal(Side.Chat(), (string)two.InB("Chat"));
			two.A("click Players");
			Assert.Equal("Bobby", Side.Text("PlayersWindow/Player0"));
			two.A("click PlayersClose");
			Assert.True(Side.Active("FinishWindow"));

			two.A("click Revenge");
			two.B("click Revenge");
			two.Wait(() => Side.Started() && (bool)two.InB("Started") && Side.Text("FinishWindow/Title") == "");
			Assert.Contains("Hero netPlayer1 3;2", Side.Units());
			Assert.Equal(Side.Units(), (string)two.InB("Units"));

			// the revenge's win counts on its own (a new session id from the master)
			two.WinAndShowScore();
			Assert.Equal("2", Side.Text("PlayerScoreScreen/Games0"));
		}
	}

	/// <summary>
	/// What one game does reaches the other: a shield scroll on the hero, the chest opened
	/// by him, a squad brought in through the teleport, the gate taken by a squad standing in front
	/// of it; and in the other turn a heal of the healers.
	/// </summary>
	[Fact]
	public void ScrollChestTeleportGateAndHealReachTheOtherGame()
	{
		using (Two two = new Two())
		{
			Player.GetScrolls().AddScroll(eScroll.shield_50, 1);
			two.Match();
			two.A("hex 3 2", "hex 5 3", "hex 5 3", "wait 3", "click ChestCloseMulti",
				"click Teleport_netPlayer1", "click UnitSlot(Clone)", "click TeleportYes",
				"hex 4 2", "hex 4 5", "hex 4 5", "wait 3", "hex 2 2", "hex 1 7", "hex 1 7", "wait 5",
				"hex 5 3", "click ScrollsOpen", "click ScrollIcon(Clone)", "hex 5 3", "wait 2", "click EndTurn");
			two.Wait(() => (bool)two.InB("LocalTurn"));
			two.B("wait 1");
			Assert.True((bool)two.InB("HasScroll", 5, 3, (int)eScroll.shield_50));
			Assert.False((bool)two.InB("Active", "Chest"));
			Assert.Equal(Side.Units(), (string)two.InB("Units"));
			Assert.Contains("Militia netPlayer1 5;1", Side.Units());
			Assert.Equal("netPlayer1", (string)two.InB("Gate"));

			float hp = Side.HP(1, 7);
			two.B("hex 2 8", "hex 1 7", "hex 1 7", "wait 5", "click EndTurn");
			two.Wait(() => MultiplayerMission.IsCurrentTurnOfLocalPlayer());
			two.A("wait 1");
			Assert.Equal((string)two.InB("Units"), Side.Units());
			Assert.True(Side.HP(1, 7) > hp);
			Assert.Equal("netPlayer1", Side.Gate());
		}
	}

	/// <summary>
	/// The turn passes to the other player when its time runs out; a player who leaves the
	/// match loses it, a point off his score, and the other wins it.
	/// </summary>
	[Fact]
	public void TimeLimitEndsTheTurnAndALeavingPlayerLoses()
	{
		using (Two two = new Two())
		{
			two.Match();
			two.A("wait 150");
			Assert.True(MultiplayerMission.IsCurrentTurnOfLocalPlayer());
			two.A("wait 15");
			two.Wait(() => (bool)two.InB("LocalTurn"));
			Assert.False(MultiplayerMission.IsCurrentTurnOfLocalPlayer());

			two.B("click Exit", "click ExitYes", "wait 2");
			Assert.Equal("Base_human", (string)two.InB("Level"));
			two.Wait(() => Side.Text("UI/Multiplayer/Message") != "");
			Assert.Equal(Trl.GetFormat("tNetPlayerLeftInGame", "Bobby"), Side.Text("UI/Multiplayer/Message"));
			two.Wait(() => Side.Text("FinishWindow/Title") != "");
			Assert.Equal(Trl.Get("tVictoryMsg"), Side.Text("FinishWindow/Title"));
			two.B("click Multiplayer", "wait 1", "click PlayerScore");
			two.Wait(() => (string)two.InB("Text", "PlayerScoreScreen/Points0") != "");
			Assert.Equal("-1", (string)two.InB("Text", "PlayerScoreScreen/Points0"));
		}
	}

	/// <summary>
	/// The fair play rating: a started match costs a point and a finished one gives two back,
	/// within the config's bounds; at the low limit the lobby matches the player only with such
	/// players (another protocol version on the master) and raises the rating a point for each
	/// RaiseLowLimitTimeMin minutes since it last changed, up to one above the limit.
	/// </summary>
	[Fact]
	public void FairnessRatingRules()
	{
		TestKit.NewProfile();
		Player.UpdateFairnessRatingOnStartMultiplayerGame();
		Player.UpdateFairnessRatingOnEndMultiplayerGame(false);
		Assert.Equal(1, Player.netFairnessRatingVal);
		for (int i = 0; i < 20; i++)
			Player.UpdateFairnessRatingOnStartMultiplayerGame();
		Assert.Equal(-10, Player.netFairnessRatingVal);

		Application.LoadLevel(LoadingLevel.levelMultiplayer);
		EngineHost.Frame();
		Assert.NotEqual(0, HomeNet.NetConfig.gameProtocolVersion & 16384);
		Player.netFairnessRatingUpdateTime = DateTime.Now.AddMinutes(-95);
		Application.LoadLevel(LoadingLevel.levelMultiplayer);
		EngineHost.Frame();
		Assert.Equal(-7, Player.netFairnessRatingVal);
		Player.netFairnessRatingUpdateTime = DateTime.Now.AddMinutes(-1000);
		Application.LoadLevel(LoadingLevel.levelMultiplayer);
		EngineHost.Frame();
		Assert.Equal(-2, Player.netFairnessRatingVal);
		Assert.Equal(0, HomeNet.NetConfig.gameProtocolVersion & 16384);
	}

	/// <summary>
	/// Quick play: with no session on the master Alice's quick play creates one; Bobby's
	/// quick play with the same settings finds and joins it, and the full session starts by itself.
	/// </summary>
	[Fact]
	public void QuickPlayJoinsAMatchingSessionAndStartsWhenFull()
	{
		using (Two two = new Two())
		{
			two.A("click QuickPlay", "click Start");
			two.Wait(() => Side.Registered());
			Assert.True(Side.Active("WaitForQuickStartScreen"));
			two.B("click QuickPlay", "click Start");
			two.Wait(() => Side.Started() && (bool)two.InB("Started"));
			Assert.Equal("Alice:TeamA,Bobby:TeamB", (string)two.InB("Players"));
			Assert.Equal("N_EnaloneCastle", (string)two.InB("Level"));
		}
	}

	/// <summary>
	/// Quick play: Bobby's quick play finds no session like his, as Alice's is on another
	/// map; his wait screen offers hers as one with other settings.
	/// </summary>
	[Fact]
	public void QuickPlayOffersASessionWithOtherSettingsAsNotMatching()
	{
		using (Two two = new Two())
		{
			two.A("click CreateSession", "click MapNext", "click Start");
			two.Wait(() => Side.Registered());
			two.B("click QuickPlay", "click Start");
			two.Wait(() => ((string)two.InB("Text", "WaitForQuickStartScreen/Session")).Contains("\n\n"));
			Assert.Equal("Capture the flag * Hayton * 1 vs 1", (string)two.InB("Text", "WaitForQuickStartScreen/OtherSession0/Text"));
			Assert.EndsWith(Trl.Get("tNetInfoOtherSessionOnMasterNotMatching"), (string)two.InB("Text", "WaitForQuickStartScreen/Session"));
		}
	}

	/// <summary>
	/// Kick and ban, and reset banned players: in a reserved game Alice removes
	/// Bobby and bans him; he is told, and her session is no longer offered to him. Her settings
	/// then offer to reset the banned players, which empties the list.
	/// </summary>
	[Fact]
	public void HostKicksAndBansAPlayerThenResetsTheBans()
	{
		using (Two two = new Two())
		{
			two.A("click CreateSession", "click ReservedGameNext", "click Start");
			two.Wait(() => Side.Registered());
			two.B("click JoinSession");
			two.Wait(() => (bool)two.InB("Active", "Session(Clone)"));
			two.B("click Session(Clone)");
			two.Wait(() => Side.Active("Kick1") && (bool)two.InB("Active", "LaunchSessionScreen"));
			two.A("click Kick1", "click Ban", "click Confirm");
			two.Wait(() => (bool)two.InB("Active", "InfoScreen") && Side.Players() == "Alice:TeamA");
			Assert.Equal(Trl.Get("tNetRemovedFromSessionByHost"), (string)two.InB("Text", "InfoScreen/Info"));
			// The ban reaches the master on Alice's own link, not the one that told Bobby: he asks
			// for the list after half a second, as a player would, not in the same millisecond.
			Thread.Sleep(500);
			two.B("click Back", "click JoinSession");
			two.Wait(() => (bool)two.InB("Active", "NoSession"));
			Assert.False((bool)two.InB("Active", "Session(Clone)"));

			two.A("click Back", "click Settings");
			Assert.True(Side.Active("ResetBanned"));
			two.A("click ResetBanned");
			Assert.False(Side.Active("ResetBanned"));
			Assert.Null(Player.netBannedPlayersIDs);
		}
	}

	/// <summary>
	/// Both players open the global chat; each sees the two of them in the room and the
	/// lines both wrote, in order.
	/// </summary>
	[Fact]
	public void GlobalChatBetweenTwoPlayers()
	{
		using (Two two = new Two())
		{
			two.A("click GlobalChat");
			two.B("click GlobalChat");
			two.Wait(() => Side.Text("GlobalChatWindow/PlayersCount") == Trl.GetFormat("tNetPlayersOnChatCountFormat", "2"));
			two.A("type hello all", "key Return");
			two.Wait(() => (string)two.InB("Text", "GlobalChatWindow/Line0") != "");
			two.B("type hi Alice", "key Return");
			two.Wait(() => Side.Text("GlobalChatWindow/Line1") != "");
			Assert.Equal("Alice: hello all", Side.Text("GlobalChatWindow/Line0"));
			Assert.Equal("Bobby: hi Alice", Side.Text("GlobalChatWindow/Line1"));
			Assert.Equal("Bobby: hi Alice", (string)two.InB("Text", "GlobalChatWindow/Line1"));
			two.A("click Close");
			Assert.True(Side.Active("StartScreen"));
		}
	}

	/// <summary>
	/// After Alice won a match against Bobby, her score screen counts the game and its
	/// point, the all-time leaderboard puts her first, and the tournament of the month lists her.
	/// </summary>
	[Fact]
	public void ScoreLeaderboardAndTournamentAfterAMatch()
	{
		using (Two two = new Two())
		{
			two.Match();
			two.WinAndShowScore();
			Assert.Equal("1", Side.Text("PlayerScoreScreen/Games0"));
			Assert.Equal("1", Side.Text("PlayerScoreScreen/Points0"));
			Assert.Equal("1", Side.Text("PlayerScoreScreen/Points1"));
			two.A("click Back", "click Leaderboards");
			two.Wait(() => Side.Text("LeaderboardsScreen/Name1") != "");
			Assert.Equal("Alice", Side.Text("LeaderboardsScreen/Name0"));
			Assert.Equal("1", Side.Text("LeaderboardsScreen/Points0"));
			Assert.Equal("Bobby", Side.Text("LeaderboardsScreen/Name1"));
			two.A("click Back", "click Tournaments");
			two.Wait(() => Side.Text("TournamentsScreen/Name0") != "");
			Assert.Equal("Alice", Side.Text("TournamentsScreen/Name0"));
			Assert.Equal("1", Side.Text("TournamentsScreen/Points0"));
		}
	}

	/// <summary>
	/// Alice founds a clan for its price in gold; her name carries its tag in the session
	/// Bobby lists; she changes the clan's name from its main screen.
	/// </summary>
	[Fact]
	public void ClanCreatedAndChanged()
	{
		using (Two two = new Two())
		{
			two.FoundClan();
			Assert.Equal(Trl.Get("tNetClanCreatedInfo"), Side.Text("MessageBox/Text"));
			Assert.Equal(500, Player.GetGold());
			two.A("click Close");
			two.Wait(() => Side.Active("ClanSetup"));
			two.A("click ClanSetup");
			two.Wait(() => Side.Text("ClanSetupScreen/Name") == "Alpha Wolves");
			Assert.Equal("[ABC]", Side.Text("ClanSetupScreen/TagValue"));
			two.A("click Name", "key Backspace", "key Backspace", "key Backspace", "key Backspace", "key Backspace", "type Lions", "click Setup");
			two.Wait(() => Side.Active("MessageBox"));
			Assert.Equal(Trl.Get("tNetWWWRequestResultGenericOK"), Side.Text("MessageBox/Text"));

			two.A("click Close", "click Back", "click Back", "click CreateSession", "click Start");
			two.Wait(() => Side.Registered());
			two.B("click JoinSession");
			two.Wait(() => (bool)two.InB("Active", "Session(Clone)"));
			Assert.StartsWith("Host: Alice[ABC]", (string)two.InB("Text", "Session(Clone)/Info1"));
		}
	}

	/// <summary>
	/// Alice invites Bobby to her clan by his name; he accepts the invitation and both see
	/// the two of them as its members; he leaves it and she is its only member again.
	/// </summary>
	[Fact]
	public void ClanInviteAcceptedThenMemberLeaves()
	{
		using (Two two = new Two())
		{
			two.FoundClan();
			two.A("click Close");
			two.Wait(() => Side.Active("Invite"));
			two.A("click InviteName", "type Bobby", "click Invite");
			two.Wait(() => Side.Active("MessageBox"));
			Assert.Equal(Trl.Get("tNetClanInviteSent"), Side.Text("MessageBox/Text"));
			two.B("click Clan");
			two.Wait(() => (bool)two.InB("Active", "MessageBox"));
			Assert.Equal(Trl.GetFormat("tNetClanInvitation", "[ABC] Alpha Wolves"), (string)two.InB("Text", "MessageBox/Text"));
			two.B("click Yes");
			two.Wait(() => (string)two.InB("Text", "ClanMainScreen/Members") != "");
			Assert.Equal("Alice\nBobby", (string)two.InB("Text", "ClanMainScreen/Members"));
			two.A("click Close", "click Back", "click Clan");
			two.Wait(() => Side.Text("ClanMainScreen/Members") != "");
			Assert.Equal("Alice\nBobby", Side.Text("ClanMainScreen/Members"));

			two.B("click Leave", "click Yes");
			two.Wait(() => (bool)two.InB("Active", "StartScreen"));
			two.A("click Back", "click Clan");
			two.Wait(() => Side.Text("ClanMainScreen/Members") != "");
			Assert.Equal("Alice", Side.Text("ClanMainScreen/Members"));
		}
	}

	/// <summary>
	/// Bobby can't take the name Alice has; he keeps his own. The score screen shows the
	/// fair play rating, which a started match lowers.
	/// </summary>
	[Fact]
	public void PlayerNameAndFairnessRating()
	{
		using (Two two = new Two())
		{
			two.B("click Settings", "click PlayerName", "key Backspace", "key Backspace", "key Backspace", "key Backspace", "key Backspace", "type Alice", "click ChangeName");
			two.Wait(() => (bool)two.InB("Active", "InfoScreen"));
			Assert.Equal(Trl.Get("tNetPlayerNameAlreadyUsed"), (string)two.InB("Text", "InfoScreen/Info"));
			two.B("click Back", "click Back");
			Assert.Equal("Bobby", (string)two.InB("Name"));

			two.A("click PlayerScore");
			Assert.Equal(Trl.Get("tNetFairPlayRatingValue") + " 0", Side.Text("PlayerScoreScreen/FairnessRating"));
			two.A("click Back");
			two.Match();
			Assert.Equal(-1, Player.netFairnessRatingVal);
		}
	}

	/// <summary>
	/// A speed hack in Alice's game, while she waits alone in her session, and gold changed
	/// in memory in Bobby's game are each reported to the other player of the match, whose game
	/// marks the cheater and says so.
	/// </summary>
	[Fact]
	public void CheatsAreReportedToTheOtherPlayer()
	{
		using (Two two = new Two())
		{
			two.A("click CreateSession", "click Start");
			EngineHost.speedHack = 3;
			two.A("wait 6");
			EngineHost.speedHack = 1;
			two.Match(true);
			two.Wait(() => (string)two.InB("Cheating") == "Alice");
			Assert.Equal("Alice", (string)two.InB("Cheating"));
			Assert.Equal(Trl.GetFormat("tMultiOtherPlayerIsCheating", "Alice"), ((string)two.InB("Text", "MessageBox/Text")).Replace("\n", " "));

			two.InB("ChangeGoldInMemory");
			two.Wait(() => Side.Cheating() == "Alice,Bobby");
			Assert.Equal("Alice,Bobby", Side.Cheating());
			Assert.Equal(Trl.GetFormat("tMultiOtherPlayerIsCheating", "Bobby"), Side.Text("MessageBox/Text").Replace("\n", " "));
		}
	}

	/// <summary>
	/// Two players in this process, each in the lobby under its name, with the servers' stand-in.
	/// </summary>
	public sealed class Two : IDisposable
	{
		readonly MultiplayerSessionTests.OtherGame other = new MultiplayerSessionTests.OtherGame();

		public Two(string nameA = "Alice", string nameB = "Bobby")
		{
			string folder = Directory.CreateTempSubdirectory("multiplayer").FullName;
			Servers.ServersMain.Start(0, Path.Combine(folder, "servers"));
			Side.Enter(Path.Combine(folder, "a"), Servers.ServersMain.MultiplayerServerConfig, Servers.ServersMain.BackendPort, nameA);
			InB("Enter", Path.Combine(folder, "b"), Servers.ServersMain.MultiplayerServerConfig, Servers.ServersMain.BackendPort, nameB);
			Wait(() => Side.Active("StartScreen") && (bool)InB("Active", "StartScreen"));
		}

		/// <summary>
		/// Alice creates a session (capture the flag), unless she has, Bobby joins it, both are ready
		/// and the match starts: Alice's turn.
		/// </summary>
		public void Match(bool created = false)
		{
			if (!created)
				A("click CreateSession", "click Start");
			Wait(() => Side.Registered());
			B("click JoinSession");
			Wait(() => (bool)InB("Active", "Session(Clone)"));
			B("click Session(Clone)");
			Wait(() => (string)InB("Players") == Side.Players() && Side.Text("LaunchSessionScreen/Player1") != "");
			B("click Ready");
			A("click Ready");
			Wait(() => Side.AllReady());
			A("click Start");
			Wait(() => Side.Started() && (bool)InB("Started") && MultiplayerMission.IsCurrentTurnOfLocalPlayer());
		}

		/// <summary>
		/// Alice's hero takes Bobby's flag and holds it while Bobby ends his turn: she wins; back in
		/// the lobby she opens her score screen.
		/// </summary>
		public void WinAndShowScore()
		{
			A("hex 3 2", "hex 3 6", "hex 3 6", "wait 3", "click EndTurn");
			Wait(() => (bool)InB("LocalTurn"));
			B("click EndTurn");
			Wait(() => Side.Text("FinishWindow/Title") != "");
			A("click BackToBase", "wait 2", "click Multiplayer", "wait 1", "click PlayerScore");
			Wait(() => Side.Text("PlayerScoreScreen/Games0") != "");
		}

		/// <summary>Alice, given the gold, founds the clan [ABC] Alpha Wolves; a message box answers.</summary>
		public void FoundClan()
		{
			Player.AddGold(1500);
			A("click Clan", "click Tag", "type ABC", "click Name", "type Alpha Wolves", "click Setup");
			Wait(() => Side.Active("MessageBox"));
		}

		public void A(params string[] lines) { Side.Host(lines); }
		public void B(params string[] lines) { InB("Host", (object)lines); }
		public object InB(string method, params object[] args) { return other.CallOn(typeof(Side), method, args); }

		/// <summary>
		/// Runs frames of both games until done, or for at most the given seconds of real time (the
		/// sockets run in real time).
		/// </summary>
		public void Wait(Func<bool> done, float seconds = 5)
		{
			Stopwatch time = Stopwatch.StartNew();
			while (!done() && time.ElapsedMilliseconds < seconds * 1000)
			{
				EngineHost.Frame();
				InB("Frame");
				Thread.Sleep(2);
			}
		}

		public void Dispose()
		{
			InB("Quit");
			Side.Quit();
			other.Unload();
			Servers.ServersMain.Stop();
		}
	}

	/// <summary>
	/// One player's game: started and driven through the host (Scenes, Program.Run), queried by
	/// plain values so the other copy of the game can answer too.
	/// </summary>
	public static class Side
	{
		/// <summary>
		/// Signs in from the main menu, enters the lobby from the base and takes the player name.
		/// </summary>
		public static void Enter(string folder, string multiplayerServer, int backendPort, string name)
		{
			MultiplayerSessionTests.Lobby.Start(folder, multiplayerServer, backendPort);
			Player.ClearAllMembers();
			console = Console.Out;
			log = new StreamWriter(folder + ".log") { AutoFlush = true };
			EngineHost.log = log.WriteLine;
			Screen.SetResolution(1280, 720, false);
			Scenes.Register();
			Application.LoadLevel(Scenes.First);
			CloudSave_Controller.Instance.Login(name + "@example.com", "pw");
			Stopwatch time = Stopwatch.StartNew();
			while (!CloudSave_UserSession.IsLoggedIn() && time.ElapsedMilliseconds < 5000)
				EngineHost.Frame();
			Host("load Base_human", "click Multiplayer", "wait 1.5", "click Back", "click PlayerName", "type " + name, "click ChangeName");
		}

		static TextWriter log, console;

		public static void Host(params string[] lines)
		{
			Console.SetOut(log);
			foreach (string line in lines)
			{
				log.WriteLine("> " + line);
				Program.Run(line);
			}
		}

		public static void Frame() { EngineHost.Frame(); }
		public static bool Active(string name) { return Find(name) != null; }
		public static string Text(string path) { GameObject go = Find(path); return go ? ((TextMesh)go.GetComponent(typeof(TextMesh))).text : ""; }

		/// <summary>
		/// The first active object of that name, or the object at a path below it ("Name/Child").
		/// </summary>
		public static GameObject Find(string path)
		{
			string[] parts = path.Split(new char[] { '/' }, 2);
			foreach (GameObject go in EngineHost.AllObjects())
				if (go.name == parts[0] && go.activeInHierarchy)
				{
					Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
					return t && t.gameObject.activeInHierarchy ? t.gameObject : null;
				}
			return null;
		}
		public static string Level() { return Application.loadedLevelName; }
		public static bool Registered() { return MultiplayerSession.instance.GetNetSession() != null && MultiplayerSession.instance.GetNetSession().GetSessionInfo().masterServerSessionID != 0; }
		public static bool AllReady() { return MultiplayerGame.instance.AreAllPlayersReady(); }
		public static bool Started() { return MultiplayerGame.instance && MultiplayerGame.instance.IsGameStarted() && MultiplayerMission.instance; }
		public static int Rand() { return MultiplayerGame.instance.Rand(); }
		public static string Gate() { return ((Gate)UnityEngine.Object.FindObjectOfType(typeof(Gate))).unit.party.ToString(); }
		public static bool HasScroll(int x, int y, int scroll) { return UnitManager.GetUnitAt(new Vector3(x, y, 0)).HasScroll((eScroll)scroll); }
		public static float HP(int x, int y) { return UnitManager.GetUnitAt(new Vector3(x, y, 0)).HP; }
		public static string Name() { return CloudSave_UserSession.logged_player_name; }

		/// <summary>
		/// The flag of a party as the game colours it: its team, three colours and texture.
		/// </summary>
		public static string Flag(int party)
		{
			FlagSetup f = TeamColorManager.GetSetup(eTeam.humanPlayer, (eParty)party);
			return f.team + " " + TeamColorManager.Color2String(f.color1) + " " + TeamColorManager.Color2String(f.color2) + " " + TeamColorManager.Color2String(f.color3) + " " + f.textureNum;
		}

		/// <summary>
		/// The players this game marked as cheating, e.g. "Alice".
		/// </summary>
		public static string Cheating()
		{
			string names = string.Empty;
			foreach (MultiplayerPlayer p in MultiplayerGame.instance.GetPlayers())
				if (p.isDetectedCheating)
					names += (names.Length > 0 ? "," : string.Empty) + p.name;
			return names;
		}

		/// <summary>
		/// A memory editor finds the gold by its value and changes it; the game reads its gold.
		/// </summary>
		public static void ChangeGoldInMemory()
		{
			System.Reflection.FieldInfo gold = typeof(Player).GetField("gold", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			object value = gold.GetValue(null);
			typeof(EncodedInt).GetField("bait", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(value, 99999);
			gold.SetValue(null, value);
			Player.GetGold();
		}

		public static bool LocalTurn() { return MultiplayerMission.IsCurrentTurnOfLocalPlayer(); }
		public static string Chat() { return string.Join(",", MultiplayerGame.instance.GetChatLines()); }

		/// <summary>
		/// The living units, e.g. "Hero netPlayer1 3;2 400,Militia ...".
		/// </summary>
		public static string Units()
		{
			string list = string.Empty;
			foreach (Unit u in UnitManager.GetAllUnits())
				if (u && u.IsAlive())
					list += (list.Length > 0 ? "," : string.Empty) + u.uName + " " + u.party + " " + u.pos.x + ";" + u.pos.y + " " + u.GetHP();
			return list;
		}

		/// <summary>
		/// The session's players as this game lists them, e.g. "Alice:TeamA,Bobby:TeamB".
		/// </summary>
		public static string Players()
		{
			string names = string.Empty;
			if (MultiplayerGame.instance)
				foreach (MultiplayerPlayer p in MultiplayerGame.instance.GetPlayers())
					names += (names.Length > 0 ? "," : string.Empty) + p.name + ":" + p.team;
			return names;
		}

		public static void Quit()
		{
			MultiplayerSessionTests.Lobby.Quit();
			Console.SetOut(console);
			EngineHost.log = Console.WriteLine;
			log.Dispose();
		}
	}
}
