/*
 * Runs a networked multiplayer match over a HomeNet session. It keeps the player roster, the match
 * config and each player's random seed the same on every peer, moves the match from lobby to
 * loaded level to started game, and relays turn-by-turn gameplay commands. Event_receivePacket
 * handles lobby, result and cheat packets at once; gameplay packets are queued and replayed on the
 * next Update by StepReceivedGamePackets. The server player owns the roster: it reassigns teams
 * and parties and rebroadcasts SetPlayerInfo and SetGameConfig, while a client only sends its own
 * record to the server. One static instance survives scene loads, and the flags loadingLevel,
 * levelLoaded and gameStarted decide which per-frame steps run. When a player wins, loses or
 * draws, it works out the gold reward and submits leaderboard and tournament points, lowered for
 * cheating, same-IP or recently met opponents.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using HomeNet;

[System.Serializable]
public class MultiplayerGame : MonoBehaviour
{
	/// <summary>
	/// Wire identifiers for every packet. Values 1 to 17 are dispatched directly in
	/// Event_receivePacket. The Game_ values fall through to its default branch and are queued for
	/// ReceiveGamePacket. Every peer must use the same numbers, so a value must not be changed or
	/// reused while others still send it.
	/// </summary>
	private static class PacketType
	{
		public const short SetPlayerInfo = 1;
		public const short SetGameConfig = 2;
		public const short LoadLevel = 3;
		public const short OnRemovedPlayer = 4;
		public const short SetPlayerStartingLevel = 5;
		public const short Chat = 6;
		public const short CheckCheatingValues = 7;
		public const short DetectedCheatingPlayer = 8;
		public const short RequestingRevenge = 9;
		public const short PrepareStartRevenge = 10;
		public const short ReadyStartRevenge = 11;
		public const short ApplicationPause = 12;
		public const short RemoveFromSessionByHost = 13;
		public const short SetPlayerLostUnits = 14;
		public const short SetPlayerDefeat = 15;
		public const short SetPlayerVictory = 16;
		public const short SetPlayerDraw = 17;
		public const short Game_EndTurn = 18;
		public const short Game_TeleportCreateUnit = 19;
		public const short Game_CommandMove = 20;
		public const short Game_FinishMove = 21;
		public const short Game_CommandUndoMove = 22;
		public const short Game_CommandAttack = 23;
		public const short Game_FinishAttack = 24;
		public const short Game_CommandHeal = 25;
		public const short Game_FinishHeal = 26;
		public const short Game_HitHP = 27;
		public const short Game_HealHP = 28;
		public const short Game_CastScroll = 29;
		public const short Game_AddScroll = 30;
		public const short Game_SendJoin = 31;
		public const short Game_ChestOpened = 32;
		public const short Game_GateChangedParty = 33;
	}

	/// <summary>
	/// Set by the first Awake. OnDestroy and ShutdownNetwork clear it so that a later instance can
	/// register itself.
	/// </summary>
	[System.NonSerialized]
	public static MultiplayerGame instance;

	protected NetSession session; 								/// Session object
	protected uint masterServerSessionID;							/// Multiplayer game session id
	protected uint masterServerSessionKey;						/// Multiplayer game session key

	/// <summary>
	/// Starts with no buffer. Attach and Detach point it at each incoming payload in turn, so every
	/// handler shares it and must finish reading before the dispatcher detaches it.
	/// </summary>
	protected NetByteStream recvStream = new NetByteStream((byte[])null);		/// Stream used for receiving game commands
	/// <summary>
	/// Reused for every outgoing packet. Each send begins with ClearWrite, so no bytes from an
	/// earlier packet go out with the next one.
	/// </summary>
	protected NetByteStream sendStream = new NetByteStream();		/// Stream used for sending game commands

	protected bool isServer;									/// True if receiving Server and runs the game logics
	protected bool isQuickStartGameMode;						/// True if multiplayer game is QuickStart mode
	/// <summary>
	/// Stays -1 when Awake finds no session; the roster entry Awake creates then also has
	/// networkNum -1.
	/// </summary>
	protected int localPlayerNum = -1;							/// Local client player identifier
	protected int serverPlayerNum = -1;							/// Server player identifier

	protected bool levelLoaded;								/// Set true after level is loaded and OnLevelWasLoaded callback confirmed it.
	protected bool loadingLevel;								/// Set true after level is set to be loaded (LoadLevel is called), but OnLevelWasLoaded callback is not confirmed it.
	protected bool gameStarted;								/// Set true after level is loaded and waiting for other players will have timeout. Game starts and other players waiting are canceled
	protected bool playerDisconnectedBeforeGameStarted;		/// Set true when any player disconnected before server calls StartGame. Used to reset multiplayer queue.

	protected bool disconnectedFromServer;					/// Set true if disconnected from server during the game
	protected float startingLastPacketTime;						/// Last packet sent time for SetPlayerStartingLevel command

	protected MultiplayerGameConfig gameConfig;					/// MultiplayerGameConfig object
	protected List<MultiplayerPlayer> players = new List<MultiplayerPlayer>();				/// List of MultiplayerPlayer objects, includes all present players in the session
	protected MultiplayerPlayer[] allPlayersOnStart;				/// All players that was on the level loaded. List doesn't changes if any player disconnected.

	protected uint clansOnlyGameTeamAClanId;						/// Used only if clansOnlyGame, clanId of players in teamA
	protected uint clansOnlyGameTeamBClanId;						/// Used only if clansOnlyGame, clanId of players in teamB

	protected bool showingWaitForOtherPlayersInfo;			/// True if loaded the level, showing "waiting for other players" using UI_Multiplayer.MessageInfo

	/// <summary>
	/// Every peer gets the same value from the LoadLevel packet, so Rand() gives the same sequence
	/// everywhere as long as the calls happen in the same order.
	/// </summary>
	protected uint holdRand;										/// Set by servers value on LoadLevel, the number for rand functions

	protected bool applicationIsQuitting;						/// Set true if received OnApplicationQuit

	protected float totalDealtDamage;							/// Total dealt damage in mission, counted by droping HP of other unit by command HitHP
	protected float totalReceivedDamage;							/// Total received damage in mission, counted by droping HP of the local player unit by command HitHP
	protected int finishMissionDamageRewardGold;					/// Gold reward of mission, used in Player.AddGold function
	protected int finishMissionVictoryRewardGold;					/// Gold reward of mission, used in Player.AddGold function
	protected int finishMissionChestLootGold;						/// Gold reward of mission, used in Player.AddGold function
	protected int finishMissionChestLootScrollsCount;				/// Scrolls to loot count
	protected int finishMissionChestLootPotionsCount;				/// Potions looted count
	protected int finishMissionTotalRewardGold;					/// Total gold reward

	protected int finishMissionScorePoints;						/// Score points for the leaderboard
	protected int finishMissionTournamentPoints;					/// Score points for the Tournament
	protected bool notSendMissionScorePoints;					/// Set true if server send NoLeaderboardPointsForTheSameIP or NoLeaderboardPointsForRecentPlayerTime
	protected bool notSendMissionTournamentPoints;				/// Set true if server send NoTournamentPointsForTheSameIP or NoTournamentPointsForRecentPlayerTime
	protected bool scoreWasSendToServer;						/// Set true after finishMissionScorePoints was sent to the server

	protected bool startingGameWasSendToServer;				/// Set true after startingGame was sent to the server

	protected List<string> chatLines = new List<string>();						/// The list of chat lines received from server
	protected List<bool> chatLinesForTeamOnly = new List<bool>();			/// The list isChatTeamOnly from received chat from server

	protected bool wasSendCheatingCheckValues;					/// Set true after sending CheckCheatingValues packet with the server
	protected float sendCheatingCheckValuesDelay;				/// Counting delay before sending CheckCheatingValues packet

	protected bool restartingRevenge;							/// Set true when server called restart Revenge mode and waiting for confirmation from server to restart

	[System.NonSerialized]
	private static bool insideShutdown = false; /// In the ShutdownNetwork() Networking instance is used which shutdown the MultiplayerGame.

	/// <summary>
	/// Never reset by ResetAllOnRestart, so it keeps the time of the first Awake across revenge
	/// rematches.
	/// </summary>
	protected System.DateTime startScriptTime = System.DateTime.Now;					/// When the scipt was started used for calculating the isChatTeamOnly messages

	protected bool sendChatToAll = true;						/// Send chat to all players or only to the team.

	/// <summary>
	/// Holds the packet type and the raw payload array, not the stream, because recvStream is
	/// attached to other data by the time the queue is replayed. Cleared after every replay pass.
	/// </summary>
	protected List<KeyValuePair<short, byte[]>> receivedGamePackets = new List<KeyValuePair<short, byte[]>>();		/// received ReceiveGamePacket packets

	/// <summary>
	/// Prepares a revenge rematch: it clears per-match state but keeps the roster, team
	/// assignments, config and session. The session IDs are set to zero so that Update captures the
	/// new ones once the session reports them.
	/// </summary>
	protected void ResetAllOnRestart()
	{
		masterServerSessionID = 0;
		masterServerSessionKey = 0;

		// A server that already had a master server session asks for a new one. This only happens
		// when GetSessionInfo returns something, so a session without info is left alone.
		if (IsServer() && session != null && session.GetSessionInfo() != null && session.GetSessionInfo().masterServerSessionID != 0) {
			session.RequestNewMasterServerSessionID();
		}

		// Fresh streams leave no attached or half-written buffer from the previous match.
		recvStream = new NetByteStream((byte[])null);
		sendStream = new NetByteStream();
		levelLoaded = false;
		loadingLevel = false;
		gameStarted = false;
		playerDisconnectedBeforeGameStarted = false;
		disconnectedFromServer = false;
		startingLastPacketTime = 0;
		showingWaitForOtherPlayersInfo = false;
		holdRand = 0;
		applicationIsQuitting = false;

		totalDealtDamage = 0;
		totalReceivedDamage = 0;
		finishMissionDamageRewardGold = 0;
		finishMissionVictoryRewardGold = 0;
		finishMissionChestLootGold = 0;
		finishMissionChestLootScrollsCount = 0;
		finishMissionChestLootPotionsCount = 0;
		finishMissionTotalRewardGold = 0;
		finishMissionScorePoints = 0;
		finishMissionTournamentPoints = 0;
		notSendMissionScorePoints = false;
		notSendMissionTournamentPoints = false;
		scoreWasSendToServer = false;

		startingGameWasSendToServer = false;

		// New list objects, so a caller still holding the lists returned by GetChatLines keeps the
		// old chat.
		chatLines = new List<string>();
		chatLinesForTeamOnly = new List<bool>();

		wasSendCheatingCheckValues = false;
		sendCheatingCheckValuesDelay = 0;
		restartingRevenge = false;

		// Each player's holdRand goes back to initHoldRand. Receive_ReadyStartRevenge has already
		// replaced initHoldRand with the value each player sent when it became ready, so the
		// rematch uses new seeds that every peer agrees on.
		for (int i = 0; i < players.Count; i++) {
			players[i].holdRand = players[i].initHoldRand;
			players[i].startingLevel = 0;
			players[i].lostUnits = false;
			players[i].defeat = false;
			players[i].victory = false;
			players[i].draw = false;
			players[i].isDetectedCheating = false;

			players[i].requestingRevenge = false;
			players[i].readyStartRevenge = false;
		}
	}

	public bool IsServer() { return isServer; }
	public bool IsClient() { return !isServer; }
	public bool IsQuickStartGameMode() { return isQuickStartGameMode; }
	public int LocalPlayerNum() { return localPlayerNum; }
	public int ServerPlayerNum() { return serverPlayerNum; }
	public bool IsGameStarted() { return gameStarted; }

	/// Unity callback
	public void Awake() {
		// Only the first instance registers. Any later one logs an error and destroys its own
		// GameObject.
		if (instance == null) {
			instance = this;

			// Keeps this object, and with it the roster and config, alive when LoadLevel switches
			// scenes.
			DontDestroyOnLoad(gameObject);

			// The network session must already exist in MultiplayerSession before this component
			// wakes up.
			if (MultiplayerSession.instance)
				session = MultiplayerSession.instance.GetNetSession();
			else
				Debug.LogError("MultiplayerSession should be available here");

			if (session != null) {
				isServer = session.IsServer();
				// Player IDs come from the session. The same numbers are used as networkNum and as
				// fromPlayerID on received packets.
				localPlayerNum = session.GetLocalPlayer().GetPlayerID();
				if (session.GetServerPlayer() != null)
					serverPlayerNum = session.GetServerPlayer().GetPlayerID();
				else {
					serverPlayerNum = -1;
					Debug.LogError("MultiplayerSession - no server player");
				}
			} else {
				isServer = false;
				localPlayerNum = -1;
				serverPlayerNum = -1;
			}

			// At first the roster holds only the local player, in TeamA as netPlayer1. Other
			// players appear when their SetPlayerInfo arrives. The seed comes from Random.Range
			// with an exclusive int maximum, so it is 0 to 32766. SendPlayerInfo shares it so that
			// peers can reproduce Rand(networkNum) for this player.
			var player = new MultiplayerPlayer();
			player.networkNum = LocalPlayerNum();
			player.accountUID = CloudSave_UserSession.logged_account_id;
			player.team = MultiplayerTeam.TeamA;
			player.party = eParty.netPlayer1;
			player.holdRand = player.initHoldRand = (uint)Random.Range(0, 32767);
			players.Add(player);

		} else {
			Debug.LogError("Shouldn't happen");
			Destroy(gameObject);
		}
	}

	public static void Log(string str) {
	}

	/// Unity callback.
	public void Start() {
		// Handlers are registered before the first SendPlayerInfo, so replies from the server are
		// not missed.
		RegisterEvents();
		Log("MultiplayerGame Start  player " + LocalPlayerNum() + "  IP=" + Networking.GetPrivateIP());
		SendPlayerInfo();

		AntiCheat.OnStartMultiplayer();
	}

	/// Unity callback.
	public void OnApplicationQuit() {
		applicationIsQuitting = true;
	}

	/// Unity callback is called on iPhoneX when popup notification windows are displayed
	public void OnApplicationFocus(bool hasFocus) {
		Log("Game OnApplicationFocus " + hasFocus);
	}

	/// OnApplicationPause is implmented to pause and unpause the timer, if player is using the unreliable connection for the waiting time
	/// When using the unreliable wifi phone switch to 3G in and the game can be paused for the 20 sec (host migitation waiting time)
	/// and then falsely player can see "disconnected from the server" message
	public void OnApplicationPause(bool pauseStatus) {
		// Pause state is stored locally and also sent reliably to the others, so they see when
		// this player has paused.
		Log("Game OnApplicationPause " + pauseStatus);

		if (GetLocalPlayer() != null) {
			GetLocalPlayer().isPaused = pauseStatus;

			// The pause moment is stamped with unscaled time, which time scale does not affect.
			GetLocalPlayer().setPausedTimeUnscaled = Time.unscaledTime;
		}

		// Payload order is player number, then pause flag; Receive_ApplicationPause reads them in
		// that order.
		sendStream.ClearWrite(LocalPlayerNum(), pauseStatus);
		if (session != null) session.SendR(SendTarget.Others, PacketType.ApplicationPause, sendStream);
	}

	public void Receive_ApplicationPause(short fromPlayerID, NetByteStream stream) {
		// Both fields are read before any check, so the stream is always read in full order.
		var playerNum = stream.Read<int>();
		var pauseStatus = stream.Read<bool>();

		// A peer may only report its own pause; a packet that names someone else is dropped.
		if (playerNum != fromPlayerID)
			return;

		var player = FindPlayer(playerNum);
		if (player == null)
			return;

		player.isPaused = pauseStatus;
		// Stamped with the receiver's own clock, not the sender's, so the times can be compared
		// with local Time.unscaledTime.
		player.setPausedTimeUnscaled = Time.unscaledTime;

		Log("Game ApplicationPause playerNum=" + playerNum + " paused=" + pauseStatus);
	}

	/// Unity callback.
	public void OnDestroy() {
		// Anti-cheat is told the match is over before the network is shut down.
		AntiCheat.OnEndMultiplayer();

		// During a revenge restart Receive_PrepareStartRevenge has already called EndMultiMission,
		// so it is skipped here to avoid ending the mission twice.
		if (levelLoaded && !restartingRevenge)
			Player.EndMultiMission();

		restartingRevenge = false;
		// When ShutdownNetwork started the destruction, instance is already null by the time this
		// runs, so this second call takes the graceful Networking shutdown path.
		ShutdownNetwork();

		if (instance == this)
			instance = null;
	}

	/// Shuts down the Networking singleton gracefully (with some waiting).
	public static void ShutdownNetwork() {
		// Takes one of three paths. When the application is quitting, Networking is destroyed at
		// once. When an instance exists, only its GameObject is destroyed, and that object's
		// OnDestroy calls back here with instance already null. With no instance, Networking is
		// shut down gracefully.
		if (!Networking.Instance) return;

		if (instance && instance.applicationIsQuitting) {
			Networking.Instance.Destroy();			// Because of Application Quit, must call Destroy() immediately, otherwise it'll freeze.
		} else if (instance) {
			GameObject go = instance.gameObject;
			instance = null;		// This line added so that Destroy -> Awake sees null instance and sets a new instance.
			Destroy(go);
		} else {
			if (insideShutdown) return;			// If called again from OnDestroy inside this function, just return.
			// The flag stays set while GracefulDestroy runs, so a nested call triggered from
			// inside it returns at once.
			insideShutdown = true;
			Log("MultiplayerGame.ShutdownNetwork");
			Networking.Instance.GracefulDestroy();
			insideShutdown = false;
		}
	}

	public void Init(MultiplayerGameConfig config, bool isQuickStart) {
		Log("MultiplayerGame.Init");
		// Fills a new config object with Copy, so the passed config object itself is not kept.
		gameConfig = new MultiplayerGameConfig();
		gameConfig.Copy(config);
		isQuickStartGameMode = isQuickStart;

		// Tells the lobby UI that the game state changed.
		if (MultiplayerSession.instance) {
			MultiplayerSession.instance.OnGameChangedPlayers();
		}

		// Name and clan come from the config, not from the network. They reach other peers on the
		// next SendPlayerInfo.
		var localPlayer = GetLocalPlayer();
		if (localPlayer != null) {
			localPlayer.gameplayInfo.Init();
			localPlayer.name = gameConfig.localPlayerName;
			localPlayer.clanId = gameConfig.localPlayerClanId;
			localPlayer.clanTag = gameConfig.localPlayerClanTag;
		}

		// Clan IDs are recomputed because clansOnlyGame may have changed with the new config.
		UpdateClansOnlyGameTeamClansId();
	}

	public List<MultiplayerPlayer> GetPlayers() {
		// Returns the live roster list, so changes made by a caller change the roster itself.
		return players;
	}

	public MultiplayerPlayer[] GetAllPlayersOnStart() {
		// Null until StepSendStartingLevel starts the game.
		return allPlayersOnStart;
	}

	public MultiplayerGameConfig GetGameConfig() {
		return gameConfig;
	}

	/// True if the packet sender is the session server
	private bool IsSentByServer(short fromPlayerID) {
		// fromPlayerID is the transport's sender ID. serverPlayerNum changes on host migration, so
		// after a migration packets from the new host count as coming from the server.
		return fromPlayerID == ServerPlayerNum();
	}

	/// True if the packet sender is the given player or the session server
	private bool IsSentByPlayerOrServer(short fromPlayerID, int playerNum) {
		// Used for packets a player may send about itself, while the server may send them about
		// anyone.
		return fromPlayerID == playerNum || IsSentByServer(fromPlayerID);
	}

	/// Find MultiplayerPlayer by its networkNum
	public MultiplayerPlayer FindPlayer(int num) {
		// Linear search that returns the first match. Returns null when no roster entry has that
		// networkNum.
		for (int i = 0; i < players.Count; i++)
			if (players[i].networkNum == num)
				return players[i];
		return null;
	}

	/// Find MultiplayerPlayer by its party
	public MultiplayerPlayer FindPlayerByParty(eParty p) {
		for (int i = 0; i < players.Count; i++)
			if (players[i].party == p)
				return players[i];
		return null;
	}

	public static string GetNameWithClan(MultiplayerPlayer player) {
		return MultiplayerConfig.AddClanToName(player.name, player.clanTag);
	}

	/// Find MultiplayerPlayer of local player
	public MultiplayerPlayer GetLocalPlayer() {
		// Returns null only if no roster entry has localPlayerNum, for example after the local
		// entry was removed.
		return FindPlayer(LocalPlayerNum());
	}

	/// Find MultiplayerPlayer of server player
	public MultiplayerPlayer GetServerPlayer() {
		return FindPlayer(ServerPlayerNum());
	}

	public int GetPlayerRTT(int networkNum) {
		// Returns 0 when there is no session.
		if (session == null)
			return 0;
		return session.GetPlayerRTTByID((short)networkNum);
	}

	/// SetLocalPlayerReady
	public void SetLocalPlayerReady(bool ready) {
		var player = GetLocalPlayer();
		if (player != null) {
			player.isReady = ready;
			OnChangedLocalPlayer();
		}
	}

	public bool IsLocalPlayerReady() {
		var player = GetLocalPlayer();
		if (player != null)
			return player.isReady;
		return false;
	}

	public bool AreAllPlayersReady() {
		// An empty roster counts as all ready. StartGame also requires at least two players.
		for (int i = 0; i < players.Count; i++)
			if (!players[i].isReady)
				return false;
		return true;
	}

	public eRace GetPlayerRace(eParty p) {
		// The current roster is searched first. The start-of-game snapshot is searched next, so
		// units of a player who has left still get that player's race. If both fail, an error is
		// logged and the local Player.currentRace is used.
		var player = FindPlayerByParty(p);
		if (player == null && allPlayersOnStart != null) {
			for (int i = 0; i < allPlayersOnStart.Length; i++)
				if (allPlayersOnStart[i].party == p) {
					player = allPlayersOnStart[i];
					break;
				}
		}

		if (player == null) {
			Debug.LogError("party " + p + " not found");
			return (eRace)Player.currentRace;
		} else {
			return player.gameplayInfo.GetRace();
		}
	}

	public int GetPlayerUpgrade(eParty p, eUpgrade u) {
		var player = FindPlayerByParty(p);
		if (player != null)
			return player.gameplayInfo.GetUpgrade(u);
		else
			return 0;
	}

	/// There is no playerProfile for each party in multiplayer game so must use this function
	public FlagSetup GetPlayerTeamColors(eParty p) {
		// Uses the same roster-then-snapshot lookup as GetPlayerRace, but returns null when the
		// party is not found.
		var player = FindPlayerByParty(p);
		if (player == null && allPlayersOnStart != null) {
			for (int i = 0; i < allPlayersOnStart.Length; i++)
				if (allPlayersOnStart[i].party == p) {
					player = allPlayersOnStart[i];
					break;
				}
		}

		if (player == null) {
			Debug.LogError("party " + p + " not found");
			return null;
		} else {
			return player.gameplayInfo.GetTeamColors();
		}
	}

	public bool ArePartiesEnemies(eParty party1, eParty party2) { // This function is used in the multiplayer game.
		// Uses team-based rules for player-versus-player game types and net-versus-AI rules
		// otherwise.
		if (!MultiplayerConfig.IsPlayerAgainstAIGameType(GetGameConfig().gameType))
			return ArePartiesEnemiesPlayerVsPlayer(party1, party2);
		else
			return ArePartiesEnemiesPlayerVsAI(party1, party2);
	}

	public bool ArePartiesEnemiesPlayerVsPlayer(eParty party1, eParty party2) { // This function is used in the multiplayer game.
		// Both parties must belong to players in the current roster, so a party of a departed
		// player gives false. Example: netPlayer1 in TeamA and netPlayer2 in TeamB give true; the
		// same party passed twice gives false.
		var team1 = MultiplayerTeam.TeamA;
		var party1Found = false;
		var team2 = MultiplayerTeam.TeamA;
		var party2Found = false;

		for (int i = 0; i < players.Count; ++i) {
			if (players[i].party == party1) {
				team1 = players[i].team;
				party1Found = true;
			}

			if (players[i].party == party2) {
				team2 = players[i].team;
				party2Found = true;
			}
		}

		return party1Found && party2Found && team1 != team2;
	}

	public bool ArePartiesEnemiesPlayerVsAI(eParty party1, eParty party2) { // This function is used in the multiplayer game.
		// Enemies when exactly one side is a net player: a net player against an AI party is true,
		// two net players are allies, and two AI parties are allies.
		return Party.IsNetPlayer(party1) != Party.IsNetPlayer(party2);
	}

	public int CountPlayersInTeam(MultiplayerTeam team) {
		var result = 0;
		for (int i = 0; i < players.Count; i++)
			if (players[i].team == team)
				result++;
		return result;
	}

	/// Case if player selected map or game type that allow less then maximum players in each team
	public bool BalanceTeamsCount(MultiplayerPlayer exceptPlayer) {
		return BalanceTeamsCount(exceptPlayer, true);
	}

	public bool BalanceTeamsCount(MultiplayerPlayer exceptPlayer, bool sendChanges) {
		// Returns true when it moved players or forced a clan split, and false when there was
		// nothing to do. One-team game types and a missing config never rebalance.
		if (gameConfig == null || MultiplayerConfig.IsPlayersInOneTeamGameType(gameConfig.gameType))
			return false;

		// In clans-only games, team sizes are ignored. Players in the server player's clan join
		// the server's team and everyone else joins the other team. The result is true even when
		// there is no server player yet.
		if (gameConfig.clansOnlyGame) {
			var serverPlayer = GetServerPlayer();
			if (serverPlayer == null)
				return true;
			var serverTeam = serverPlayer.team;
			var otherTeam = serverTeam == MultiplayerTeam.TeamA ? MultiplayerTeam.TeamB : MultiplayerTeam.TeamA;
			for (int i = 0; i < players.Count; i++) {
				if (players[i].clanId == serverPlayer.clanId) {
					if (players[i].team != serverTeam)
						SetPlayerTeam(players[i].networkNum, serverTeam, false, sendChanges);
				} else {
					if (players[i].team != otherTeam)
						SetPlayerTeam(players[i].networkNum, otherTeam, false, sendChanges);
				}
			}
			return true;
		}

		// Sizes that differ by at most one are left alone. Example: TeamA 4 and TeamB 1 differ by
		// 3, so the target team is TeamB. The first non-excepted TeamA player found from the end
		// moves, giving 3 and 2, and the loop stops.
		var teamACount = CountPlayersInTeam(MultiplayerTeam.TeamA);
		var teamBCount = CountPlayersInTeam(MultiplayerTeam.TeamB);

		if (Mathf.Abs(teamACount - teamBCount) <= 1)
			return false;

		var team = teamACount < teamBCount ? MultiplayerTeam.TeamA : MultiplayerTeam.TeamB;
		// Walks from the end of the list, so players near the end move first. exceptPlayer,
		// usually the one who just picked a team or the local server player, is never moved.
		for (int i = players.Count - 1; i >= 0; i--) {
			if (players[i] == exceptPlayer)
				continue;
			if (players[i].team != team) {
				// Passes balanceTeams false so SetPlayerTeam does not call back into this method
				// while it is still running.
				SetPlayerTeam(players[i].networkNum, team, false, sendChanges);
				if (team == MultiplayerTeam.TeamA) {
					teamACount++;
					teamBCount--;
				} else {
					teamACount--;
					teamBCount++;
				}
				if (Mathf.Abs(teamACount - teamBCount) <= 1)
					break;
			}
		}
		return true;
	}

	public void UpdateNewPlayerTeam(MultiplayerPlayer player, bool sendChanges) {
		// A new player keeps its team unless a full rebalance moves someone. If no rebalance
		// happens, the new player is moved only when its team leads the other by more than one.
		if (gameConfig == null || MultiplayerConfig.IsPlayersInOneTeamGameType(gameConfig.gameType))
			return;

		if (BalanceTeamsCount(GetLocalPlayer(), sendChanges))
			return;

		var teamACount = CountPlayersInTeam(MultiplayerTeam.TeamA);
		var teamBCount = CountPlayersInTeam(MultiplayerTeam.TeamB);

		if (player.team == MultiplayerTeam.TeamA) {
			if (teamACount - teamBCount > 1)
				SetPlayerTeam(player.networkNum, MultiplayerTeam.TeamB, false, sendChanges);
		} else {
			if (teamBCount - teamACount > 1)
				SetPlayerTeam(player.networkNum, MultiplayerTeam.TeamA, false, sendChanges);
		}
	}

	/// Used in UI_Multiplayer menu to select the team for local player
	public void SetLocalPlayerTeam(MultiplayerTeam team) {
		// On a client the change goes out as a request that the server answers with an
		// authoritative SetPlayerInfo. On the server it takes effect directly and the teams are
		// rebalanced around this player.
		var player = GetLocalPlayer();
		if (player != null) {
			// A client alone in its team may not leave it, so that team cannot be left empty.
			if (IsClient() && CountPlayersInTeam(player.team) == 1)
				return; // Client can't change team to empty team
			// In clans-only games clients cannot choose a team, because BalanceTeamsCount places
			// players by clan.
			if (IsClient() && gameConfig != null && gameConfig.clansOnlyGame)
				return;
			player.team = team;
			OnChangedLocalPlayer();
			if (IsServer()) {
				BalanceTeamsCount(player);
				UpdateClansOnlyGameTeamClansId();
			}
		}
	}

	/// Used by server to change other team, server can change all teams, player only client
	public void SetPlayerTeam(int networkNum, MultiplayerTeam team) {
		// Defaults to rebalancing and broadcasting the change.
		SetPlayerTeam(networkNum, team, true, true);
	}

	public void SetPlayerTeam(int networkNum, MultiplayerTeam team, bool balanceTeams, bool sendChanges) {
		// Clients may only change their own team; the server may change anyone's.
		if (networkNum != LocalPlayerNum() && !IsServer())
			return;

		var player = FindPlayer(networkNum);
		if (player != null) {
			// Local player can set only on client only requestChangeTeam variable
			if (IsServer()) {
				// The server writes the team directly. A client only stores requestChangeTeam,
				// which SendPlayerInfo sends once and resets to -1. The client's team changes when
				// the server's SetPlayerInfo comes back.
				player.team = team;
			} else {
				player.requestChangeTeam = (int)team;
			}

			if (sendChanges) {
				// A change to the local player is sent through OnChangedLocalPlayer. A change the
				// server makes to another player is sent by rebroadcasting every record.
				if (networkNum == LocalPlayerNum()) {
					OnChangedLocalPlayer();
				} else {
					SendPlayerInfo();
				}
			}

			if (MultiplayerSession.instance) {
				MultiplayerSession.instance.OnGameChangedPlayers();
			}

			// Only the server rebalances afterwards; exceptPlayer keeps the player just moved in
			// place.
			if (balanceTeams && IsServer()) {
				BalanceTeamsCount(player);
				UpdateClansOnlyGameTeamClansId();
			}
		}
	}

	public bool CanPlayerJoinClansOnlyGame(uint playerAccountUID, uint newPlayerClanId) {
		// Outside clans-only games anyone may join. While either team has no clan yet, any clan is
		// allowed. After that, a newcomer's clan must match one of the two team clans.
		if (!object.ReferenceEquals(gameConfig, null) && gameConfig.clansOnlyGame) {
			if (clansOnlyGameTeamAClanId == 0 || clansOnlyGameTeamBClanId == 0)
				return true;
			return newPlayerClanId == clansOnlyGameTeamAClanId || newPlayerClanId == clansOnlyGameTeamBClanId;
		}
		return true;
	}

	/// Debug.LogError if in teamA is 2 clans, in teamB is 2 clans
	public void UpdateClansOnlyGameTeamClansId() {
		// Recomputed from scratch on every call. The first player of each team sets that team's
		// clan ID. A later player from a different clan only logs an error and leaves the ID as it
		// is. Any team other than TeamA counts as TeamB.
		clansOnlyGameTeamAClanId = 0;
		clansOnlyGameTeamBClanId = 0;

		if (gameConfig == null || !gameConfig.clansOnlyGame)
			return;

		for (int i = 0; i < players.Count; i++) {
			if (players[i].team == MultiplayerTeam.TeamA) {
				if (clansOnlyGameTeamAClanId == 0 || players[i].clanId == clansOnlyGameTeamAClanId) {
					clansOnlyGameTeamAClanId = players[i].clanId;
				} else {
					Debug.LogError("UpdateClansOnlyGameTeamClansId - more clans in teamA");
				}
			} else {
				if (clansOnlyGameTeamBClanId == 0 || players[i].clanId == clansOnlyGameTeamBClanId) {
					clansOnlyGameTeamBClanId = players[i].clanId;
				} else {
					Debug.LogError("UpdateClansOnlyGameTeamClansId - more clans in teamB");
				}
			}
		}
	}

	public void OnChangedLocalPlayer() {
		// The server sends every record plus the config; a client sends only its own record to the
		// server.
		SendPlayerInfo();
		if (MultiplayerSession.instance) {
			MultiplayerSession.instance.OnGameChangedPlayers();
		}
	}

	/// Server can calls this function so other players can be changed party, but if loading the level, then the game uses last set parties
	public void UpdateParties() {
		// The available parties are the first maxPlayers entries of Party.netPlayers, where
		// maxPlayers is the last value of GetPlayersCount. TeamA players take parties from the
		// front and other players from the back, in roster order. Example: four parties and a
		// roster A, B, A get netPlayer1, netPlayer4 and netPlayer2.
		var availableParties = new List<eParty>();
		var playerCounts = MultiplayerConfig.GetPlayersCount(gameConfig.gameType);
		var maxPlayers = playerCounts[playerCounts.Length - 1];
		for (int i = 0; i < maxPlayers; i++)
			availableParties.Add(Party.netPlayers[i]);

		for (int i = 0; i < players.Count; i++) {
			// Because player can't see the last party if OnlyTeamB is selected
			if (availableParties.Count == 0) {
				// When there are more players than parties, the extra players all get netPlayer1
				// and an error is logged.
				Debug.LogError("too many players");
				players[i].party = eParty.netPlayer1;
			} else if (players[i].team == MultiplayerTeam.TeamA) {
				players[i].party = availableParties[0];
				availableParties.RemoveAt(0);
			} else {
				players[i].party = availableParties[availableParties.Count - 1];
				availableParties.RemoveAt(availableParties.Count - 1);
			}
		}
	}

	private void RegisterEvents() {
		Log("Net: RegisterEvents");

		// All handlers are attached to the Networking singleton. Start calls this once.
		Networking.Instance.destroyingNetworking += Event_destroyingNetworking;
		Networking.Instance.destroyedNetworking += Event_destroyedNetworking;
		Networking.Instance.destroyedSession += Event_destroyedSession;
		Networking.Instance.customLog += Event_customLog;
		Networking.Instance.receivePacket += Event_receivePacket;
		Networking.Instance.joinSessionCompleted += Event_joinSessionCompleted;
		Networking.Instance.hostMigrated += Event_hostMigrated;
		Networking.Instance.playerJoined += Event_playerJoined;
		Networking.Instance.playerDisconnected += Event_playerDisconnected;
		Networking.Instance.receivedMasterServerSession += Event_receivedMasterServerSession;
		Networking.Instance.finishedReceiveMasterServerSessions += Event_finishedReceiveMasterServerSessions;
	}

	private void Event_destroyingNetworking() {
		Log("Game received Event_destroyingNetworking");
	}

	private void Event_destroyedNetworking() {
		Log("Game received Event_destroyedNetworking");
	}

	public void Event_destroyedSession(NetSession destroyedSession, SessionDestroyCause cause, int customParam) {
		Log("Game received Event_destroyedSession cause=" + cause + " customParam=" + customParam);

		// The stored session is cleared whatever the cause. A mismatch is only logged.
		if (destroyedSession != session)
			Debug.LogError("Game (destroyedSession != session)");
		session = null;
		switch (cause) {
			case SessionDestroyCause.UserRequest:		break;
			case SessionDestroyCause.QuitedSession:		break;
			case SessionDestroyCause.JoinSessionFailedTimeout:			Debug.LogError("JoinSessionFailedTimeout shouldn't be received here");			break;
			case SessionDestroyCause.JoinSessionFailedMaxPlayersInSession:	Debug.LogError("JoinSessionFailedMaxPlayersInSession shouldn't be received here");			break;
			case SessionDestroyCause.JoinSessionFailedNewPlayersDisabled:	Debug.LogError("JoinSessionFailedNewPlayersDisabled shouldn't be received here");			break;
			case SessionDestroyCause.JoinSessionFailedCustomRefuse:	Debug.LogError("JoinSessionFailedCustomRefuse shouldn't be received here");			break;
			case SessionDestroyCause.LostServer:		// LostServer and LostConnectionToSession are usually received when using wireless when hostMigration is delayed
			case SessionDestroyCause.LostConnectionToSession:
				// Only a client whose level has loaded, whose game has no result yet and that is
				// not shutting down shows the message. disconnectedFromServer later makes the exit
				// free of penalties.
				if (levelLoaded && isServer == false && !insideShutdown && !IsLocalPlayerVictoryDefeatOrDraw()) {
					disconnectedFromServer = true;
					MessageBox.Show(Trl.Get("tNetDisconnedtedFromServerInGame")
						, false
						, new BoolCallable(OnClosedDisconnectedMessage));
				}
				break;
		}
	}

	private void Event_joinSessionCompleted(NetSession session) {
		Log("Game received Event_joinSessionCompleted");
	}

	private void Event_hostMigrated(NetSession session, short newHostID) {
		Log("Game received Event_hostMigrated newHostID=" + newHostID);
		// Every peer takes the new host as the server. The local player also becomes server when
		// the new host ID is its own.
		int newServerPlayerNum = newHostID;
		var player = GetLocalPlayer();
		serverPlayerNum = newServerPlayerNum;
		if (player != null && newServerPlayerNum == player.networkNum) {
			isServer = true;
			Log("localPlayer is new server");
		}
		Player.OnMultiplayerHostMigrated();
	}

	private void Event_playerJoined(NetSession session, short playerID) {
		Log("Game received Event_playerJoined playerID=" + playerID);
	}

	private void Event_playerDisconnected(NetSession session, short playerID, SessionDestroyCause cause) {
		Log("Game received Event_playerDisconnected playerID=" + playerID + " cause=");
		int networkNum = playerID;
		// Removes the player and stops at the first match. In a loaded level, the UI and the
		// mission are told, and the message stays 2 seconds once the local game has a result or 4
		// seconds otherwise.
		for (int i = 0; i < players.Count; i++) {
			if (players[i].networkNum == networkNum) {
				if (levelLoaded) {
					UI_Multiplayer.MessageInfo(Trl.GetFormat("tNetPlayerLeftInGame", GetNameWithClan(players[i])), IsLocalPlayerVictoryDefeatOrDraw() ? 2f : 4f, true, true);
					MultiplayerMission.OnPlayerRemoved(players[i].party);
				}
				players.RemoveAt(i);
				// Teams are only rebalanced in the lobby. Once loading has started, teams and
				// parties stay as they were.
				if (!loadingLevel && !levelLoaded && IsServer()) {
					BalanceTeamsCount(GetLocalPlayer());
					UpdateClansOnlyGameTeamClansId();
				}
				break;
			}
		}

		// A player who drops after loading began but before the start handshake finished marks the
		// match as interrupted. This exempts the exit from leaderboard and fairness penalties.
		if (loadingLevel || levelLoaded) {
			if (!gameStarted) {
				playerDisconnectedBeforeGameStarted = true;
			}
		}

		// The server tells the remaining clients to remove the player, then rebroadcasts every
		// record, which now has new teams and parties.
		if (IsServer()) {
			Log("  sending OnRemovedPlayer " + networkNum);
			sendStream.ClearWrite(networkNum);
			if (this.session != null) this.session.SendR(SendTarget.Others, PacketType.OnRemovedPlayer, sendStream);

			SendPlayerInfo();
			if (MultiplayerSession.instance) {
				MultiplayerSession.instance.OnGameChangedPlayers();
			}
		}
	}

	private void Event_customLog(HomeNet.DebugLevel level, string log) {
		// When the dev console is logging, only network messages at Detailed level or lower are
		// forwarded.
		if (DevConsole.IsLogging() && level <= HomeNet.DebugLevel.Detailed) {
			Log(log);
		}
	}

	private void Event_receivedMasterServerSession(NetSessionInfo session) {
		Log("Game received Event_receivedMasterServerSession");
	}

	private void Event_finishedReceiveMasterServerSessions(bool timeout, bool _haveMoreSessions, int _versionDiff) {
		Log("Game received Event_finishedReceiveMasterServerSessions");
	}

	private void Event_receivePacket(NetSession session, short fromPlayerID, sbyte fromChannelID, short packetType, byte[] data) {
		// Lobby, result and cheat packets are handled at once while the stream is attached. Other
		// types are queued with their raw array and replayed on the next Update, after the stream
		// has been detached.
		recvStream.Attach(data);
		switch (packetType) {
			case PacketType.SetPlayerInfo:	Receive_SetPlayerInfo(fromPlayerID, recvStream);	break;
			case PacketType.SetGameConfig:	Receive_SetGameConfig(fromPlayerID, recvStream);	break;
			case PacketType.LoadLevel:	Receive_LoadLevel(fromPlayerID, recvStream);	break;
			case PacketType.OnRemovedPlayer:	Receive_OnRemovedPlayer(fromPlayerID, recvStream);	break;
			case PacketType.SetPlayerStartingLevel:	Receive_SetPlayerStartingLevel(fromPlayerID, recvStream);	break;
			case PacketType.Chat:	Receive_Chat(fromPlayerID, recvStream);	break;
			case PacketType.CheckCheatingValues:	Receive_CheckCheatingValues(fromPlayerID, recvStream);	break;
			case PacketType.DetectedCheatingPlayer:	Receive_DetectedCheatingPlayer(fromPlayerID, recvStream);	break;
			case PacketType.RequestingRevenge:	Receive_RequestingRevenge(fromPlayerID, recvStream);	break;
			case PacketType.PrepareStartRevenge:	Receive_PrepareStartRevenge(fromPlayerID, recvStream);	break;
			case PacketType.ReadyStartRevenge:	Receive_ReadyStartRevenge(fromPlayerID, recvStream);	break;
			case PacketType.ApplicationPause:	Receive_ApplicationPause(fromPlayerID, recvStream);	break;
			case PacketType.RemoveFromSessionByHost:	Receive_RemoveFromSessionByHost(fromPlayerID, recvStream);	break;
			case PacketType.SetPlayerLostUnits:	Receive_SetPlayerLostUnits(fromPlayerID, recvStream);	break;
			case PacketType.SetPlayerDefeat:	Receive_SetPlayerDefeat(fromPlayerID, recvStream);	break;
			case PacketType.SetPlayerVictory:	Receive_SetPlayerVictory(fromPlayerID, recvStream);	break;
			case PacketType.SetPlayerDraw:	Receive_SetPlayerDraw(fromPlayerID, recvStream);	break;

			default:
				receivedGamePackets.Add(new KeyValuePair<short, byte[]>(packetType, data));
				break;
		}
		recvStream.Detach();
	}

	public void StepReceivedGamePackets() {
		// First pass, walking backwards: records the index of the last FinishMove, FinishAttack
		// and FinishHeal in the queue. -1 means none.
		var offsetBefRecvFinishMove = -1;
		var offsetBefRecvFinishAttack = -1;
		var offsetBefRecvFinishHeal = -1;

		for (int i = receivedGamePackets.Count - 1; i >= 0; i--) {
			var packetType = receivedGamePackets[i].Key;
			if (packetType == PacketType.Game_FinishMove && offsetBefRecvFinishMove < 0)
				offsetBefRecvFinishMove = i;
			if (packetType == PacketType.Game_FinishAttack && offsetBefRecvFinishAttack < 0)
				offsetBefRecvFinishAttack = i;
			if (packetType == PacketType.Game_FinishHeal && offsetBefRecvFinishHeal < 0)
				offsetBefRecvFinishHeal = i;
		}

		// Second pass, in arrival order: skips any CommandMove, CommandAttack or CommandHeal that
		// comes before the last Finish packet of the same kind, whichever unit it is for. Example:
		// with CommandMove, FinishMove, CommandMove in the queue, the first entry is skipped and
		// the other two are replayed.
		for (int i = 0; i < receivedGamePackets.Count; i++) {
			var packetType = receivedGamePackets[i].Key;
			if ((packetType == PacketType.Game_CommandMove && i < offsetBefRecvFinishMove)
				|| (packetType == PacketType.Game_CommandAttack && i < offsetBefRecvFinishAttack)
				|| (packetType == PacketType.Game_CommandHeal && i < offsetBefRecvFinishHeal))
			{
				continue;
			}

			ReceiveGamePacket(packetType, receivedGamePackets[i].Value);
		}
		// The queue is emptied whether or not packets were skipped, so nothing is replayed twice.
		receivedGamePackets.Clear();
	}

	public void ReceiveGamePacket(short packetType, byte[] data) {
		// Each coroutine handler reads every field before its first yield. StartCoroutine runs the
		// body up to that yield immediately, so the reads finish before Detach takes the stream
		// away.
		recvStream.Attach(data);
		switch (packetType) {
			case PacketType.Game_EndTurn:	Receive_Game_EndTurn(recvStream);	break;
			case PacketType.Game_TeleportCreateUnit:	Receive_Game_TeleportCreateUnit(recvStream);	break;
			case PacketType.Game_CommandMove:	StartCoroutine_Auto(Receive_Game_CommandMove(recvStream));	break;
			case PacketType.Game_FinishMove:	StartCoroutine_Auto(Receive_Game_FinishMove(recvStream));	break;
			case PacketType.Game_CommandUndoMove:	StartCoroutine_Auto(Receive_Game_CommandUndoMove(recvStream));	break;
			case PacketType.Game_CommandAttack:		StartCoroutine_Auto(Receive_Game_CommandAttack(recvStream));	break;
			case PacketType.Game_FinishAttack:		StartCoroutine_Auto(Receive_Game_FinishAttack(recvStream));	break;
			case PacketType.Game_CommandHeal:		StartCoroutine_Auto(Receive_Game_CommandHeal(recvStream));	break;
			case PacketType.Game_FinishHeal:		StartCoroutine_Auto(Receive_Game_FinishHeal(recvStream));	break;
			case PacketType.Game_HitHP:		StartCoroutine_Auto(Receive_Game_HitHP(recvStream));	break;
			case PacketType.Game_HealHP:		StartCoroutine_Auto(Receive_Game_HealHP(recvStream));	break;
			case PacketType.Game_CastScroll:		StartCoroutine_Auto(Receive_Game_CastScroll(recvStream));	break;
			case PacketType.Game_AddScroll:		StartCoroutine_Auto(Receive_Game_AddScroll(recvStream));	break;
			case PacketType.Game_SendJoin:		StartCoroutine_Auto(Receive_Game_SendJoin(recvStream));	break;
			case PacketType.Game_ChestOpened:	Receive_Game_ChestOpened(recvStream);	break;
			case PacketType.Game_GateChangedParty:	Receive_Game_GateChangedParty(recvStream);	break;

			default:
				Debug.LogError("Invalid packetType=" + packetType);
				break;
		}
		recvStream.Detach();
	}

	private void OnClosedDisconnectedMessage(bool result) {
		// Returns to base marked as disconnected when the disconnect message box is closed.
		UI_Multiplayer.BackFromMissionToBase(eBackFromMulti.Disconnected);
	}

	public void SendPlayerInfo() {
		// The server recomputes parties only in the lobby. After loading has started it keeps the
		// parties that the level was loaded with.
		if (IsServer()) {
			if (!loadingLevel && !levelLoaded)
				UpdateParties(); // If loading level has started, then use Player.netPlayers which are chosen before UpdateParties is called

			// Sends every roster entry, including its own, plus the config to all other peers, so
			// clients take the whole roster from the server.
			for (int i = 0; i < players.Count; i++)
				SendPlayerInfo(players[i], SendTarget.Others);

			if (gameConfig != null)
				SendGameConfig(gameConfig, SendTarget.Others);
		} else {
			var player = GetLocalPlayer();
			if (player != null)
				SendPlayerInfo(player, SendTarget.Server);
		}
	}

	public void SendPlayerInfo(MultiplayerPlayer player, SendTarget sendTarget) {
		// The public IP is filled in once for the local player, the first time a session is
		// available.
		var gameplayInfoStr = player.gameplayInfo.Store();
		if (player == GetLocalPlayer() && player.publicIP.Length == 0 && session != null) {
			player.publicIP = session.GetPublicIP();
		}

		int teamToSend;
		// A pending team request is sent once and then cleared. Later sends carry the actual team
		// again.
		if (player.requestChangeTeam >= 0) {
			teamToSend = player.requestChangeTeam;
			player.requestChangeTeam = -1;
		} else {
			teamToSend = (int)player.team;
		}

		// The unsigned seed travels as an int. The receiver casts it back to uint, so no bits are
		// lost.
		int holdRand = (int)player.holdRand;

		Log("Send SetPlayerInfo " + player.networkNum + " " + player.name + " " + player.clanId + " " + player.clanTag + " " + player.party + " " + teamToSend + " " + player.isReady + " " + player.holdRand);
		// Field order must match the reads in Receive_SetPlayerInfo exactly.
		sendStream.ClearWrite(player.networkNum, player.name, player.clanId, player.clanTag, player.accountUID, player.publicIP, (int)player.party, teamToSend, gameplayInfoStr, player.isReady, holdRand);
		if (session != null) session.SendR(sendTarget, PacketType.SetPlayerInfo, sendStream);
	}

	public void Receive_SetPlayerInfo(short fromPlayerID, NetByteStream stream) {
		var networkNum = stream.Read<int>();
		var name = stream.Read<string>();
		var clanId = stream.Read<uint>();
		var clanTag = stream.Read<string>();
		var accountUID = stream.Read<uint>();
		var publicIP = stream.Read<string>();
		var party = stream.Read<int>();
		var team = stream.Read<int>();
		var gameplayInfo = stream.Read<string>();
		var isReady = stream.Read<bool>();
		var holdRand = stream.Read<int>();
		// The whole record is read before this check. A player may describe only itself; the
		// server may describe anyone.
		if (!IsSentByPlayerOrServer(fromPlayerID, networkNum))
			return;
		SetPlayerInfo(networkNum, name, clanId, clanTag, accountUID, publicIP, party, team, gameplayInfo, isReady, holdRand);
	}

	public void SetPlayerInfo(int networkNum, string name, uint clanId, string clanTag, uint accountUID, string publicIP,
		int party, int team, string gameplayInfo, bool isReady, int holdRand)
	{
		Log("received SetPlayerInfo " + networkNum + " " + name + " " + clanId + " " + clanTag + " " + party + " " + team + " " + isReady + " " + holdRand);
		// A new player is inserted before the first entry with a larger networkNum, so inserted
		// entries keep the list ordered by ascending networkNum.
		var player = FindPlayer(networkNum);
		var newPlayer = false;
		var changedTeam = false;
		if (player == null) {
			player = new MultiplayerPlayer();
			player.networkNum = networkNum;

			int i = 0;
			for ( ; i < players.Count; i++) {
				if (networkNum < players[i].networkNum)
					break;
			}
			if (i < players.Count)
				players.Insert(i, player);
			else
				players.Add(player);

			newPlayer = true;
			changedTeam = true;
		}

		// Compared with the team before the overwrite below; a brand-new player always counts as a
		// team change.
		if (team != (int)player.team)
			changedTeam = true;

		player.name = name;
		player.clanId = clanId;
		player.clanTag = clanTag;
		player.accountUID = accountUID;
		player.publicIP = publicIP;
		player.party = (eParty)party;
		player.team = (MultiplayerTeam)team;
		player.gameplayInfo.Load(gameplayInfo);
		player.isReady = isReady;
		// Both the current and the initial seed take the sender's value, so every peer's
		// Rand(networkNum) for this player matches the owner's.
		player.holdRand = player.initHoldRand = (uint)holdRand;

		if (MultiplayerSession.instance) {
			MultiplayerSession.instance.OnGameChangedPlayers();
		}

		// Only the server re-places a new player, rebalances after a team change, and
		// rebroadcasts. The rebroadcast also answers a client's team request with the decided
		// team. Clients apply the record and do not rebroadcast.
		if (IsServer()) {
			if (newPlayer)
				UpdateNewPlayerTeam(player, false);

			if (changedTeam)
				BalanceTeamsCount(GetLocalPlayer(), false);
			SendPlayerInfo();
			UpdateClansOnlyGameTeamClansId();
		}
	}

	public void SendGameConfig(MultiplayerGameConfig config, SendTarget sendTarget) {
		Log("SendGameConfig " + config.map + " " + config.playersCount + " " + config.gameType + " " + config.onlyLANSession + " " + config.reservedGame + " " +
			config.timeLimitType + " " + config.clansOnlyGame + " " + config.hiddenStart + " " + config.useScrollsAndPotions + " " + config.armySize2x);
		// Enum fields travel as ints. Field order must match Receive_SetGameConfig.
		sendStream.ClearWrite(config.map, config.playersCount, (int)config.gameType, config.onlyLANSession, config.reservedGame,
			(int)config.timeLimitType, config.clansOnlyGame, config.hiddenStart, (int)config.useScrollsAndPotions, config.armySize2x);
		if (session != null) session.SendR(sendTarget, PacketType.SetGameConfig, sendStream);
	}

	public void Receive_SetGameConfig(short fromPlayerID, NetByteStream stream) {
		var map = stream.Read<int>();
		var playersCount = stream.Read<int>();
		var gameType = stream.Read<int>();
		var onlyLANSession = stream.Read<bool>();
		var reservedGame = stream.Read<bool>();
		var timeLimitType = stream.Read<int>();
		var clansOnlyGame = stream.Read<bool>();
		var hiddenStart = stream.Read<bool>();
		var useScrollsAndPotions = (eMultiUseScrolls)stream.Read<int>();
		var armySize2x = stream.Read<bool>();
		// Config is only accepted from the current server; all fields are read first so the stream
		// is always read in full.
		if (!IsSentByServer(fromPlayerID))
			return;
		SetGameConfig(map, playersCount, gameType, onlyLANSession, reservedGame, (eMultiTimeLimitType)timeLimitType, clansOnlyGame, hiddenStart, useScrollsAndPotions, armySize2x);
	}

	public void SetGameConfig(int map, int playersCount, int gameType, bool onlyLANSession, bool reservedGame,
		eMultiTimeLimitType timeLimitType, bool clansOnlyGame, bool hiddenStart, eMultiUseScrolls useScrollsAndPotions, bool armySize2x)
	{
		// A client may get a config before any Init, so one is created when needed. Fields the
		// packet does not carry keep their previous values.
		if (gameConfig == null)
			gameConfig = new MultiplayerGameConfig();
		gameConfig.map = map;
		gameConfig.playersCount = playersCount;
		gameConfig.gameType = (eMultiGameType)gameType;
		gameConfig.onlyLANSession = onlyLANSession;
		gameConfig.reservedGame = reservedGame;
		gameConfig.timeLimitType = timeLimitType;
		gameConfig.clansOnlyGame = clansOnlyGame;
		gameConfig.hiddenStart = hiddenStart;
		gameConfig.useScrollsAndPotions = useScrollsAndPotions;
		gameConfig.armySize2x = armySize2x;
		Log("Received gameConfig " + gameConfig.map + " " + gameConfig.playersCount + " " + gameConfig.gameType + " " + gameConfig.onlyLANSession
			+ " " + gameConfig.reservedGame + " " + gameConfig.timeLimitType + " " + gameConfig.clansOnlyGame + " " + gameConfig.hiddenStart
			+ " " + gameConfig.useScrollsAndPotions + " " + gameConfig.armySize2x);
	}

	public int Rand(int networkNum) {
		// Unknown players give 0 and no seed is advanced.
		var player = FindPlayer(networkNum);
		if (player == null) return 0;

		// Each player's own linear congruential step. The product is computed in long and cast to
		// uint, which keeps the low 32 bits. The result is bits 16 to 30, so it lies in 0 to
		// 32767. Example: state 0 becomes 2531011, and 2531011 shifted right by 16 gives 38.
		player.holdRand = (uint)(player.holdRand * 214013L + 2531011L);		// modified VC rand
		return (int)((player.holdRand >> 16) & 32767);
	}

	public int Rand() {
		// Same step on the shared seed from LoadLevel. Example: seed 1 becomes 2745024, and
		// 2745024 shifted right by 16 gives 41.
		holdRand = (uint)(holdRand * 214013L + 2531011L);		// modified VC rand
		return (int)((holdRand >> 16) & 32767);
	}

	public void StartGame() {
		StartGame(false);
	}

	public void StartGame(bool revenge) {
		// Needs every player ready and at least two players; on a client nothing further happens.
		if (!AreAllPlayersReady())
			return;

		if (players.Count <= 1)
			return;

		if (IsServer()) {
			// Remove available sessions
			if (session != null) session.DisableNewPlayers();

			loadingLevel = true;
			// The new shared seed is 0 to 32766. It is sent with the revenge flag to
			// SendTarget.All.
			var rand = Random.Range(0, 32767);
			sendStream.ClearWrite(rand, revenge);
			if (session != null) session.SendR(SendTarget.All, PacketType.LoadLevel, sendStream);
		}
	}

	public void Receive_LoadLevel(short fromPlayerID, NetByteStream stream) {
		var holdRand = stream.Read<int>();
		var revenge = stream.Read<bool>();

		// LoadLevel is obeyed only when the current server sent it.
		if (!IsSentByServer(fromPlayerID))
			return;

		if (revenge) {
			// The reset must come first, because ResetAllOnRestart clears restartingRevenge;
			// setting the flag afterwards keeps it set through the reload.
			ResetAllOnRestart();				// For revenge players
			restartingRevenge = true;
		}

		LoadLevel(holdRand);
	}

	public void LoadLevel(int rand) {
		DevConsole.Clear();

		// Stores the shared seed for Rand() before the scene changes.
		holdRand = (uint)rand;
		loadingLevel = true;

		var mapArray = MultiplayerConfig.GetMaps(gameConfig.gameType);
		// The map index is clamped into the list for this game type. Example: map 7 with five maps
		// loads index 4, and a negative index loads index 0.
		var expeditions = mapArray[Mathf.Clamp(gameConfig.map, 0, mapArray.Length - 1)];
		Log("LoadLevel level=" + expeditions + " holdRand=" + holdRand);

		Player.SetCurrentMission(string.Empty);
		LoadingLevel.LoadLevel(expeditions, false);
	}

	/// Unity callback (must have in the MultiplayerGame, instance can't receives that callback)
	public void OnLevelWasLoaded(int level) {

		// Reacts only to loads that LoadLevel started, so other scene loads leave the multiplayer
		// state alone.
		if (loadingLevel) {
			var mission = new GameObject("MultiplayerMission");
			mission.AddComponent(typeof(MultiplayerMission));

			// Every active GameObject gets OnNetworkLoadedLevel after the mission object exists.
			// Objects without that method are skipped silently.
			foreach (GameObject go in FindObjectsOfType(typeof(GameObject)))
				go.SendMessage("OnNetworkLoadedLevel", SendMessageOptions.DontRequireReceiver);

			loadingLevel = false;
			levelLoaded = true;

			// The waiting message appears only if the start handshake has not finished within half
			// a second.
			StartCoroutine_Auto(ShowWaitingForOtherPlayersInfo());

			Log("Level loaded, players:");
			for (int i = 0; i < players.Count; i++)
				Log("netNum=" + players[i].networkNum + " name=" + players[i].name + " clanId=" + players[i].clanId + " clanTag=" + players[i].clanTag + " team=" + players[i].team + " party=" + players[i].party);

			// Clearing the flag here lets a later OnDestroy call EndMultiMission again after a
			// rematch level has loaded.
			if (restartingRevenge) restartingRevenge = false;
		}
	}

	public IEnumerator ShowWaitingForOtherPlayersInfo() {
		yield return new WaitForSeconds(0.5f);
		// Checked after the delay, so a handshake that finished quickly never shows the message.
		if (!gameStarted) {
			UI_Multiplayer.MessageInfo(Trl.Get("tNetStartWaitingForOtherPlayers"), 0f, false);
			showingWaitForOtherPlayersInfo = true;
		}
	}

	/// Called every frame (update) to send packets to other clients to inform that game can be started without waiting for other players.
	public void StepSendStartingLevel() {
		if (levelLoaded && !gameStarted) {
			// Zero means not yet set. The first call after loading only starts the 0.3 second send
			// interval.
			if (startingLastPacketTime == 0)
				startingLastPacketTime = Time.time;
			if (Time.time - startingLastPacketTime > 0.3f) {
				startingLastPacketTime = Time.time;

				// See if all players started loading
				var startingLevel = 2;
				// Sends 1 while some other player still reports less than 1, and 2 once every
				// other player has reported at least 1. Example with peers A and B: A loads and
				// sends 1; B loads, sees A at 1, sends 2 and starts; A then sees B at 2 and starts
				// on its next tick.
				for (int i = 0; i < players.Count; i++) {
					var player = players[i];
					if (player.networkNum != LocalPlayerNum() && player.startingLevel < 1) {
						startingLevel = 1;
						break;
					}
				}

				sendStream.ClearWrite(LocalPlayerNum(), startingLevel);
				if (session != null) session.SendR(SendTarget.Others, PacketType.SetPlayerStartingLevel, sendStream);

				// The game starts locally in the same tick in which 2 is sent. It never waits for
				// others to confirm the 2.
				if (startingLevel == 2) {
					Log("Set gameStarted");
					gameStarted = true;

					if (showingWaitForOtherPlayersInfo) {
						showingWaitForOtherPlayersInfo = false;
						// An empty message hides the waiting text.
						UI_Multiplayer.MessageInfo(string.Empty, 0f, false);
					}

					// Host migration is turned on only after the start, so a host lost during
					// loading is not migrated.
					if (IsServer() && session != null)
						session.EnableHostMigration();

					// The snapshot holds the same player objects as the roster, so later flag
					// changes show in it but later removals do not.
					allPlayersOnStart = new MultiplayerPlayer[players.Count];
					for (int j = 0; j < players.Count; j++)
						allPlayersOnStart[j] = players[j];

					// Update player fairness rating
					if (!gameConfig.onlyLANSession)
						Player.UpdateFairnessRatingOnStartMultiplayerGame();

					// Runs once per match, when the game starts, so the checks use the players
					// present at the start.
					StartCheckPlayingWithRecentPlayersOrTheSameIP();
				}
			}
		}
	}

	public void Update() {
		// Gameplay packets queued in earlier frames are replayed first, then the start handshake
		// advances.
		StepReceivedGamePackets();
		StepSendStartingLevel();

		// The master server IDs are taken once, as soon as the session reports a non-zero ID.
		// ResetAllOnRestart clears them so a rematch takes the new ones.
		if (masterServerSessionID == 0 && session != null && session.GetSessionInfo().masterServerSessionID != 0) {
			masterServerSessionID = session.GetSessionInfo().masterServerSessionID;
			masterServerSessionKey = session.GetSessionInfo().masterServerSessionKey;
			Log("masterServerSessionID=" + masterServerSessionID + " masterServerSessionKey=" + masterServerSessionKey);
		}

		// Cheat check values go out once, a little over three seconds after the game started.
		if (!wasSendCheatingCheckValues && gameStarted) {
			sendCheatingCheckValuesDelay = sendCheatingCheckValuesDelay + Time.deltaTime;
			if (sendCheatingCheckValuesDelay > 3) {
				wasSendCheatingCheckValues = true;
				SendCheatingCheckValues();
			}
		}

		// The server's report of the starting game runs last in the frame.
		StepSendStartingGame();
	}

	public void LateUpdate() {
		// Runs after all Update calls, so revenge flags set by packets handled this frame are
		// already visible.
		StepStartRevenge();
	}

	public void Receive_OnRemovedPlayer(short fromPlayerID, NetByteStream stream) {
		var networkNum = stream.Read<int>();
		// Removal orders are obeyed only from the current server.
		if (!IsSentByServer(fromPlayerID))
			return;
		OnRemovedPlayer(networkNum);
	}

	public void OnRemovedPlayer(int networkNum) {
		Log("OnRemovedPlayer " + networkNum);
		// Same removal steps as Event_playerDisconnected, but without the broadcast and without
		// the early-disconnect flag. An unknown networkNum changes nothing.
		for (int i = 0; i < players.Count; i++) {
			if (players[i].networkNum == networkNum) {
				if (levelLoaded) {
					UI_Multiplayer.MessageInfo(Trl.GetFormat("tNetPlayerLeftInGame", GetNameWithClan(players[i])), IsLocalPlayerVictoryDefeatOrDraw() ? 2f : 4f, true, true);
					MultiplayerMission.OnPlayerRemoved(players[i].party);
				}
				players.RemoveAt(i);
				if (!loadingLevel && !levelLoaded && IsServer()) {
					BalanceTeamsCount(GetLocalPlayer());
					UpdateClansOnlyGameTeamClansId();
				}
				break;
			}
		}
	}

	public void Receive_SetPlayerStartingLevel(short fromPlayerID, NetByteStream stream) {
		var playerNum = stream.Read<int>();
		var startingLevel = stream.Read<int>();
		// Each peer may only report its own loading progress.
		if (playerNum != fromPlayerID)
			return;
		SetPlayerStartingLevel(playerNum, startingLevel);
	}

	public void SetPlayerStartingLevel(int playerNum, int startingLevel) {
		Log("SetPlayerStartingLevel " + playerNum + " " + startingLevel);
		var player = FindPlayer(playerNum);
		// Unknown players are ignored, so progress from a player not yet in the roster is lost.
		if (player != null)
			player.startingLevel = startingLevel;
	}

	/// Returns local player state
	public bool IsLocalPlayerObserver() {
		var player = GetLocalPlayer();
		if (player != null) {
			// Observer here means the player's units are gone but the match continues.
			return player.lostUnits;
		}
		return false;
	}

	public void OnPlayerLostUnits(int playerNum) {
		Log("MultiplayerGame OnPlayerLostUnits playerNum=" + playerNum);
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		// Once a player has any result, later unit-loss reports for it are ignored. The flag is
		// set here and sent to SendTarget.All.
		if (player.lostUnits || player.defeat || player.victory || player.draw)
			return;
		player.lostUnits = true;

		sendStream.ClearWrite(playerNum);
		if (session != null) session.SendR(SendTarget.All, PacketType.SetPlayerLostUnits, sendStream);
	}

	public void Receive_SetPlayerLostUnits(short fromPlayerID, NetByteStream stream) {
		var playerNum = stream.Read<int>();
		if (!IsSentByPlayerOrServer(fromPlayerID, playerNum))
			return;
		SetPlayerLostUnits(playerNum);
	}

	public void SetPlayerLostUnits(int playerNum) {
		Log("MultiplayerGame SetPlayerLostUnits playerNum=" + playerNum);
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		// No duplicate check, unlike OnPlayerLostUnits. The message box appears only for the local
		// player and only before the local game has a result.
		player.lostUnits = true;

		if (player == GetLocalPlayer()) {
			Log("MultiplayerGame SetPlayerLostUnits -> UI, localplayerNum=" + GetLocalPlayer().networkNum);
			if (!IsLocalPlayerVictoryDefeatOrDraw())
				MessageBox.Show(Trl.Get("tMultiplayerLostUnits"));
		}
	}

	public bool IsLocalPlayerVictoryDefeatOrDraw() {
		var player = GetLocalPlayer();
		if (player != null)
			return player.victory || player.defeat || player.draw;
		else
			return false;
	}

	public bool IsLocalPlayerVictoryOrDefeat() {
		var player = GetLocalPlayer();
		if (player != null)
			return player.victory || player.defeat;
		else
			return false;
	}

	public bool IsLocalPlayerVictory() {
		var player = GetLocalPlayer();
		if (player != null)
			return player.victory;
		else
			return false;
	}

	public bool IsLocalPlayerDefeat() {
		var player = GetLocalPlayer();
		if (player != null)
			return player.defeat;
		else
			return false;
	}

	public bool IsLocalPlayerDraw() {
		var player = GetLocalPlayer();
		if (player != null)
			return player.draw;
		else
			return false;
	}

	public void OnPlayerDefeat(int playerNum, int wonPlayersCnt, int defeatedPlayersCnt) {
		Log("MultiplayerGame OnPlayerDefeat playerNum=" + playerNum + " wonPlayersCnt=" + wonPlayersCnt + " defeatedPlayersCnt=" + defeatedPlayersCnt);
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		// Each player records at most one final result. The won and defeated counts go out with it
		// for the reward calculation.
		if (player.defeat || player.victory || player.draw)
			return;
		player.defeat = true;

		sendStream.ClearWrite(playerNum, wonPlayersCnt, defeatedPlayersCnt);
		if (session != null) session.SendR(SendTarget.All, PacketType.SetPlayerDefeat, sendStream);
	}

	public void Receive_SetPlayerDefeat(short fromPlayerID, NetByteStream stream) {
		var playerNum = stream.Read<int>();
		var wonPlayersCnt = stream.Read<int>();
		var defeatedPlayersCnt = stream.Read<int>();
		if (!IsSentByPlayerOrServer(fromPlayerID, playerNum))
			return;
		SetPlayerDefeat(playerNum, wonPlayersCnt, defeatedPlayersCnt);
	}

	public void SetPlayerDefeat(int playerNum, int wonPlayersCnt, int defeatedPlayersCnt) {
		Log("MultiplayerGame SetPlayerDefeat playerNum=" + playerNum + " wonPlayersCnt=" + wonPlayersCnt + " defeatedPlayersCnt=" + defeatedPlayersCnt);
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		// The result window and reward run only when the record belongs to the local player.
		player.defeat = true;

		if (player == GetLocalPlayer()) {
			CalculateFinishMissionReward(false, false, wonPlayersCnt, defeatedPlayersCnt);
			UI_Multiplayer.ShowFinishWindow(false, false);
		}
	}

	public void OnPlayerVictory(int playerNum, int wonPlayersCnt, int defeatedPlayersCnt) {
		Log("MultiplayerGame OnPlayerVictory playerNum=" + playerNum + " wonPlayersCnt=" + wonPlayersCnt + " defeatedPlayersCnt=" + defeatedPlayersCnt);
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		// Same single-result rule as defeat. The counts decide how the victory gold is shared.
		if (player.defeat || player.victory || player.draw)
			return;
		player.victory = true;

		sendStream.ClearWrite(playerNum, wonPlayersCnt, defeatedPlayersCnt);
		if (session != null) session.SendR(SendTarget.All, PacketType.SetPlayerVictory, sendStream);
	}

	public void Receive_SetPlayerVictory(short fromPlayerID, NetByteStream stream) {
		var playerNum = stream.Read<int>();
		var wonPlayersCnt = stream.Read<int>();
		var defeatedPlayersCnt = stream.Read<int>();
		if (!IsSentByPlayerOrServer(fromPlayerID, playerNum))
			return;
		SetPlayerVictory(playerNum, wonPlayersCnt, defeatedPlayersCnt);
	}

	public void SetPlayerVictory(int playerNum, int wonPlayersCnt, int defeatedPlayersCnt) {
		Log("MultiplayerGame SetPlayerVictory playerNum=" + playerNum + " wonPlayersCnt=" + wonPlayersCnt + " defeatedPlayersCnt=" + defeatedPlayersCnt);

		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		player.victory = true;

		if (player == GetLocalPlayer()) {
			// The reward is worked out before the finish window opens, so the window can show the
			// gold totals.
			CalculateFinishMissionReward(true, false, wonPlayersCnt, defeatedPlayersCnt);
			UI_Multiplayer.ShowFinishWindow(true, false);
		}
	}

	public void OnPlayerDraw(int playerNum) {
		Log("MultiplayerGame OnPlayerDraw playerNum=" + playerNum);
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		// A draw sends no counts, so it earns no victory gold.
		if (player.defeat || player.victory || player.draw)
			return;
		player.draw = true;

		sendStream.ClearWrite(playerNum);
		if (session != null) session.SendR(SendTarget.All, PacketType.SetPlayerDraw, sendStream);
	}

	public void Receive_SetPlayerDraw(short fromPlayerID, NetByteStream stream) {
		var playerNum = stream.Read<int>();
		if (!IsSentByPlayerOrServer(fromPlayerID, playerNum))
			return;
		SetPlayerDraw(playerNum);
	}

	public void SetPlayerDraw(int playerNum) {
		Log("MultiplayerGame SetPlayerDraw playerNum=" + playerNum);
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		player.draw = true;

		if (player == GetLocalPlayer()) {
			// A draw passes zero counts, so only damage gold can be earned.
			CalculateFinishMissionReward(false, true, 0, 0);
			UI_Multiplayer.ShowFinishWindow(false, true);
		}
	}

	public void CalculateFinishMissionReward(bool victory, bool draw, int wonPlayersCnt, int defeatedPlayersCnt) {
		// A local player flagged for cheating gets -1 points, which also triggers a fairness
		// penalty, and earns no gold.
		if (GetLocalPlayer().isDetectedCheating) {
			finishMissionScorePoints = -1;
			SendScoreToServer();
			return;
		}

		var damageRewardGoldPerPoint = GameConfig.GetConfigValueAsFloat("MultiplayerRewardGoldPerDealtDamage");
		var maxDamageReward = GameConfig.GetConfigValueAsInt("MultiplayerMaxRewardGoldFromDealtDamage");
		var baseVictoryRewardGoldPerDefeatedPlayer = GameConfig.GetConfigValueAsInt("MultiplayerRewardGoldPerDefeatedPlayer");

		// Damage gold is dealt damage times the per-point rate, capped. Example: 500 damage at 0.2
		// gold per point with a cap of 80 gives min(100, 80) = 80.
		finishMissionDamageRewardGold = (int)Mathf.Min(totalDealtDamage * damageRewardGoldPerPoint, maxDamageReward);

		finishMissionVictoryRewardGold = 0;
		if (victory) {
			// Integer share of the defeated-player pool, multiplied before dividing. Example: base
			// 30, 3 defeated and 2 winners give 30 × 3 / 2 = 45.
			if (wonPlayersCnt > 0)
				finishMissionVictoryRewardGold += baseVictoryRewardGoldPerDefeatedPlayer * defeatedPlayersCnt / wonPlayersCnt;
		}

		finishMissionChestLootGold = 0;
		finishMissionChestLootScrollsCount = 0;
		finishMissionChestLootPotionsCount = 0;
		if (victory) {
			var chestRewards = MultiplayerMission.GetChestRewards();
			// Chest keys below 0 mean gold. Keys from 101 to 198 count as potions, and all other
			// non-negative keys count as scrolls. Every non-negative key is also added to the
			// scroll inventory with its amount.
			foreach (KeyValuePair<int, int> kvp in chestRewards) {
				if (kvp.Key < 0) {
					finishMissionChestLootGold += kvp.Value;
				} else {
					if (kvp.Key > 100 && kvp.Key < 199) {
						finishMissionChestLootPotionsCount += kvp.Value;
					} else {
						finishMissionChestLootScrollsCount += kvp.Value;
					}
					Player.GetScrolls().AddScroll((eScroll)kvp.Key, kvp.Value);
				}
			}
		}

		finishMissionTotalRewardGold = finishMissionDamageRewardGold + finishMissionVictoryRewardGold + finishMissionChestLootGold;
		// Gold is added and saved before the score is sent, so the score step does not affect the
		// reward.
		Player.AddGold(finishMissionTotalRewardGold);
		Player.SaveToDisk();

		// Send score
		if (victory)
			finishMissionScorePoints = 1; // Win
		SendScoreToServer();
	}

	public float GetTotalDealtDamage() {
		return totalDealtDamage;
	}

	public float GetTotalReceivedDamage() {
		return totalReceivedDamage;
	}

	public int GetFinishMissionDamageRewardGold() {
		return finishMissionDamageRewardGold;
	}

	public int GetFinishMissionVictoryRewardGold() {
		return finishMissionVictoryRewardGold;
	}

	public int GetFinishMissionTotalRewardGold() {
		return finishMissionTotalRewardGold;
	}

	public int GetFinishMissionChestLootedGold() {
		return finishMissionChestLootGold;
	}

	public int GetFinishMissionChestLootedScrollsCount() {
		return finishMissionChestLootScrollsCount;
	}

	public int GetFinishMissionChestLootedPotionsCount() {
		return finishMissionChestLootPotionsCount;
	}

	public int GetFinishMissionScorePoints() {
		return finishMissionScorePoints;
	}

	public int GetFinishMissionTournamentPoints() {
		return finishMissionTournamentPoints;
	}

	/// Sometimes we don't need to show a warning when exiting a scrambled multiplayer game
	public bool IsExitGameWithoutWarning() {
		// Leaving needs no warning once the local game has a result or the local player has been
		// flagged for cheating.
		if (IsLocalPlayerVictoryDefeatOrDraw() || GetLocalPlayer().isDetectedCheating)
			return true;
		return false;
	}

	/// Sometimes we don't need to show a warning when exiting a scrambled multiplayer game or leadboard points penalty
	public bool IsExitGameWithoutPenalty() {
		// Gives false, meaning a leaderboard penalty, only when all of these hold: no result yet
		// and not flagged, online match, no early drop, no server loss, at least one honest
		// opponent and no flagged opponent, player-versus-player mode, and not an observer.
		if (!IsExitGameWithoutWarning()
			&& !gameConfig.onlyLANSession
			&& !playerDisconnectedBeforeGameStarted && !disconnectedFromServer
			&& CountNonCheatingOtherPlayersCount() > 0 && CountCheatingOtherPlayersCount() <= 0
			&& !MultiplayerConfig.IsPlayerAgainstAIGameType(gameConfig.gameType)
			&& !IsLocalPlayerObserver())
		{
			return false;
		}
		return true;
	}

	/// Sometimes we don't need to fairness penalty if game was interrupted
	public bool IsExitGameWithoutFairnessPenalty() {
		// Same test as IsExitGameWithoutPenalty except game type, so leaving a game against the AI
		// can still cost fairness rating.
		if (!IsExitGameWithoutWarning()
			&& !gameConfig.onlyLANSession
			&& !playerDisconnectedBeforeGameStarted && !disconnectedFromServer
			&& CountNonCheatingOtherPlayersCount() > 0 && CountCheatingOtherPlayersCount() <= 0
			&& !IsLocalPlayerObserver())
		{
			return false;
		}
		return true;
	}

	public int CountNonCheatingOtherPlayersCount() {
		// The local player is never counted.
		var result = 0;
		for (int i = 0; i < GetPlayers().Count; i++)
			if (GetPlayers()[i] != GetLocalPlayer() && !GetPlayers()[i].isDetectedCheating)
				result += 1;
		return result;
	}

	public int CountCheatingOtherPlayersCount() {
		var result = 0;
		for (int i = 0; i < GetPlayers().Count; i++)
			if (GetPlayers()[i] != GetLocalPlayer() && GetPlayers()[i].isDetectedCheating)
				result += 1;
		return result;
	}

	public bool HaveScorePointsToSend(bool checkWasSend) {
		// Points are only submitted for online player-versus-player matches with a known master
		// server session. checkWasSend also blocks a second submission.
		if (gameConfig.onlyLANSession)
			return false;
		if (MultiplayerConfig.IsPlayerAgainstAIGameType(gameConfig.gameType))
			return false;
		if (masterServerSessionID == 0)
			return false;
		if (checkWasSend && scoreWasSendToServer)
			return false;
		return true;
	}

	public void StepSendStartingGame() {
		// Only the server reports, once per match, and only after the game has started with a
		// snapshot and a session ID.
		if (!IsServer())
			return;

		if (startingGameWasSendToServer)
			return;

		if (!HaveScorePointsToSend(false))
			return;

		if (masterServerSessionID == 0)
			return;

		if (!gameStarted)
			return;

		if (allPlayersOnStart == null)
			return;

		// Marked as sent before the config switch is read, so when the switch is off the report is
		// skipped for the rest of the match.
		startingGameWasSendToServer = true;

		if (!GameConfig.GetConfigValueAsBool("MultiplayerSendStartingGameToServer"))
			return;

		// Parallel arrays: each starting player's account UID and the leaderboard stat type for
		// that player's race, in snapshot order.
		var accountsUIDArr = new uint[allPlayersOnStart.Length];
		var statTypeArr = new int[allPlayersOnStart.Length];
		for (int i = 0; i < allPlayersOnStart.Length; i++) {
			accountsUIDArr[i] = allPlayersOnStart[i].accountUID;
			statTypeArr[i] = MultiplayerConfig.race2LeaderboardScoreType[(int)allPlayersOnStart[i].gameplayInfo.GetRace()];
		}
		MultiplayerWWW.SendStartingGame(gameConfig != null && gameConfig.clansOnlyGame, accountsUIDArr, statTypeArr, masterServerSessionID, masterServerSessionKey, null, null);
	}

	public List<RecentPlayer> ReadRecentPlayersList(string key, int maxRecentTimeSec) {
		var result = new List<RecentPlayer>();
		// Returns an empty list when nothing is stored.
		var recentPlayersListStr = ObscuredPrefs.GetString(key);
		if (recentPlayersListStr.Length == 0)
			return result;

		// "outside_uid=DateTime;inside_uid=DateTime"
		var splitByPlayers = recentPlayersListStr.Split(';');
		for (int i = 0; i < splitByPlayers.Length; i++) {
			// Entries without a uid=time pair are skipped. A uid that fails TryParse is kept as 0.
			var splitByUIDandTime = splitByPlayers[i].Split('=');
			if (splitByUIDandTime.Length < 2)
				continue;

			var player = new RecentPlayer();
			uint.TryParse(splitByUIDandTime[0], out player.uid);

			// The time part must be parsable by DateTime.Parse; otherwise it throws and the whole
			// read fails with that exception.
			player.time = System.DateTime.Parse(splitByUIDandTime[1]);

			// Entries older than the window are dropped, so the next save writes the list without
			// them.
			if ((System.DateTime.Now - player.time).TotalSeconds < maxRecentTimeSec)
				result.Add(player);
		}

		return result;
	}

	public void SaveRecentPlayersList(string key, List<RecentPlayer> list) {
		var str = string.Empty;
		for (int i = 0; i < list.Count; i++) {
			if (str.Length > 0)
				str += ";";
			// Times use the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, so DateTime.Parse can read
			// them back.
			str += list[i].uid.ToString() + "=" + list[i].time.ToString("s");
		}
		ObscuredPrefs.SetString(key, str);
	}

	public void StartCheckPlayingWithRecentPlayersOrTheSameIP() {
		// Both suppression flags are recomputed at every game start.
		notSendMissionScorePoints = false;
		notSendMissionTournamentPoints = false;

		int i;
		int j;

		// Fighting a drawn battle against another player from the same IP address gives zero Leaderboard and Tournament points.
		if (GameConfig.GetConfigValueAsBool("MultiplayerNoLeaderboardPointsForTheSameIP")) {
			// Any other starting player with the same non-empty public IP suppresses leaderboard
			// points. An empty local IP never matches.
			for (i = 0; i < allPlayersOnStart.Length; i++) {
				if (GetLocalPlayer() != null && allPlayersOnStart[i] != GetLocalPlayer() &&
					GetLocalPlayer().publicIP.Length > 0 && GetLocalPlayer().publicIP == allPlayersOnStart[i].publicIP)
				{
					notSendMissionScorePoints = true;
					Log("Leaderboard reset because the same publicIP");
				}
			}
		}
		if (GameConfig.GetConfigValueAsBool("MultiplayerNoTournamentPointsForTheSameIP")) {
			for (i = 0; i < allPlayersOnStart.Length; i++) {
				if (GetLocalPlayer() != null && allPlayersOnStart[i] != GetLocalPlayer() &&
					GetLocalPlayer().publicIP.Length > 0 && GetLocalPlayer().publicIP == allPlayersOnStart[i].publicIP)
				{
					notSendMissionTournamentPoints = true;
					Log("Tournament reset because the same publicIP");
				}
			}
		}

		int recentTimeSec;
		List<RecentPlayer> list;
		RecentPlayer r;

		// No Leaderboard points for this mission if mission had the same human player as this mission had at least N minutes ago.
		recentTimeSec = GameConfig.GetConfigValueAsInt("MultiplayerNoLeaderboardPointsForRecentPlayerTimeMin") * 60;
		if (recentTimeSec > 0) {
			list = ReadRecentPlayersList("RecentPlayersLeaderboard", recentTimeSec);

			for (i = 0; i < allPlayersOnStart.Length; i++) {
				if (GetLocalPlayer() != null && allPlayersOnStart[i] != GetLocalPlayer() && allPlayersOnStart[i].accountUID != 0) {
					for (j = 0; j < list.Count; j++) {
						if (allPlayersOnStart[i].accountUID == list[j].uid) {
							notSendMissionScorePoints = true;
							// Setting i to the length ends the outer loop after the first matching
							// opponent.
							i = allPlayersOnStart.Length;
							Log("Leaderboard points reset because the same recent player");
							break;
						}
					}
				}
			}

			// Every opponent with a known account is added with the current time, even when
			// already listed. Older duplicates drop out on later reads once they fall outside the
			// window.
			for (i = 0; i < allPlayersOnStart.Length; i++) {
				if (GetLocalPlayer() != null && allPlayersOnStart[i] != GetLocalPlayer() && allPlayersOnStart[i].accountUID != 0) {
					r = new RecentPlayer();
					r.uid = allPlayersOnStart[i].accountUID;
					r.time = System.DateTime.Now;
					list.Add(r);
				}
			}

			SaveRecentPlayersList("RecentPlayersLeaderboard", list);
		}

		// No Tournament points for this mission if mission had the same human player as this mission had at least N minutes ago.
		recentTimeSec = GameConfig.GetConfigValueAsInt("MultiplayerNoTournamentPointsForRecentPlayerTimeMin") * 60;
		if (recentTimeSec > 0) {
			list = ReadRecentPlayersList("RecentPlayersTournament", recentTimeSec);

			for (i = 0; i < allPlayersOnStart.Length; i++) {
				if (GetLocalPlayer() != null && allPlayersOnStart[i] != GetLocalPlayer() && allPlayersOnStart[i].accountUID != 0) {
					for (j = 0; j < list.Count; j++) {
						if (allPlayersOnStart[i].accountUID == list[j].uid) {
							notSendMissionTournamentPoints = true;
							i = allPlayersOnStart.Length;
							Log("Tournament points reset because the same recent player");
							break;
						}
					}
				}
			}

			for (i = 0; i < allPlayersOnStart.Length; i++) {
				if (GetLocalPlayer() != null && allPlayersOnStart[i] != GetLocalPlayer() && allPlayersOnStart[i].accountUID != 0) {
					r = new RecentPlayer();
					r.uid = allPlayersOnStart[i].accountUID;
					r.time = System.DateTime.Now;
					list.Add(r);
				}
			}

			SaveRecentPlayersList("RecentPlayersTournament", list);
		}
	}

	public void SendScoreToServer() {
		// Update player fairness rating
		bool fairnessPenalty;
		fairnessPenalty = false;
		// A fairness penalty applies to negative points, from cheating, or to zero points when
		// leaving is not exempt. Example: leaving mid-game against an honest human gives 0, which
		// is not exempt, so the player is penalized.
		if (finishMissionScorePoints < 0 || (finishMissionScorePoints == 0 && !IsExitGameWithoutFairnessPenalty()))
			fairnessPenalty = true;
		// A zero score from leaving a game that is not exempt becomes -1. A defeat stays 0,
		// because the defeat flag makes the exit exempt.
		if (finishMissionScorePoints == 0 && !IsExitGameWithoutPenalty())
			finishMissionScorePoints = -1;

		if (!gameConfig.onlyLANSession)
			Player.UpdateFairnessRatingOnEndMultiplayerGame(fairnessPenalty);

		if (!HaveScorePointsToSend(true))
			return;

		// Tournament points copy the score before either suppression flag can zero one of them.
		// Example: a victory against a same-IP opponent sends 0 leaderboard points and 1
		// tournament point unless the tournament flag is also set.
		finishMissionTournamentPoints = finishMissionScorePoints;

		if (notSendMissionScorePoints)
			finishMissionScorePoints = 0;

		if (notSendMissionTournamentPoints)
			finishMissionTournamentPoints = 0;

		// Marked as sent before the local player check, so the score is never submitted twice even
		// if that check returns early.
		scoreWasSendToServer = true;
		if (GetLocalPlayer() == null)
			return;
		var statType = MultiplayerConfig.race2LeaderboardScoreType[(int)GetLocalPlayer().gameplayInfo.GetRace()];

		MultiplayerWWW.SendPlayerScore(gameConfig != null && gameConfig.clansOnlyGame, notSendMissionScorePoints, finishMissionScorePoints,
			notSendMissionTournamentPoints, finishMissionTournamentPoints, statType,
			masterServerSessionID, masterServerSessionKey, null, null);
	}

	public bool GetChatSendToAll() { return sendChatToAll; }

	public void SetChatSendToAll(bool val) { sendChatToAll = val; }

	public void SendChat(string chat) {
		SendChat(chat, false);
	}

	public void SendChat(string chat, bool teamOnly) {
		// The sender's clan-tagged name is baked into the text, so receivers show it without
		// looking anything up.
		chat = GetNameWithClan(GetLocalPlayer()) + ": " + chat;

		sendStream.ClearWrite(chat, teamOnly);

		// A team message goes separately to every player on the sender's team, the sender
		// included. Without a local player it goes to everyone.
		if (teamOnly && GetLocalPlayer() != null) {
			for (int i = 0; i < players.Count; i++) {
				if (players[i].team == GetLocalPlayer().team) {
					var playerNum = (short)players[i].networkNum;
					if (session != null) session.SendR(playerNum, PacketType.Chat, sendStream);
				}
			}
		} else {
			if (session != null) session.SendR(SendTarget.All, PacketType.Chat, sendStream);
		}
	}

	public void Receive_Chat(short fromPlayerID, NetByteStream stream) {
		var chat = stream.Read<string>();
		var isChatTeamOnly = stream.Read<bool>();

		// The two lists are appended together, so the same index pairs a line with its team-only
		// flag.
		chatLines.Add(chat);
		chatLinesForTeamOnly.Add(isChatTeamOnly);

		// The lobby session UI gets the line while it exists; otherwise the in-game UI does.
		if (MultiplayerSession.instance)
			MultiplayerSession.instance.OnReceivedSessionChat(chat);
		else
			UI_Multiplayer.OnReceivedMultiplayerChat(chat, isChatTeamOnly);
	}

	public List<string> GetChatLines() {
		return chatLines;
	}

	public List<bool> GetChatLinesForTeamOnly() {
		return chatLinesForTeamOnly;
	}

	public void SendCheatingCheckValues() {
		if (!AntiCheat.IsCheckMultiplayerCheating()) {
			return;
		}
	}

	public void Receive_CheckCheatingValues(short fromPlayerID, NetByteStream stream) {
		var playerNum = stream.Read<int>();
		var ID = stream.Read<int>();
		var values = stream.Read<int[]>();

		CheckCheatingValues(playerNum, ID, values);
	}

	public void CheckCheatingValues(int playerNum, int ID, int[] values) {
		if (!AntiCheat.IsCheckMultiplayerCheating()) {
			return;
		}

		var player = FindPlayer(playerNum);
		if (player == null)
			Log("CheckCheatingValues pNum=" + playerNum + " - no player");
	}

	public void Receive_DetectedCheatingPlayer(short fromPlayerID, NetByteStream stream) {
		var networkNum = stream.Read<int>();
		var reason = stream.Read<string>();

		// Only a self-report is accepted: the flagged networkNum must be the sender's own.
		if (networkNum != fromPlayerID)
			return;

		var player = FindPlayer(networkNum);
		if (player == null)
			return;

		// Handled once per player. A local player reported here loses points at once with -1 and
		// the penalty path.
		if (!player.isDetectedCheating) {
			Log("Received player " + player.name + " detected cheating: " + reason);
			player.isDetectedCheating = true;

			string msg = null;
			if (player == GetLocalPlayer()) {
				finishMissionScorePoints = -1;
				SendScoreToServer();

				msg = Trl.Get("tMultiLocalPlayerIsCheating");
			} else {
				msg = Trl.GetFormat("tMultiOtherPlayerIsCheating", GetNameWithClan(player));
			}
			MessageBox.Show(msg);
		}
	}

	public void OnSpeedHackDetected() {
		if (!AntiCheat.IsCheckMultiplayerCheating()) {
			return;
		}

		// Reports the local player with a short reason text to SendTarget.All.
		sendStream.ClearWrite(LocalPlayerNum(), "Speed hack");
		if (session != null) session.SendR(SendTarget.All, PacketType.DetectedCheatingPlayer, sendStream);

		Log("Local player speed hack detected");
	}

	public void OnObscuredHackDetected() {
		if (!AntiCheat.IsCheckMultiplayerCheating()) {
			return;
		}

		sendStream.ClearWrite(LocalPlayerNum(), "obscured hack");
		if (session != null) session.SendR(SendTarget.All, PacketType.DetectedCheatingPlayer, sendStream);

		Log("Local player obscured hack detected");
	}

	public bool IsRevengePossible() {
		// A rematch is possible only while the roster is as large as it was at the start, meaning
		// nobody has left.
		return allPlayersOnStart != null && GetPlayers().Count == allPlayersOnStart.Length;
	}

	public bool IsRevengeRequestedByAnyPlayer() {
		for (int i = 0; i < GetPlayers().Count; i++)
			if (GetPlayers()[i].requestingRevenge)
				return true;
		return false;
	}

	public bool IsRevengeRequestedByLocalPlayer() {
		return GetLocalPlayer() != null && GetLocalPlayer().requestingRevenge;
	}

	public void RequestLocalPlayerRevenge() {
		// The local requestingRevenge flag is not set here; only Receive_RequestingRevenge sets
		// it.
		if (GetLocalPlayer() != null && !GetLocalPlayer().requestingRevenge) {
			sendStream.ClearWrite(LocalPlayerNum());
			if (session != null) session.SendR(SendTarget.All, PacketType.RequestingRevenge, sendStream);
		}
	}

	public void Receive_RequestingRevenge(short fromPlayerID, NetByteStream stream) {
		var playerNum = stream.Read<int>();
		if (playerNum != fromPlayerID)
			return;
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		// The flag stays set until ResetAllOnRestart clears it for the rematch.
		player.requestingRevenge = true;
	}

	// For side that wants to restart the game
	public void StepStartRevenge() {
		// Two server phases, run each LateUpdate. When every player requests revenge, the server
		// sends PrepareStartRevenge. When every player is then ready and no load is running, it
		// starts the rematch.
		if (!IsServer())
			return;

		if (!restartingRevenge && IsRevengePossible()) {
			// Starting restart only if all players require revenge
			for (int i = 0; i < GetPlayers().Count; i++)
				if (!GetPlayers()[i].requestingRevenge)
					return;

			restartingRevenge = true;
			// Sent with no payload; the receiver only checks that the server sent it.
			if (session != null) session.SendR(SendTarget.All, PacketType.PrepareStartRevenge);
		} else if (restartingRevenge && IsRevengePossible()) {
			// Waiting for ready
			for (int i = 0; i < GetPlayers().Count; i++)
				if (!GetPlayers()[i].readyStartRevenge)
					return;

			// StartGame also checks isReady and the player count, so the rematch waits until those
			// hold too.
			if (!loadingLevel)
				StartGame(true);
		}
	}

	public bool IsRestartingRevenge() {
		return restartingRevenge;
	}

	public void Receive_PrepareStartRevenge(short fromPlayerID, NetByteStream stream) {
		if (!IsSentByServer(fromPlayerID))
			return;
		// The player returns from the mission with the local result before the mission ends.
		// restartingRevenge then stops OnDestroy from ending it a second time.
		Player.BackFromMulti(IsLocalPlayerVictory() ? eBackFromMulti.Victory : (IsLocalPlayerDraw() ? eBackFromMulti.Draw : eBackFromMulti.Defeat));
		Player.EndMultiMission();
		restartingRevenge = true;
	}

	public void SetReadyLocalPlayerRevenge() {
		if (GetLocalPlayer() != null && !GetLocalPlayer().readyStartRevenge) {
			// A new seed from 0 to 32766 goes out with the ready signal. Receivers store it as
			// initHoldRand, and ResetAllOnRestart copies it into holdRand.
			var holdRand = (uint)Random.Range(0, 32767);
			sendStream.ClearWrite(LocalPlayerNum(), holdRand);
			if (session != null) session.SendR(SendTarget.All, PacketType.ReadyStartRevenge, sendStream);
		}
	}

	public void Receive_ReadyStartRevenge(short fromPlayerID, NetByteStream stream) {
		var playerNum = stream.Read<int>();
		var holdRand = stream.Read<uint>();
		if (playerNum != fromPlayerID)
			return;
		var player = FindPlayer(playerNum);
		if (player == null)
			return;
		player.initHoldRand = holdRand;
		player.readyStartRevenge = true;
	}

	public bool IsReadyStartRevengeByAnyPlayer() {

		for (int i = 0; i < GetPlayers().Count; i++)
			if (GetPlayers()[i].readyStartRevenge)
				return true;
		return false;
	}

	public bool IsReadyStartRevengeByLocalPlayer() {
		return GetLocalPlayer() != null && GetLocalPlayer().readyStartRevenge;
	}

	/// Only when no gameStarted (not recommended to use)
	public void RemovePlayerFromSessionByHost(int playerNetworkNum) {
		// Sent only to the target player. The receiver reads no payload; it only checks that the
		// sender is the server.
		sendStream.ClearWrite(LocalPlayerNum(), playerNetworkNum);
		var netPlayerNum = (short)playerNetworkNum;
		if (session != null) session.SendR(netPlayerNum, PacketType.RemoveFromSessionByHost, sendStream);
	}

	public void Receive_RemoveFromSessionByHost(short fromPlayerID, NetByteStream stream) {
		Log("Game RemoveFromSessionByHost");
		if (!IsSentByServer(fromPlayerID))
			return;
		if (MultiplayerSession.instance)
			MultiplayerSession.instance.OnRemoveFromSessionByHost();
	}

	//==========================

	public void SendEndTurn(eParty currParty, bool newTurn, int[] ctfCapturedTurns) {
		var partyNum = (short)currParty;

		// The party travels as a short. The captured-turns array is passed through unchanged.
		sendStream.ClearWrite(partyNum, newTurn, ctfCapturedTurns);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_EndTurn, sendStream);
	}

	public void Receive_Game_EndTurn(NetByteStream stream) {
		var currParty = (eParty)stream.Read<short>();
		var newTurn = stream.Read<bool>();
		var ctfCapturedTurns = stream.Read<int[]>();

		FightManager.instance.OnRemoteEndTurn(currParty, newTurn, ctfCapturedTurns);
	}

	public void SendTeleportCreateUnit(eParty party, int uid, Vector3 pos,
		eUpgrade upgrade, int upgradeLevel)
	{
		// Party, upgrade and coordinates become shorts, so positions lose their fractions.
		// Example: 3.7 arrives as 3, and -2.5 as -2.
		var partyNum = (short)party;
		var posX = (short)pos.x;
		var posY = (short)pos.y;
		var posZ = (short)pos.z;
		var upgradeNum = (short)upgrade;
		var upgradeLevelNum = (short)upgradeLevel;

		sendStream.ClearWrite(partyNum, uid, posX, posY, posZ, upgradeNum, upgradeLevelNum);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_TeleportCreateUnit, sendStream);
	}

	public void Receive_Game_TeleportCreateUnit(NetByteStream stream) {
		var party = (eParty)stream.Read<short>();
		var uid = stream.Read<int>();
		var pos = new Vector3();
		pos.x = stream.Read<short>();
		pos.y = stream.Read<short>();
		pos.z = stream.Read<short>();
		var upgrade = (eUpgrade)stream.Read<short>();
		int upgradeLevel = stream.Read<short>();

		Teleport.OnRemoteTeleportCreateUnit(party, uid, pos, upgrade, upgradeLevel);
	}

	public void SendCommandMove(Unit u, Vector3[] path) {
		// The path is packed as flat x, y, z triples of shorts. The receiver rebuilds Length / 3
		// points from them.
		var pathS = new short[path.Length * 3];
		for (int i = 0; i < path.Length; i++) {
			pathS[i * 3 + 0] = (short)path[i].x;
			pathS[i * 3 + 1] = (short)path[i].y;
			pathS[i * 3 + 2] = (short)path[i].z;
		}

		// A unit ID of 0 only logs an error; the packet is still sent.
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		sendStream.ClearWrite(u.GetMultiUID(), pathS);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_CommandMove, sendStream);
	}

	/// <summary>
	/// Reads all fields, then looks the unit up. If it is missing, the lookup is tried once more a
	/// frame later, in case an earlier packet is still creating it, before an error is logged.
	/// </summary>
	public IEnumerator Receive_Game_CommandMove(NetByteStream stream) {
		var uid = stream.Read<int>();
		var pathS = stream.Read<short[]>();

		var u = UnitManager.GetUnitByMultiUID(uid);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		var path = new Vector3[pathS.Length / 3];
		for (int i = 0; i < pathS.Length; i += 3) {
			path[i / 3].x = pathS[i + 0];
			path[i / 3].y = pathS[i + 1];
			path[i / 3].z = pathS[i + 2];
		}

		FightManager.instance.OnRemoteCommandMove(u, path);
	}

	public void SendFinishMove(Unit u, Vector3 uPos, float uDir) {
		var posX = (short)uPos.x;
		var posY = (short)uPos.y;
		var posZ = (short)uPos.z;
		// Direction is rounded to a whole number. Example: 89.6 is sent as 90.
		var dir = (short)Mathf.RoundToInt(uDir);
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		sendStream.ClearWrite(u.GetMultiUID(), posX, posY, posZ, dir);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_FinishMove, sendStream);
	}

	public IEnumerator Receive_Game_FinishMove(NetByteStream stream) {
		var uid = stream.Read<int>();
		var uPos = new Vector3();
		uPos.x = stream.Read<short>();
		uPos.y = stream.Read<short>();
		uPos.z = stream.Read<short>();
		// Direction arrives as a short and is widened to float.
		float uDir = stream.Read<short>();

		var u = UnitManager.GetUnitByMultiUID(uid);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		FightManager.instance.OnRemoteFinishMove(u, uPos, uDir);
	}

	public void SendCommandUndoMove(Unit u, Vector3 uPos, float uDir, int uRange) {
		var posX = (short)uPos.x;
		var posY = (short)uPos.y;
		var posZ = (short)uPos.z;
		var dir = (short)Mathf.RoundToInt(uDir);
		// The range travels as a short next to the position and direction the unit goes back to.
		var range = (short)uRange;
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		sendStream.ClearWrite(u.GetMultiUID(), posX, posY, posZ, dir, range);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_CommandUndoMove, sendStream);
	}

	public IEnumerator Receive_Game_CommandUndoMove(NetByteStream stream) {
		var uid = stream.Read<int>();
		var uPos = new Vector3();
		uPos.x = stream.Read<short>();
		uPos.y = stream.Read<short>();
		uPos.z = stream.Read<short>();
		float uDir = stream.Read<short>();
		int uRange = stream.Read<short>();

		var u = UnitManager.GetUnitByMultiUID(uid);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		FightManager.instance.OnRemoteCommandUndoMove(u, uPos, uDir, uRange);
	}

	public void SendCommandAttack(Unit attacker, Unit defender) {
		if (attacker.GetMultiUID() == 0)
			Debug.LogError("attacker.GetMultiUID() == 0");
		if (defender.GetMultiUID() == 0)
			Debug.LogError("defender.GetMultiUID() == 0");
		sendStream.ClearWrite(attacker.GetMultiUID(), defender.GetMultiUID());
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_CommandAttack, sendStream);
	}

	/// <summary>
	/// The attacker and the defender each get their own one-frame retry, so applying the attack can
	/// wait up to two frames.
	/// </summary>
	public IEnumerator Receive_Game_CommandAttack(NetByteStream stream) {
		var uidA = stream.Read<int>();
		var uidD = stream.Read<int>();

		var attacker = UnitManager.GetUnitByMultiUID(uidA);

		if (!attacker) {
			yield return null;
			attacker = UnitManager.GetUnitByMultiUID(uidA);
		}

		if (!attacker) {
			Debug.LogError("Unit missing " + uidA);
			yield break;
		}

		var defender = UnitManager.GetUnitByMultiUID(uidD);

		if (!defender) {
			yield return null;
			defender = UnitManager.GetUnitByMultiUID(uidD);
		}

		if (!defender) {
			Debug.LogError("Unit missing " + uidD);
			yield break;
		}

		FightManager.instance.OnRemoteCommandAttack(attacker, defender);
	}

	public void SendFinishAttack(Unit u) {
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		sendStream.ClearWrite(u.GetMultiUID());
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_FinishAttack, sendStream);
	}

	public IEnumerator Receive_Game_FinishAttack(NetByteStream stream) {
		var uid = stream.Read<int>();

		var u = UnitManager.GetUnitByMultiUID(uid);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		FightManager.instance.OnRemoteFinishAttack(u);
	}

	public void SendCommandHeal(Unit attacker, Unit defender) {
		if (attacker.GetMultiUID() == 0)
			Debug.LogError("attacker.GetMultiUID() == 0");
		if (defender.GetMultiUID() == 0)
			Debug.LogError("defender.GetMultiUID() == 0");
		sendStream.ClearWrite(attacker.GetMultiUID(), defender.GetMultiUID());
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_CommandHeal, sendStream);
	}

	public IEnumerator Receive_Game_CommandHeal(NetByteStream stream) {
		var uidA = stream.Read<int>();
		var uidD = stream.Read<int>();

		var attacker = UnitManager.GetUnitByMultiUID(uidA);

		if (!attacker) {
			yield return null;
			attacker = UnitManager.GetUnitByMultiUID(uidA);
		}

		if (!attacker) {
			Debug.LogError("Unit missing " + uidA);
			yield break;
		}

		var defender = UnitManager.GetUnitByMultiUID(uidD);

		if (!defender) {
			yield return null;
			defender = UnitManager.GetUnitByMultiUID(uidD);
		}

		if (!defender) {
			Debug.LogError("Unit missing " + uidD);
			yield break;
		}

		FightManager.instance.OnRemoteCommandHeal(attacker, defender);
	}

	public void SendFinishHeal(Unit u) {
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		sendStream.ClearWrite(u.GetMultiUID());
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_FinishHeal, sendStream);
	}

	public IEnumerator Receive_Game_FinishHeal(NetByteStream stream) {
		var uid = stream.Read<int>();

		var u = UnitManager.GetUnitByMultiUID(uid);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		FightManager.instance.OnRemoteFinishHeal(u);
	}

	// Update total dealt and received damage for local party sending PacketType.Game_HitHP
	public void SendHitHP(Unit u, Unit attacker, Unit shooter, float dam, float HP) {
		// Damage counts toward the local totals only when the shooter and the target are enemies.
		// It counts as dealt when the local party shot, and as received when the local party was
		// hit.
		if (u != null && shooter != null && Party.AreEnemies((int)shooter.party, (int)u.party)) {
			if (shooter.party == Party.GetLocalPlayerParty()) totalDealtDamage += dam;
			else if (u.party == Party.GetLocalPlayerParty()) totalReceivedDamage += dam;
		}
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		if (attacker && attacker.GetMultiUID() == 0)
			Debug.LogError("attacker.GetMultiUID() == 0");
		if (shooter && shooter.GetMultiUID() == 0)
			Debug.LogError("shooter.GetMultiUID() == 0");
		// A missing attacker or shooter is sent as ID 0. The receiver treats 0 as no unit.
		sendStream.ClearWrite(u.GetMultiUID(), attacker == null ? 0 : attacker.GetMultiUID(), shooter == null ? 0 : shooter.GetMultiUID(), dam, HP);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_HitHP, sendStream);
	}

	public IEnumerator Receive_Game_HitHP(NetByteStream stream) {
		var uid = stream.Read<int>();
		var uidA = stream.Read<int>();
		var uidS = stream.Read<int>();
		var dam = stream.Read<float>();
		var HP = stream.Read<float>();

		var u = UnitManager.GetUnitByMultiUID(uid);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		Unit attacker = null;
		// Attacker and shooter are only looked up for non-zero IDs, each with its own one-frame
		// retry.
		if (uidA != 0) {
			attacker = UnitManager.GetUnitByMultiUID(uidA);

			if (!attacker) {
				yield return null;
				attacker = UnitManager.GetUnitByMultiUID(uidA);
			}

			if (!attacker) {
				Debug.LogError("Unit missing " + uidA);
				yield break;
			}
		}

		Unit shooter = null;
		if (uidS != 0) {
			shooter = UnitManager.GetUnitByMultiUID(uidS);

			if (!shooter) {
				yield return null;
				shooter = UnitManager.GetUnitByMultiUID(uidS);
			}

			if (!shooter) {
				Debug.LogError("Unit missing " + uidS);
				yield break;
			}
		}

		// The same counting is repeated for remote hits, so the totals include damage reported by
		// other peers.
		if (u != null && shooter != null && Party.AreEnemies((int)shooter.party, (int)u.party)) {
			if (shooter.party == Party.GetLocalPlayerParty()) totalDealtDamage += dam;
			else if (u.party == Party.GetLocalPlayerParty()) totalReceivedDamage += dam;
		}
		// The sender's damage and resulting HP are applied as they are; the receiver does not
		// recompute them.
		u.OnRemoteHitHP(attacker, shooter, dam, HP);
	}

	public void SendHealHP(Unit u, float HP, bool resolveDeath) {
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		sendStream.ClearWrite(u.GetMultiUID(), HP, resolveDeath);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_HealHP, sendStream);
	}

	public IEnumerator Receive_Game_HealHP(NetByteStream stream) {
		var uid = stream.Read<int>();
		var HP = stream.Read<float>();
		var resolveDeath = stream.Read<bool>();

		var u = UnitManager.GetUnitByMultiUID(uid);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		u.OnRemoteHealHP(HP, resolveDeath);
	}

	// =================
	public void SendCastScroll(Unit caster, int castCount, eParty casterParty, int scrollID, Unit target, Vector3 pos,
		int rseed, int summonedUID)
	{
		// Cast count, party, scroll ID and position shrink to shorts. The random seed and the
		// summoned unit ID stay full ints.
		var castCountTmp = (short)castCount;
		var casterPartyTmp = (short)casterParty;
		var scrollIDTmp = (short)scrollID;
		var posX = (short)pos.x;
		var posY = (short)pos.y;
		var posZ = (short)pos.z;

		if (caster.GetMultiUID() == 0)
			Debug.LogError("caster.GetMultiUID() == 0");
		sendStream.ClearWrite(caster.GetMultiUID(), castCountTmp, casterPartyTmp, scrollIDTmp, target == null ? 0 : target.GetMultiUID(), posX, posY, posZ,
			rseed, summonedUID);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_CastScroll, sendStream);
	}

	public IEnumerator Receive_Game_CastScroll(NetByteStream stream) {
		var uid = stream.Read<int>();
		int castCount = stream.Read<short>();
		var casterParty = (eParty)stream.Read<short>();
		int scrollID = stream.Read<short>();
		var targetUID = stream.Read<int>();
		var pos = new Vector3();
		pos.x = stream.Read<short>();
		pos.y = stream.Read<short>();
		pos.z = stream.Read<short>();
		var rseed = stream.Read<int>();
		var summonedUID = stream.Read<int>();

		var caster = UnitManager.GetUnitByMultiUID(uid);

		if (!caster) {
			yield return null;
			caster = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!caster) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		// A target ID of 0 means no target unit, for example a cast aimed only at a position.
		Unit target = null;
		if (targetUID != 0) {
			target = UnitManager.GetUnitByMultiUID(targetUID);

			if (!target) {
				yield return null;
				target = UnitManager.GetUnitByMultiUID(targetUID);
			}

			if (!target) {
				Debug.LogError("Unit missing " + targetUID);
				yield break;
			}
		}

		// Ignored when no ScrollManager exists in the scene.
		if (ScrollManager.instance)
			ScrollManager.instance.OnRemoteCastScroll(caster, castCount, casterParty, scrollID, target, pos, rseed, summonedUID);
	}

	public void SendAddScroll(Unit u, int id, int turns, int param1, eParty currTurnOfParty) {
		var idTmp = (short)id;
		var turnsTmp = (short)turns;
		// Only param1 is clamped into short range, so 40000 arrives as 32767. ID and turns are
		// cast without clamping.
		var param1Tmp = (short)Mathf.Clamp(param1, -32768, 32767);
		var currTurnOfPartyTmp = (short)currTurnOfParty;
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		sendStream.ClearWrite(u.GetMultiUID(), idTmp, turnsTmp, param1Tmp, currTurnOfPartyTmp);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_AddScroll, sendStream);
	}

	public IEnumerator Receive_Game_AddScroll(NetByteStream stream) {
		var uid = stream.Read<int>();
		int id = stream.Read<short>();
		int turns = stream.Read<short>();
		int param1 = stream.Read<short>();
		var currTurnOfParty = (eParty)stream.Read<short>();

		var u = UnitManager.GetUnitByMultiUID(uid);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uid);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uid);
			yield break;
		}

		u.OnRemoteAddScroll(id, turns, param1, currTurnOfParty);
	}

	// Use SendJoin in mp
	public void SendJoin(Unit u, Unit t, int count, int maxCount, float HP, float maxHP) {
		// Counts travel as shorts; HP and maxHP stay floats.
		var countTmp = (short)count;
		var maxCountTmp = (short)maxCount;
		if (u.GetMultiUID() == 0)
			Debug.LogError("u.GetMultiUID() == 0");
		if (t.GetMultiUID() == 0)
			Debug.LogError("t.GetMultiUID() == 0");
		sendStream.ClearWrite(u.GetMultiUID(), t.GetMultiUID(), countTmp, maxCountTmp, HP, maxHP);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_SendJoin, sendStream);
	}

	public IEnumerator Receive_Game_SendJoin(NetByteStream stream) {
		var uidU = stream.Read<int>();
		var uidT = stream.Read<int>();
		int count = stream.Read<short>();
		int maxCount = stream.Read<short>();
		var HP = stream.Read<float>();
		var maxHP = stream.Read<float>();

		var u = UnitManager.GetUnitByMultiUID(uidU);

		if (!u) {
			yield return null;
			u = UnitManager.GetUnitByMultiUID(uidU);
		}

		if (!u) {
			Debug.LogError("Unit missing " + uidU);
			yield break;
		}

		// The target gets its own one-frame retry after the joining unit has been found.
		var t = UnitManager.GetUnitByMultiUID(uidT);

		if (!t) {
			yield return null;
			t = UnitManager.GetUnitByMultiUID(uidT);
		}

		if (!t) {
			Debug.LogError("Unit missing " + uidT);
			yield break;
		}

		u.OnRemoteJoin(t, count, maxCount, HP, maxHP);
	}
	// =================

	// Scroll, gold chests in multiplayer
	public void SendChestOpened(eParty party, Vector3 pos, int scroll, int scrollCount, int scroll2, int scroll2Count,
		int gold)
	{
		// A chest is identified by its owner party and its position. Scroll IDs, counts and gold
		// all travel as shorts.
		var partyTmp = (short)party;
		var posX = (short)pos.x;
		var posY = (short)pos.y;
		var posZ = (short)pos.z;
		var scrollTmp = (short)scroll;
		var scrollCountTmp = (short)scrollCount;
		var scroll2Tmp = (short)scroll2;
		var scroll2CountTmp = (short)scroll2Count;
		var goldTmp = (short)gold;
		sendStream.ClearWrite(partyTmp, posX, posY, posZ, scrollTmp, scrollCountTmp, scroll2Tmp, scroll2CountTmp, goldTmp);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_ChestOpened, sendStream);
	}

	public void Receive_Game_ChestOpened(NetByteStream stream) {
		var party = (eParty)stream.Read<short>();
		var pos = new Vector3();
		pos.x = stream.Read<short>();
		pos.y = stream.Read<short>();
		pos.z = stream.Read<short>();
		int scroll = stream.Read<short>();
		int scrollCount = stream.Read<short>();
		int scroll2 = stream.Read<short>();
		int scroll2Count = stream.Read<short>();
		int gold = stream.Read<short>();

		// Applied at once without a coroutine, since no unit lookup is needed.
		Chest.OnRemoteChestOpened(party, pos, scroll, scrollCount, scroll2, scroll2Count, gold);
	}

	// Gate can change party in multiplayer when multiplayer battle is started
	public void SendGateChangedParty(Vector3 pos, eParty party) {
		// A gate is identified only by its position, so the receiver finds it from the shortened
		// coordinates.
		var posX = (short)pos.x;
		var posY = (short)pos.y;
		var posZ = (short)pos.z;
		var partyTmp = (short)party;
		sendStream.ClearWrite(posX, posY, posZ, partyTmp);
		if (session != null) session.SendR(SendTarget.Others, PacketType.Game_GateChangedParty, sendStream);
	}

	public void Receive_Game_GateChangedParty(NetByteStream stream) {
		var pos = new Vector3();
		pos.x = stream.Read<short>();
		pos.y = stream.Read<short>();
		pos.z = stream.Read<short>();
		var party = (eParty)stream.Read<short>();

		Gate.OnRemoteGateChangedParty(pos, party);
	}
}
