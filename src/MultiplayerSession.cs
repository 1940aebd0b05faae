using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HomeNet;

/// <summary>
/// The multiplayer lobby: shows one screen at a time, creates, lists and joins sessions through
/// HomeNet and the master server, runs quick start, and creates MultiplayerGame for the session.
/// The screens are objects of the lobby scene set in the inspector.
/// </summary>
[System.Serializable]
public class MultiplayerSession : MonoBehaviour
{
	[System.NonSerialized]
	public static MultiplayerSession instance;

	public GameObject startScreen;
	public GameObject playerScoreScreen;
	public GameObject leaderboardsScreen;
	public GameObject tournamentsScreen;
	public GameObject settingsScreen;
	public GameObject startGameScreen;
	public GameObject waitForQuickStartScreen;
	public GameObject manualLaunchSessionScreen;
	public GameObject manualSessionsListScreen;
	public GameObject gameRulesScreen;
	public GameObject clanSetupScreen;
	public MultiplayerClanMainScreen clanMainScreen;
	public MultiplayerInfoScreen infoScreen;		// info and failure messages, clan rules
	public MultiplayerGlobalChat globalChat;		// on an always active object; its keyboards are the screen
	public ChatScreenKeyboard sessionChatKeyboard;
	public GameObject infoBox;						// "processing" box over the screens
	public TextMesh infoBoxText;
	public float quickStartRefreshHostsTime = 5;	// seconds between master lists while waiting alone

	[System.NonSerialized]
	private static bool startupInitialized = false;		// MultiplayerConfig.StartupInitialize runs once
	[System.NonSerialized]
	private static List<uint> playersTempRemovedFromSession = new List<uint>();

	protected UIState uiState = UIState.startScreen;
	protected SessionState sessionState = SessionState.nothing;
	protected bool quickStartMode;
	protected MultiplayerGameConfig gameConfig;
	protected NetSession netSession;
	protected Networking eventsNetworking;		// the Networking whose events are registered
	protected List<NetSessionInfo> hostsFromMaster = new List<NetSessionInfo>();
	protected bool gettingHostsFromMaster;
	protected bool haveMoreHostsFromMaster;
	protected float lastHostsRequestTime;
	protected bool quickGameStarted;
	protected bool shownRegisterFailed;
	protected bool leavingMultiplayer;
	protected UIState infoBackState = UIState.startScreen;
	protected int infoBoxCounter;
	protected int shownInfoBoxId = -1;

	[System.NonSerialized]
	private static string[] badWords;

	public virtual void Awake()
	{
		instance = this;
	}

	public virtual void Start()
	{
		if (!startupInitialized)
		{
			startupInitialized = true;
			MultiplayerConfig.StartupInitialize();
		}
		Player.StepMultiplayerFairnessRating();
		MultiplayerConfig.SetupHomeNetConfig();
		if (infoBox)
			infoBox.SetActive(false);
		if (sessionChatKeyboard)
			sessionChatKeyboard.gameObject.SetActive(false);
		if (HasValidPlayerName())
			SetUIState(UIState.startScreen);
		else
			ShowInfo(UIState.infoChangePlayerName, Trl.Get("tNetInfoChangePlayerName"), UIState.settingsScreen);
	}

	public virtual void OnDestroy()
	{
		UnregisterEvents();
		if (instance == this)
			instance = null;
	}

	public virtual void Update()
	{
		if (netSession == null || MultiplayerGame.instance == null)
			return;

		if (netSession.IsMasterRegisterFailed() && !shownRegisterFailed)
		{
			shownRegisterFailed = true;
			LeaveSession();
			ShowInfo(UIState.failedInfoRegisterServer, Trl.Get("tNetFailedRegisterSessionOnMaster"), UIState.startScreen);
			return;
		}

		if (!quickStartMode || !netSession.IsServer())
			return;

		// A quick start game starts by itself once the session is full.
		if (!quickGameStarted && MultiplayerGame.instance.GetPlayers().Count >= gameConfig.playersCount && MultiplayerGame.instance.AreAllPlayersReady())
		{
			quickGameStarted = true;
			MultiplayerGame.instance.StartGame();
		}

		// While nobody has joined, other sessions on the master are offered on the wait screen.
		if (MultiplayerGame.instance.GetPlayers().Count <= 1 && !gettingHostsFromMaster && Time.time - lastHostsRequestTime > quickStartRefreshHostsTime)
			RequestHostsFromMaster(false);
	}

	// ---- screens ----

	protected GameObject[] GetScreens()
	{
		return new GameObject[] { startScreen, playerScoreScreen, leaderboardsScreen, tournamentsScreen, settingsScreen, startGameScreen,
			waitForQuickStartScreen, manualLaunchSessionScreen, manualSessionsListScreen, gameRulesScreen, clanSetupScreen,
			clanMainScreen ? clanMainScreen.gameObject : null, infoScreen ? infoScreen.gameObject : null };
	}

	protected GameObject GetScreen(UIState state)
	{
		switch (state)
		{
			case UIState.startScreen: return startScreen;
			case UIState.playerScoreScreen: return playerScoreScreen;
			case UIState.leaderboardsScreen: return leaderboardsScreen;
			case UIState.tournamentsScreen: return tournamentsScreen;
			case UIState.settingsScreen: return settingsScreen;
			case UIState.startGameScreen: return startGameScreen;
			case UIState.waitForQuickStartScreen: return waitForQuickStartScreen;
			case UIState.manualLaunchSessionScreen: return manualLaunchSessionScreen;
			case UIState.manualSessionsListScreen: return manualSessionsListScreen;
			case UIState.gameRulesScreen: return gameRulesScreen;
			case UIState.clanSetupScreen: return clanSetupScreen;
			case UIState.clanMainScreen: return clanMainScreen ? clanMainScreen.gameObject : null;
			case UIState.globalChat: return null;
			default: return infoScreen ? infoScreen.gameObject : null;	// the info states
		}
	}

	/// <summary>
	/// Hides every other screen first, so OnDisable runs before the shown screen's OnEnable.
	/// </summary>
	public virtual void SetUIState(UIState state)
	{
		uiState = state;
		GameObject target = GetScreen(state);
		foreach (GameObject screen in GetScreens())
			if (screen && screen != target)
				screen.SetActive(false);
		if (target)
			target.SetActive(true);
	}

	public virtual UIState GetUIState()
	{
		return uiState;
	}

	/// <summary>
	/// Shows a message on the info screen; its Back goes to backState.
	/// </summary>
	protected virtual void ShowInfo(UIState state, string text, UIState backState)
	{
		SetUIState(state);
		infoBackState = backState;
		if (infoScreen)
			infoScreen.Show(text);
	}

	public virtual void OnBackFromInfoScreen()
	{
		if (sessionState == SessionState.joiningToSession || sessionState == SessionState.waitingForSessionsListFromMaster)
			LeaveSession();
		SetUIState(infoBackState);
	}

	public virtual void OnBackToStartScreen()
	{
		SetUIState(UIState.startScreen);
	}

	public virtual IEnumerator OnBackFromStartScreen()
	{
		if (leavingMultiplayer)
			yield break;
		leavingMultiplayer = true;
		LeaveSession();
		const float fadeTime = 1.0f;
		MUI_Fade.Out(fadeTime);
		yield return new WaitForSeconds(fadeTime - 0.05f);
		UI_Multiplayer.BackFromMissionToBase(eBackFromMulti.BackFromSessionMenu);
	}

	public virtual void OnShowPlayerScoreScreen() { SetUIState(UIState.playerScoreScreen); }
	public virtual void OnShowLeaderboardsScreen() { SetUIState(UIState.leaderboardsScreen); }
	public virtual void OnShowTournamentsScreen() { SetUIState(UIState.tournamentsScreen); }
	public virtual void OnShowSettingsScreen() { SetUIState(UIState.settingsScreen); }
	public virtual void OnShowGameRulesScreen() { SetUIState(UIState.gameRulesScreen); }
	public virtual void OnBackFromStartGameScreen() { SetUIState(UIState.startScreen); }
	public virtual void OnBackFromGlobalChat() { SetUIState(UIState.startScreen); }

	public virtual void OnOpenGlobalChat()
	{
		SetUIState(UIState.globalChat);
		globalChat.OpenChat();
	}

	/// <summary>
	/// Settings left without a usable player name: multiplayer can't be played, so the lobby is left.
	/// </summary>
	public virtual void OnBackFromSettingsNoPlayerName()
	{
		StartCoroutine(OnBackFromStartScreen());
	}

	public virtual void ShowInfoPlayerNameMessage(string msg)
	{
		ShowInfo(UIState.infoChangePlayerName, msg, UIState.settingsScreen);
	}

	protected static bool HasValidPlayerName()
	{
		string name = CloudSave_UserSession.logged_player_name;
		return name.Length > 0 && name.IndexOf(MultiplayerConfig.clanTagMarkBeg) < 0 && name.IndexOf(MultiplayerConfig.clanTagMarkEnd) < 0;
	}

	// ---- clans ----

	/// <summary>
	/// A member sees the clan's main screen; a player with no clan answers the first clan that
	/// invited him, else the clan setup screen creates one.
	/// </summary>
	public virtual void OnShowClanScreen()
	{
		if (CloudSave_UserSession.logged_clan_id != 0u)
		{
			ShowClanMainScreen(CloudSave_UserSession.logged_clan_id, null, UIState.startScreen);
			return;
		}
		int box = ShowInfoBox(Trl.Get("tNetClanProcessingWWWRequest"));
		MultiplayerWWW.GetClanInvites(
			(ClanInfo[] invites) => {
				HideInfoBox(box);
				if (invites.Length == 0)
					SetUIState(UIState.clanSetupScreen);
				else
					ShowMessageBox(Trl.GetFormat("tNetClanInvitation", MultiplayerConfig.ClanTag(invites[0].tag) + " " + invites[0].name),
						MultiMessageBoxButtons.Yes_No, new BoolCallable(accept => InviteToClanReply(invites[0], accept)));
			},
			(MultiplayerWWWErrorCode e) => {
				HideInfoBox(box);
				ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null);
			});
	}

	/// <summary>
	/// Once answered, the clan screen shows again: the clan joined, or the next invitation.
	/// </summary>
	protected virtual void InviteToClanReply(ClanInfo clan, bool accept)
	{
		MultiplayerWWW.InviteToClanReply(clan, accept,
			(WWWReplyResult result) => {
				if (result == WWWReplyResult.OK)
					OnShowClanScreen();
				else
					ShowMessageBox(MultiplayerClanMainScreen.GetResultText(result), MultiMessageBoxButtons.Close, null);
			},
			(MultiplayerWWWErrorCode e) => ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null));
	}

	public virtual void OnShowClanRulesScreen()
	{
		ShowInfo(UIState.clanRulesScreen, Trl.Get("tNetClanRules"), UIState.clanSetupScreen);
	}

	/// <summary>
	/// The clan's main screen shows the clan, asked from the backend when clanInfo is null; Back
	/// returns to backState.
	/// </summary>
	public virtual void ShowClanMainScreen(uint clanId, ClanInfo clanInfo, UIState backState)
	{
		clanMainScreen.SetClan(clanId, clanInfo, backState);
		SetUIState(UIState.clanMainScreen);
	}

	// ---- message and info boxes ----

	public virtual void ShowMessageBox(string text, MultiMessageBoxButtons buttons, Boo.Lang.ICallable callback)
	{
		bool yesno = buttons == MultiMessageBoxButtons.Yes_No || buttons == MultiMessageBoxButtons.OK_Cancel;
		MessageBox.Show(text, yesno, buttons == MultiMessageBoxButtons.OK_Cancel, callback);
	}

	/// <summary>
	/// Shows the info box and returns its id; HideInfoBox with an older id does nothing.
	/// </summary>
	public virtual int ShowInfoBox(string text)
	{
		shownInfoBoxId = ++infoBoxCounter;
		if (infoBoxText)
			infoBoxText.text = text;
		if (infoBox)
			infoBox.SetActive(true);
		return shownInfoBoxId;
	}

	public virtual void HideInfoBox(int id)
	{
		if (id != shownInfoBoxId)
			return;
		shownInfoBoxId = -1;
		if (infoBox)
			infoBox.SetActive(false);
	}

	// ---- networking ----

	public virtual void CreateNetworking()
	{
		if (!Networking.Instance)
		{
			GameObject go = new GameObject("Networking");
			go.AddComponent(typeof(Networking));
		}
		if (eventsNetworking != Networking.Instance)
		{
			UnregisterEvents();
			eventsNetworking = Networking.Instance;
			eventsNetworking.joinSessionCompleted += Event_joinSessionCompleted;
			eventsNetworking.destroyedSession += Event_destroyedSession;
			eventsNetworking.receivedMasterServerSession += Event_receivedMasterServerSession;
			eventsNetworking.finishedReceiveMasterServerSessions += Event_finishedReceiveMasterServerSessions;
		}
	}

	protected void UnregisterEvents()
	{
		if (!eventsNetworking)
			return;
		eventsNetworking.joinSessionCompleted -= Event_joinSessionCompleted;
		eventsNetworking.destroyedSession -= Event_destroyedSession;
		eventsNetworking.receivedMasterServerSession -= Event_receivedMasterServerSession;
		eventsNetworking.finishedReceiveMasterServerSessions -= Event_finishedReceiveMasterServerSessions;
		eventsNetworking = null;
	}

	public virtual NetSession GetNetSession()
	{
		return netSession;
	}

	public virtual SessionState GetCurrentSessionState()
	{
		return sessionState;
	}

	public virtual MultiplayerGameConfig GetGameConfig()
	{
		return gameConfig;
	}

	public virtual bool IsCurrQuickStartGameMode()
	{
		return quickStartMode;
	}

	/// <summary>
	/// Ends the current session and its game. The game object goes at the end of the frame and shuts
	/// the Networking down then, so a new session waits a frame (see RestartAndJoin).
	/// </summary>
	protected virtual void LeaveSession()
	{
		netSession = null;
		sessionState = SessionState.nothing;
		quickGameStarted = false;
		shownRegisterFailed = false;
		if (sessionChatKeyboard)
			sessionChatKeyboard.gameObject.SetActive(false);
		if (MultiplayerGame.instance)
			MultiplayerGame.ShutdownNetwork();
		else if (Networking.Instance)
			Networking.Instance.GracefulDestroy();
		UnregisterEvents();
	}

	// ---- starting: quick play or a new session ----

	public virtual void OnQuickPlayGameFromStartScreen()
	{
		quickStartMode = true;
		SetUIState(UIState.startGameScreen);
	}

	public virtual void OnCreateSessionFromStartScreen()
	{
		quickStartMode = false;
		SetUIState(UIState.startGameScreen);
	}

	/// <summary>
	/// From the start game screen: quick start looks for a matching session on the master first;
	/// otherwise a new session is created and its launch screen shown.
	/// </summary>
	public virtual void StartGame(MultiplayerGameConfig config)
	{
		gameConfig = new MultiplayerGameConfig();
		gameConfig.Copy(config);
		if (quickStartMode)
		{
			sessionState = SessionState.waitingForSessionsListFromMaster;
			RequestHostsFromMaster(false);
			SetUIState(UIState.waitForQuickStartScreen);
		}
		else
		{
			CreateSessionAndGame();
			SetUIState(UIState.manualLaunchSessionScreen);
		}
	}

	protected virtual void CreateSessionAndGame()
	{
		CreateNetworking();
		playersTempRemovedFromSession.Clear();
		string[] customParams = new string[4];
		customParams[(int)eCustomParamsAssignment.HostName] = gameConfig.localPlayerName;
		customParams[(int)eCustomParamsAssignment.GameConfig] = GetCustomParamsFromSessionConfig(gameConfig);
		customParams[(int)eCustomParamsAssignment.BannedPlayerIDs] = GetBannedPlayersCustomParamsList();
		customParams[(int)eCustomParamsAssignment.HostAccountID] = CloudSave_UserSession.logged_account_id.ToString();
		netSession = Networking.Instance.CreateSession(gameConfig.playersCount, customParams, !gameConfig.onlyLANSession);
		netSession.acceptJoin = AcceptJoin;
		sessionState = SessionState.createdSession;
		CreateGame(gameConfig);
	}

	protected virtual void CreateGame(MultiplayerGameConfig config)
	{
		GameObject go = new GameObject("MultiplayerGame");
		MultiplayerGame game = go.AddComponent(typeof(MultiplayerGame)) as MultiplayerGame;
		game.Init(config, quickStartMode);
		if (quickStartMode)
			game.SetLocalPlayerReady(true);
	}

	/// <summary>
	/// On the server: a joining game sends "accountId,clanId"; banned and removed players, and
	/// players of other clans in a clans-only game, are refused.
	/// </summary>
	protected virtual bool AcceptJoin(string joinParams)
	{
		string[] parts = joinParams.Split(',');
		uint accountId = 0;
		uint clanId = 0;
		if (parts.Length >= 2)
		{
			uint.TryParse(parts[0], out accountId);
			uint.TryParse(parts[1], out clanId);
		}
		if (accountId != 0 && (Player.IsNetBannedPlayerID(accountId) || playersTempRemovedFromSession.Contains(accountId)))
			return false;
		if (MultiplayerGame.instance && !MultiplayerGame.instance.CanPlayerJoinClansOnlyGame(accountId, clanId))
			return false;
		return true;
	}

	// ---- the session list ----

	public virtual void OnJoinSessionFromStartScreen()
	{
		quickStartMode = false;
		RequestHostsFromMaster(false);
		SetUIState(UIState.manualSessionsListScreen);
	}

	public virtual void OnBackFromManualSessionListScreen()
	{
		SetUIState(UIState.startScreen);
	}

	protected virtual void RequestHostsFromMaster(bool more)
	{
		CreateNetworking();
		if (!more)
			hostsFromMaster = new List<NetSessionInfo>();
		gettingHostsFromMaster = true;
		lastHostsRequestTime = Time.time;
		Networking.Instance.RequestMasterServerSessions(more ? hostsFromMaster.Count : 0, MultiplayerConfig.getMaxSessionsFromMaster);
	}

	public virtual void RequestMoreManualHostsFromMaster()
	{
		RequestHostsFromMaster(true);
	}

	public virtual List<NetSessionInfo> GetListHostsFromMaster()
	{
		return hostsFromMaster;
	}

	public virtual bool IsGettingHostsFromMaster()
	{
		return gettingHostsFromMaster;
	}

	public virtual bool HaveMoreHostsFromMaster()
	{
		return haveMoreHostsFromMaster;
	}

	protected void Event_receivedMasterServerSession(NetSessionInfo info)
	{
		// The own session is not offered.
		if (netSession != null && netSession.IsServer() && info.masterServerSessionID == netSession.GetSessionInfo().masterServerSessionID)
			return;
		hostsFromMaster.Add(info);
	}

	protected void Event_finishedReceiveMasterServerSessions(bool timeout, bool haveMoreSessions, int versionDiff)
	{
		gettingHostsFromMaster = false;
		haveMoreHostsFromMaster = haveMoreSessions;
		// A newer game version on the master and nothing for this one: this game must be updated.
		if (versionDiff > 0 && hostsFromMaster.Count == 0 && sessionState != SessionState.createdSession)
		{
			sessionState = SessionState.nothing;
			ShowInfo(UIState.failedInfoInvalidMasterServerVersion, Trl.Get("tNetInvalidMasterServerVersion"), UIState.startScreen);
			return;
		}
		if (sessionState != SessionState.waitingForSessionsListFromMaster)
			return;
		if (timeout)
		{
			sessionState = SessionState.nothing;
			ShowInfo(UIState.failedInfo, Trl.Get("tNetNoConnectionToMasterServer"), UIState.startScreen);
			return;
		}
		JoinMatchingSessionOrCreate();
	}

	/// <summary>
	/// Quick start: joins the first listed session with the same settings, else creates one.
	/// </summary>
	protected virtual void JoinMatchingSessionOrCreate()
	{
		for (int i = 0; i < hostsFromMaster.Count; i++)
		{
			NetSessionInfo info = hostsFromMaster[i];
			if (info.customParams.Length < 4 || info.playersCount >= info.maxPlayersCount || IsSessionBannedFromJoin(info))
				continue;
			if (IsMatchingSessionConfig(GetSessionConfigFromCustomParams(info.customParams[(int)eCustomParamsAssignment.GameConfig])))
			{
				hostsFromMaster.RemoveAt(i);	// a failed join tries the next one
				JoinSessionInfo(info);
				return;
			}
		}
		CreateSessionAndGame();
	}

	/// <summary>
	/// A listed session that quick start joins: the own settings, open to anyone.
	/// </summary>
	public virtual bool IsMatchingSessionConfig(MultiplayerGameConfig config)
	{
		return config.gameType == gameConfig.gameType && config.map == gameConfig.map && config.playersCount == gameConfig.playersCount
			&& config.timeLimitType == gameConfig.timeLimitType && config.hiddenStart == gameConfig.hiddenStart
			&& config.useScrollsAndPotions == gameConfig.useScrollsAndPotions && config.armySize2x == gameConfig.armySize2x
			&& !config.reservedGame && !config.clansOnlyGame && !config.onlyLANSession;
	}

	public virtual bool IsSessionBannedFromJoin(NetSessionInfo info)
	{
		if (info.customParams.Length > (int)eCustomParamsAssignment.BannedPlayerIDs)
		{
			foreach (string id in info.customParams[(int)eCustomParamsAssignment.BannedPlayerIDs].Split(','))
				if (id.Length > 0 && id == CloudSave_UserSession.logged_account_id.ToString())
					return true;
		}
		uint hostAccountId;
		if (info.customParams.Length > (int)eCustomParamsAssignment.HostAccountID
			&& uint.TryParse(info.customParams[(int)eCustomParamsAssignment.HostAccountID], out hostAccountId)
			&& Player.IsNetBannedPlayerID(hostAccountId))
			return true;
		return false;
	}

	// ---- joining ----

	public virtual void OnSelectedManualHost(int localUID)
	{
		JoinSession(localUID);
	}

	/// <summary>
	/// Joins a session of the master list by its localUID.
	/// </summary>
	public virtual void JoinSession(int localUID)
	{
		for (int i = 0; i < hostsFromMaster.Count; i++)
			if (hostsFromMaster[i].localUID == localUID)
			{
				NetSessionInfo info = hostsFromMaster[i];
				if (netSession != null || MultiplayerGame.instance)
					StartCoroutine(RestartAndJoin(info));
				else
					JoinSessionInfo(info);
				return;
			}
		Debug.LogError("JoinSession: no session " + localUID);
	}

	/// <summary>
	/// Leaves the current session and joins another one. manualJoin switches to the manual lobby
	/// (launch screen, ready by hand); otherwise the quick start mode stays.
	/// </summary>
	public virtual void OnRestartAndJoinOtherSession(int localUID, bool manualJoin)
	{
		if (manualJoin)
			quickStartMode = false;
		JoinSession(localUID);
	}

	protected virtual IEnumerator RestartAndJoin(NetSessionInfo info)
	{
		sessionState = SessionState.restarting;
		LeaveSession();
		sessionState = SessionState.restarting;
		yield return null;
		JoinSessionInfo(info);
	}

	protected virtual void JoinSessionInfo(NetSessionInfo info)
	{
		CreateNetworking();
		sessionState = SessionState.joiningToSession;
		netSession = Networking.Instance.JoinSession(info, CloudSave_UserSession.logged_account_id + "," + CloudSave_UserSession.logged_clan_id);
		if (!quickStartMode)
			ShowInfo(UIState.joiningToSession, Trl.Get("tNetJoiningToSession"), UIState.manualSessionsListScreen);
	}

	protected void Event_joinSessionCompleted(NetSession session)
	{
		if (session != netSession)
			return;
		sessionState = SessionState.joinedSession;
		// The session's settings with this player's own name, clan and race; the server sends its
		// settings again once the game runs.
		MultiplayerGameConfig config = GetSessionConfigFromCustomParams(session.GetSessionInfo().customParams.Length > (int)eCustomParamsAssignment.GameConfig ?
			session.GetSessionInfo().customParams[(int)eCustomParamsAssignment.GameConfig] : string.Empty);
		config.localPlayerName = CloudSave_UserSession.logged_player_name;
		config.localPlayerClanId = CloudSave_UserSession.logged_clan_id;
		config.localPlayerClanTag = CloudSave_UserSession.logged_clan_tag;
		config.localPlayerRace = (eRace)Player.currentRace;
		gameConfig = config;
		CreateGame(config);
		SetUIState(quickStartMode ? UIState.waitForQuickStartScreen : UIState.manualLaunchSessionScreen);
	}

	protected void Event_destroyedSession(NetSession session, SessionDestroyCause cause, int customParam)
	{
		if (session != netSession || cause == SessionDestroyCause.UserRequest)
			return;
		bool joining = sessionState == SessionState.joiningToSession;
		LeaveSession();
		if (joining && quickStartMode)
		{
			// Quick start goes on with the next matching session, or creates its own.
			StartCoroutine(ContinueQuickStart());
			return;
		}
		string text;
		switch (cause)
		{
			case SessionDestroyCause.JoinSessionFailedMaxPlayersInSession: text = Trl.Get("tNetJoinFailedSessionFull"); break;
			case SessionDestroyCause.JoinSessionFailedNewPlayersDisabled: text = Trl.Get("tNetJoinFailedSessionStarted"); break;
			case SessionDestroyCause.JoinSessionFailedCustomRefuse: text = Trl.Get("tNetJoinFailedRefused"); break;
			case SessionDestroyCause.JoinSessionFailedTimeout: text = Trl.Get("tNetJoinFailedTimeout"); break;
			default: text = Trl.Get("tNetDisconnectedFromSession"); break;
		}
		ShowInfo(UIState.failedInfo, text, joining ? UIState.manualSessionsListScreen : UIState.startScreen);
		if (joining)
			RequestHostsFromMaster(false);
	}

	protected virtual IEnumerator ContinueQuickStart()
	{
		sessionState = SessionState.restarting;
		yield return null;
		sessionState = SessionState.waitingForSessionsListFromMaster;
		JoinMatchingSessionOrCreate();
	}

	// ---- in the session ----

	public virtual void OnGameChangedPlayers()
	{
		if (manualLaunchSessionScreen)
		{
			MultiplayerManualLaunchSessionScreen screen = manualLaunchSessionScreen.GetComponent(typeof(MultiplayerManualLaunchSessionScreen)) as MultiplayerManualLaunchSessionScreen;
			if (screen)
				screen.OnGameChangedPlayers();
		}
	}

	public virtual void OnBackFromManualLaunchSessionScreen()
	{
		LeaveSession();
		SetUIState(UIState.startScreen);
	}

	public virtual void OnBackFromWaitForQuickStartScreen()
	{
		LeaveSession();
		SetUIState(UIState.startScreen);
	}

	/// <summary>
	/// The server removed this player: the session is left.
	/// </summary>
	public virtual void OnRemoveFromSessionByHost()
	{
		LeaveSession();
		ShowInfo(UIState.failedInfo, Trl.Get("tNetRemovedFromSessionByHost"), UIState.startScreen);
	}

	public static void AddPlayerTempRemovedFromCurrentSession(uint accountUID)
	{
		if (!playersTempRemovedFromSession.Contains(accountUID))
			playersTempRemovedFromSession.Add(accountUID);
	}

	/// <summary>
	/// The banned and removed account ids, comma separated, at most maxBannedPlayersSendToMaster
	/// (the latest ones).
	/// </summary>
	public static string GetBannedPlayersCustomParamsList()
	{
		List<uint> ids = new List<uint>();
		if (Player.netBannedPlayersIDs != null)
			ids.AddRange(Player.netBannedPlayersIDs);
		foreach (uint id in playersTempRemovedFromSession)
			if (!ids.Contains(id))
				ids.Add(id);
		if (ids.Count > MultiplayerConfig.maxBannedPlayersSendToMaster)
			ids.RemoveRange(0, ids.Count - MultiplayerConfig.maxBannedPlayersSendToMaster);
		string[] texts = new string[ids.Count];
		for (int i = 0; i < ids.Count; i++)
			texts[i] = ids[i].ToString();
		return string.Join(",", texts);
	}

	public virtual void OnOpenSessionChat()
	{
		if (sessionChatKeyboard)
			sessionChatKeyboard.gameObject.SetActive(true);
	}

	/// <summary>
	/// Chat lines are kept by MultiplayerGame; an open chat shows them, else the chat button blinks.
	/// </summary>
	public virtual void OnReceivedSessionChat(string chat)
	{
		if (sessionChatKeyboard && sessionChatKeyboard.gameObject.activeInHierarchy)
		{
			sessionChatKeyboard.OnReceivedMultiplayerChat();
			return;
		}
		if (manualLaunchSessionScreen && manualLaunchSessionScreen.activeSelf)
			manualLaunchSessionScreen.SendMessage("BlinkChatButton");
		if (waitForQuickStartScreen && waitForQuickStartScreen.activeSelf)
			waitForQuickStartScreen.SendMessage("BlinkChatButton");
	}

	// ---- session settings in the custom params ----

	/// <summary>
	/// The settings and the host's clan and race as one text: map, players, type, LAN only,
	/// reserved, time limit, clans only, hidden start, scrolls, army size 2x, race, clan id, clan tag.
	/// </summary>
	public static string GetCustomParamsFromSessionConfig(MultiplayerGameConfig config)
	{
		return config.map + "," + config.playersCount + "," + (int)config.gameType + "," + (config.onlyLANSession ? 1 : 0) + ","
			+ (config.reservedGame ? 1 : 0) + "," + (int)config.timeLimitType + "," + (config.clansOnlyGame ? 1 : 0) + ","
			+ (config.hiddenStart ? 1 : 0) + "," + (int)config.useScrollsAndPotions + "," + (config.armySize2x ? 1 : 0) + ","
			+ (int)config.localPlayerRace + "," + config.localPlayerClanId + "," + config.localPlayerClanTag;
	}

	/// <summary>
	/// The reverse of GetCustomParamsFromSessionConfig; a text that doesn't parse gives the defaults.
	/// </summary>
	public static MultiplayerGameConfig GetSessionConfigFromCustomParams(string customParams)
	{
		MultiplayerGameConfig config = new MultiplayerGameConfig();
		config.playersCount = MultiplayerConfig.defaultPlayersCount;
		config.gameType = MultiplayerConfig.defaultGameType;
		config.timeLimitType = MultiplayerConfig.defaultTimeLimit;
		string[] parts = (customParams ?? string.Empty).Split(',');
		int[] numbers = new int[12];
		if (parts.Length < 13)
			return config;
		for (int i = 0; i < numbers.Length; i++)
			if (!int.TryParse(parts[i], out numbers[i]))
				return config;
		config.map = numbers[0];
		config.playersCount = numbers[1];
		config.gameType = (eMultiGameType)numbers[2];
		config.onlyLANSession = numbers[3] != 0;
		config.reservedGame = numbers[4] != 0;
		config.timeLimitType = (eMultiTimeLimitType)numbers[5];
		config.clansOnlyGame = numbers[6] != 0;
		config.hiddenStart = numbers[7] != 0;
		config.useScrollsAndPotions = (eMultiUseScrolls)numbers[8];
		config.armySize2x = numbers[9] != 0;
		config.localPlayerRace = (eRace)numbers[10];
		config.localPlayerClanId = (uint)numbers[11];
		config.localPlayerClanTag = parts[12];
		return config;
	}

	// ---- bad words (list in Resources/BadWords.txt, one a line) ----

	protected static string[] GetBadWords()
	{
		if (badWords == null)
		{
			List<string> words = new List<string>();
			TextAsset asset = Resources.Load("BadWords") as TextAsset;
			if (asset)
				foreach (string line in asset.text.Split('\n'))
					if (line.Trim().Length > 0)
						words.Add(line.Trim().ToLowerInvariant());
			badWords = words.ToArray();
		}
		return badWords;
	}

	protected static bool HasBadWord(string text)
	{
		string lower = text.ToLowerInvariant();
		foreach (string word in GetBadWords())
			if (lower.IndexOf(word, StringComparison.Ordinal) >= 0)
				return true;
		return false;
	}

	/// <summary>
	/// Every bad word in the chat line is replaced by as many '*'.
	/// </summary>
	public static string FilterBadWordChat(string text)
	{
		foreach (string word in GetBadWords())
		{
			int i;
			while ((i = text.ToLowerInvariant().IndexOf(word, StringComparison.Ordinal)) >= 0)
				text = text.Substring(0, i) + new string('*', word.Length) + text.Substring(i + word.Length);
		}
		return text;
	}

	public static bool FilterBadWordClanTag(string text) { return !HasBadWord(text); }
	public static bool FilterBadWordClanWWW(string text) { return !HasBadWord(text); }
	public static bool FilterBadWordPlayerName(string text) { return !HasBadWord(text); }
}
