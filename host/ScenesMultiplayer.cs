/*
 * Registers the lobby scene and a scene for every match map, and builds both from code. BuildMatch
 * skips the net parties that have no player when a MultiplayerGame runs, and places all four when
 * none does. Each placed party's units, flag and teleport come from its row of MatchParties.
 * BuildMatch then adds the match UI and retargets the battle's exit button. BuildMultiplayer fills
 * every screen field of one MultiplayerSession; each screen is a parentless inactive node whose
 * buttons send their handlers by name, mostly to the screen's own object. The Mp helpers do the
 * placing, all on MuiLayer.
 */
using UnityEngine;

/// <summary>
/// The multiplayer lobby (LoadingLevel.levelMultiplayer): a UI camera with MUI_Input, the
/// MultiplayerSession with the global chat on it, and its screens (each an inactive object the
/// session shows one at a time) with the buttons their handlers expect, the session chat keyboard,
/// the info box and a MessageBox. Texts carry MUI_Text (TextChanged, BreakNow, StartBlinkTime).
/// The match maps (the N_* names of MultiplayerConfig) are battle scenes (BuildBattle) with an army,
/// a flag and a teleport for each net party, a neutral gate and a chest, and UI_Multiplayer.
/// </summary>
static partial class Scenes
{
	static void RegisterMultiplayer()
	{
		EngineHost.RegisterScene(LoadingLevel.levelMultiplayer, BuildMultiplayer);
		// Three lists are registered: the capture-the-flag maps, the battle maps and N_Test, each
		// name becoming a scene built by BuildMatch.
		foreach (string[] maps in new string[][] { MultiplayerConfig.maps_CTF, MultiplayerConfig.maps_Battle, new string[] { "N_Test" } })
			foreach (string map in maps)
			{
				// Each builder captures its own copy of the map name.
				string id = map;
				EngineHost.RegisterScene(id, () => BuildMatch(id));
			}
	}

	// ---- the match ----

	static readonly string[] MatchGround =
	{
		"............",
		"............",
		"............",
		"......ff....",
		"............",
		".........xx.",
		"............",
		"............",
		"............",
		"............",
	};

	// Hexes of each net party (netPlayer1..4): its army (hero, infantry, shooters, healer), its flag
	// in front of it and its teleport. Team A (netPlayer1, 2) stands south, team B (netPlayer4, 3) north.
	static readonly int[][] MatchParties =
	{
		new int[] { 3, 2, 4, 2, 2, 2, 3, 1, 4, 3, 5, 1 },
		new int[] { 8, 2, 9, 2, 7, 2, 8, 1, 9, 3, 10, 1 },
		new int[] { 7, 7, 8, 7, 6, 7, 7, 8, 7, 6, 9, 8 },
		new int[] { 2, 7, 3, 7, 1, 7, 2, 8, 3, 6, 1, 8 },
	};

	static void BuildMatch(string map)
	{
		// Every match map gets the same ground rows; only the map name passed to BuildBattle
		// differs.
		Battle b = BuildBattle(map, MatchGround);
		MultiplayerGame game = MultiplayerGame.instance;
		// Row p of MatchParties belongs to Party.netPlayers[p].
		for (int p = 0; p < MatchParties.Length; p++)
		{
			eParty party = Party.netPlayers[p];
			// With a game running, a party without a player is skipped, so a two-player match
			// places only two rows. When the instance is null or destroyed, all four parties are
			// placed with human armies.
			if (game && game.FindPlayerByParty(party) == null)
				continue;
			int[] at = MatchParties[p];
			string[] army = Army[game ? game.GetPlayerRace(party) : eRace.human];
			// Army entries 0, 1, 3 and 5 go to the row's first four hex pairs: row 0 places them
			// at (3, 2), (4, 2), (2, 2) and (3, 1), from the prefab Units/ plus the name plus _1.
			int[] pick = { 0, 1, 3, 5 };
			for (int i = 0; i < pick.Length; i++)
				PlaceUnit("Units/" + army[pick[i]] + "_1", at[i * 2], at[i * 2 + 1], party);
			// The flag takes the fifth pair and the teleport the sixth, so row 0 has its flag at
			// (4, 3) and its teleport at (5, 1).
			GameObject flag = new GameObject("Flag_" + party);
			flag.transform.position = HexPos(at[8], at[9]);
			((MultiplayerFlag)flag.AddComponent(typeof(MultiplayerFlag))).party = party;
			PlaceTeleport("Teleport_" + party, at[10], at[11]).multiplayerParty = party;
		}

		// the gate belongs to nobody until a unit stands in it or north of it
		PlaceGate(5, 4, 0, eParty.neutral);
		// The chest stands at hex (5, 3); the gate uses (5, 4).
		GameObject chest = new GameObject("Chest");
		chest.transform.position = HexPos(5, 3);
		chest.AddComponent(typeof(Chest));

		// The match UI hangs under the battle's UI root with the bar in hideUI. Its finish window
		// at z -6 sends OnRevenge and OnBackToBase to the UI_Multiplayer object.
		UI_Multiplayer ui = (UI_Multiplayer)Node("Multiplayer", b.ui, 0, 0, 0).AddComponent(typeof(UI_Multiplayer));
		ui.messageText = Text("Message", ui.gameObject, 0, 2, "", 50);
		ui.timeLimitText = Text("TimeLimit", ui.gameObject, 0, 5, "", 0);
		ui.hideUI = new GameObject[] { b.ingame };
		GameObject win = ui.finishWindow = Window("FinishWindow", ui.transform, -6);
		ui.finishTitleText = Text("Title", win, 0, 3, "", 0);
		ui.finishInfoText = Text("Info", win, 0, 2, "", 60);
		ui.revengeButton = Button("Revenge", win, -3, -3, "Revenge", ui.gameObject, "OnRevenge");
		Button("BackToBase", win, 3, -3, "OK", ui.gameObject, "OnBackToBase");
		// the other players of the match, with their pings and a ban button each
		GameObject list = Window("PlayersWindow", ui.transform, -7);
		// Three rows at y 3, 2 and 1, each with a name, a ping and a ban button.
		UI_Multiplayer_Players players = (UI_Multiplayer_Players)list.AddComponent(typeof(UI_Multiplayer_Players));
		players.playersNames = new TextMesh[3];
		players.playersPingTexts = new TextMesh[3];
		players.playersBanButtons = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			players.playersNames[i] = Text("Player" + i, list, -6, 3 - i, "", 0);
			players.playersPingTexts[i] = Text("Ping" + i, list, 0, 3 - i, "", 0);
			// The row index becomes the ban button's parameter, so OnBanPlayer on the list can
			// tell which row was pressed.
			players.playersBanButtons[i] = Button("Ban" + i, list, 3, 3 - i, "Ban", list, "OnBanPlayer");
			((MUI_Button)players.playersBanButtons[i].GetComponent(typeof(MUI_Button))).MUI_SetParam(i);
		}
		// The scroll buttons sit at the right of the first and third rows; OK only hides the list.
		players.buttonScrollPrev = Button("PlayersPrev", list, 6, 3, "-", list, "OnScrollPrev");
		players.buttonScrollNext = Button("PlayersNext", list, 6, 1, "+", list, "OnScrollNext");
		players.buttonClose = Button("PlayersClose", list, 0, -3, "OK", null, "", list);
		// The list starts hidden and opens from two buttons: the finish window's, which also hides
		// the finish window, and the bar's, which leaves the bar in place.
		list.SetActive(false);
		Button("Players", win, 0, -3, "Players", null, "", win, list);
		Button("Players", b.ingame, -6, 5, "Players", null, "", null, list);
		// The match chat at z -4 holds six lines from y 4 down in steps of 0.8 (4, 3.2 … 0) and an
		// input line. Send calls CloseKeyboard and X calls CancelKeyboard.
		GameObject kbo = Window("MatchChat", ui.transform, -4);
		MultiplayerSessionChatScreenKeyboard kb = (MultiplayerSessionChatScreenKeyboard)kbo.AddComponent(typeof(MultiplayerSessionChatScreenKeyboard));
		kb.chatLines = new TextMesh[6];
		for (int i = 0; i < kb.chatLines.Length; i++)
			kb.chatLines[i] = Text("Line" + i, kbo, -8, 4 - i * 0.8f, "", 60);
		kb.inputText = (MUI_InputText)Text("Input", kbo, -4, -2, "", 0).gameObject.AddComponent(typeof(MUI_InputText));
		Button("Send", kbo, 4, -2, "OK", kbo, "CloseKeyboard");
		Button("CloseChat", kbo, 7, -2, "X", kbo, "CancelKeyboard");
		kbo.SetActive(false);
		ui.chatKeyboard = kb;
		// The bar's chat button shows the chat and answers ShowMultiplayerChat.
		Key(Button("Chat", b.ingame, -3.5f, -5, "tKbdShortcut_ShowMultiplayerChat", null, "", null, kbo), KbdShortcut.ShowMultiplayerChat);
		// leaving the match goes through the multiplayer exit (score, the other players)
		MUI_Button exitYes = (MUI_Button)b.ui.Find("ExitConfirm/ExitYes").GetComponent(typeof(MUI_Button));
		exitYes.target = exitYes.transform.parent.gameObject;
		exitYes.function = "OnExitMultiplayer";
	}

	static void BuildMultiplayer()
	{
		// The lobby camera stands 10 in front of the origin, where the parentless screens are
		// built.
		UICamera("MUI_Camera", new Vector3(0, 0, -10), false);

		// The session and the global chat share one object, so chat.gameObject, which the global
		// chat's Close buttons target, is the session's.
		GameObject root = new GameObject("MultiplayerSession");
		MultiplayerSession s = (MultiplayerSession)root.AddComponent(typeof(MultiplayerSession));
		MultiplayerGlobalChat chat = (MultiplayerGlobalChat)root.AddComponent(typeof(MultiplayerGlobalChat));
		chat.session = s;
		// The global chat gets two keyboards: the full one with eight lines, and one with the
		// input line only.
		chat.chatKeyboard = MpGlobalChatKeyboard("GlobalChatWindow", chat, false);
		chat.chatInputKeyboard = MpGlobalChatKeyboard("GlobalChatInputWindow", chat, true);
		s.globalChat = chat;

		GameObject go = MpScreen("StartScreen");
		MultiplayerStartScreen start = (MultiplayerStartScreen)go.AddComponent(typeof(MultiplayerStartScreen));
		start.session = s;
		// Names and handlers alternate: each even entry is a button name, and the next entry is
		// the handler it sends to the start screen.
		string[] startButtons = { "QuickPlay", "OnQuickPlayGame", "CreateSession", "OnCreateSession", "JoinSession", "OnJoinSession",
			"PlayerScore", "OnShowPlayerScore", "Leaderboards", "OnShowLeaderboards", "Tournaments", "OnShowTournaments",
			"Settings", "OnShowSettings", "GlobalChat", "OnOpenGlobalChat", "GameRules", "OnShowGameRulesScreen", "Clan", "OnShowClan" };
		// Pair k = i / 2 sits at x (k % 5) * 3 - 6, from -6 to 6 in steps of 3. Its y is 2 - i /
		// 10 * 2, which integer division makes 2 for the first five pairs and 0 for the rest.
		// Settings, at i 12, lands at (-3, 0).
		for (int i = 0; i < startButtons.Length; i += 2)
			MpButton(startButtons[i], go, (i / 2 % 5) * 3 - 6, 2 - i / 10 * 2, go, startButtons[i + 1]);
		// Every screen's Back sits at (-7, -4) and answers the Back key through MpButton.
		MpButton("Back", go, -7, -4, go, "OnBack");
		s.startScreen = go;

		// Each builder returns what its field takes: objects, except the leaderboards and clan
		// main builders, which return their component.
		s.playerScoreScreen = MpPlayerScoreScreen(s);
		s.leaderboardsScreen = MpLeaderboardsScreen(s, "LeaderboardsScreen", typeof(MultiplayerLeaderboardsScreen)).gameObject;
		// The tournaments screen is the leaderboards screen built with a subclass, plus its own
		// extras.
		s.tournamentsScreen = MpTournamentsScreen(s);
		s.settingsScreen = MpSettingsScreen(s);
		s.startGameScreen = MpStartGameScreen(s);
		s.waitForQuickStartScreen = MpWaitForQuickStartScreen(s);
		s.manualLaunchSessionScreen = MpLaunchSessionScreen(s);
		s.manualSessionsListScreen = MpSessionsListScreen(s);

		go = MpScreen("GameRulesScreen");
		MultiplayerGameRulesScreen rules = (MultiplayerGameRulesScreen)go.AddComponent(typeof(MultiplayerGameRulesScreen));
		rules.session = s;
		rules.infoText = MpText("Info", go, -7, 4, "", 60);
		MpButton("Back", go, -7, -4, go, "OnBack");
		s.gameRulesScreen = go;

		s.clanSetupScreen = MpClanSetupScreen(s);
		s.clanMainScreen = MpClanMainScreen(s);

		// The info screen's field holds the component, not the object.
		go = MpScreen("InfoScreen");
		s.infoScreen = (MultiplayerInfoScreen)go.AddComponent(typeof(MultiplayerInfoScreen));
		s.infoScreen.session = s;
		s.infoScreen.infoText = MpText("Info", go, -7, 3, "", 60);
		MpButton("Back", go, -7, -4, go, "OnBack");

		// The session chat sits at z -1, with six chat lines and its own Close.
		go = MpNode("SessionChat", null, 0, 0, -1);
		MultiplayerSessionChatScreenKeyboard kb = (MultiplayerSessionChatScreenKeyboard)go.AddComponent(typeof(MultiplayerSessionChatScreenKeyboard));
		MpChatKeyboard(kb, go, 6);
		s.sessionChatKeyboard = kb;

		// The info box and the message box are parentless and sit in front of the screens, at z -1
		// and -2.
		s.infoBox = MpNode("InfoBox", null, 0, 0, -1);
		s.infoBoxText = MpText("Text", s.infoBox, 0, 0, "");
		MpMessageBox();
	}

	// ---- the screens ----

	static GameObject MpPlayerScoreScreen(MultiplayerSession s)
	{
		// Five rows at y 3 to -1, shared by index across the type, position, points and games
		// columns. Only the first and last type labels are set here, the last from the race of
		// score type 4.
		GameObject go = MpScreen("PlayerScoreScreen");
		MultiplayerPlayerScoreScreen screen = (MultiplayerPlayerScoreScreen)go.AddComponent(typeof(MultiplayerPlayerScoreScreen));
		screen.session = s;
		screen.typeLabels = MpColumn("Type", go, -6, 5, 1);
		screen.typeLabels[0].text = Trl.Get("tNetLeaderboardNameHallOfFame");
		screen.typeLabels[4].text = Trl.Get(Race.raceNames[(int)MultiplayerConfig.leaderboardScoreType2Race[4]]);
		screen.positionsValues = MpColumn("Position", go, -2, 5, 1);
		screen.pointsValues = MpColumn("Points", go, 1, 5, 1);
		screen.gamesCntValues = MpColumn("Games", go, 4, 5, 1);
		screen.fairnessRatingInfo = MpText("FairnessRating", go, -6, -2, "");
		screen.fairnessRatingButton = MpButton("RatingInfo", go, 3, -2, go, "OnShowRatingInfo");
		MpButton("Back", go, -7, -4, go, "OnBack");
		return go;
	}

	/// <summary>
	/// Serves both leaderboards and tournaments: type must be MultiplayerLeaderboardsScreen or a
	/// subclass, or the cast of the added component throws.
	/// </summary>
	static MultiplayerLeaderboardsScreen MpLeaderboardsScreen(MultiplayerSession s, string name, System.Type type)
	{
		GameObject go = MpScreen(name);
		MultiplayerLeaderboardsScreen screen = (MultiplayerLeaderboardsScreen)go.AddComponent(type);
		screen.session = s;
		screen.leaderboardTypeText = MpText("Type", go, -3, 4.5f, "");
		// Each switch button's caption is a text child at its centre, kept on the screen.
		screen.leaderboardSwitchTypeButtonText = MpText("Text", MpButton("SwitchType", go, 5, 4, go, "OnSwitchLeaderboardType"), 0, 0, "");
		screen.leaderboardSwitchPlayerClanButtonText = MpText("Text", MpButton("SwitchPlayersClans", go, 7, 4, go, "OnSwitchPlayersClans"), 0, 0, "");
		screen.playerNameColumLabelText = MpText("NameLabel", go, -4, 3.5f, "");
		screen.scrollPrevButton = MpButton("Prev", go, -7, 4, go, "OnPrevLeaderboard");
		screen.scrollNextButton = MpButton("Next", go, 3, 4, go, "OnNextLeaderboard");
		// Ten rows run from y 3 down in steps of 0.7, the last at -3.3, which is why Back sits
		// lower here at -4.5.
		screen.positionsValues = MpColumn("Position", go, -6, 10, 0.7f);
		screen.playerNamesValues = MpColumn("Name", go, -4, 10, 0.7f);
		// Each name text becomes clickable, with its row as the parameter of OnClickScoreLine.
		for (int i = 0; i < 10; i++)
			MpClickable(screen.playerNamesValues[i].gameObject, go, "OnClickScoreLine", i);
		screen.pointsValues = MpColumn("Points", go, 1, 10, 0.7f);
		screen.gamesCntValues = MpColumn("Games", go, 3, 10, 0.7f);
		MpButton("Back", go, -7, -4.5f, go, "OnBack");
		return screen;
	}

	static GameObject MpTournamentsScreen(MultiplayerSession s)
	{
		// The cast back to the subclass holds because that subclass was passed as the component
		// type.
		MultiplayerTournamentsScreen screen = (MultiplayerTournamentsScreen)MpLeaderboardsScreen(s, "TournamentsScreen", typeof(MultiplayerTournamentsScreen));
		GameObject go = screen.gameObject;
		// The delimiter at y 3.2 falls between the labels at 3.5 and the first row at 3;
		// NameLabel2 takes the name label's spot with a fixed key.
		screen.delimeterLine = MpNode("Line", go, 0, 3.2f, 0);
		screen.labelPlayersName = MpText("NameLabel2", go, -4, 3.5f, Trl.Get("tNetLabelPlayerName")).gameObject;
		screen.labelPoints = MpText("PointsLabel", go, 1, 3.5f, "").gameObject;
		screen.labelGameCnt = MpText("GamesLabel", go, 3, 3.5f, "").gameObject;
		screen.tournamentNameText = MpText("TournamentName", go, 0, 5, "");
		screen.tournamentInfo = MpText("TournamentInfo", go, 5, 3, "");
		MpButton("MoreInfo", go, 7, -4.5f, go, "OnShowMoreInfo");
		return go;
	}

	static GameObject MpSettingsScreen(MultiplayerSession s)
	{
		GameObject go = MpScreen("SettingsScreen");
		MultiplayerSettingsScreen screen = (MultiplayerSettingsScreen)go.AddComponent(typeof(MultiplayerSettingsScreen));
		screen.session = s;
		screen.playerNameInput = MpInput("PlayerName", go, 0, 2);
		MpButton("ChangeName", go, 4, 2, go, "OnChangePlayerName");
		screen.resetBannedPlayersButton = MpButton("ResetBanned", go, 0, 0, go, "OnResetBannedPlayers");
		MpButton("Back", go, -7, -4, go, "OnBack");
		return go;
	}

	static GameObject MpStartGameScreen(MultiplayerSession s)
	{
		GameObject go = MpScreen("StartGameScreen");
		MultiplayerStartGameScreen screen = (MultiplayerStartGameScreen)go.AddComponent(typeof(MultiplayerStartGameScreen));
		screen.session = s;
		// items and handlers are parallel. Row i sits at y 4 - i, from 4 for Players down to -4
		// for ArmySize2x. Each row has a prev button sending its handler -1 and a next button
		// sending +1, so Map, row 2, sends OnScrollMap with -1 or 1.
		string[] items = { "Players", "GameType", "Map", "TimeLimit", "ClanOnly", "ReservedGame", "HiddenStart", "ScrollsAndPotions", "ArmySize2x" };
		string[] handlers = { "OnScrollPlayersCount", "OnScrollGameType", "OnScrollMap", "OnScrollTimeLimit", "OnScrollClanOnly",
			"OnScrollReservedGame", "OnScrollHiddenStart", "OnScrollUseScrollsAndPotions", "OnScrollArmySize2x" };
		GameObject[] prev = new GameObject[items.Length], next = new GameObject[items.Length];
		TextMesh[] values = new TextMesh[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			prev[i] = MpButton(items[i] + "Prev", go, -3, 4 - i, go, handlers[i], -1);
			values[i] = MpText(items[i], go, -1.5f, 4 - i, "");
			next[i] = MpButton(items[i] + "Next", go, 3, 4 - i, go, handlers[i], 1);
		}
		// The fields are filled by row index, so reordering items means reordering these
		// assignments.
		screen.playersCntPrev = prev[0]; screen.playersCntNext = next[0]; screen.playersCntValue = values[0];
		screen.gameTypePrev = prev[1]; screen.gameTypeNext = next[1]; screen.gameTypeValue = values[1];
		screen.mapPrev = prev[2]; screen.mapNext = next[2]; screen.mapValue = values[2];
		screen.timeLimitPrev = prev[3]; screen.timeLimitNext = next[3]; screen.timeLimitValue = values[3];
		screen.clanOnlyPrev = prev[4]; screen.clanOnlyNext = next[4]; screen.clanOnlyValue = values[4];
		screen.reservedGamePrev = prev[5]; screen.reservedGameNext = next[5]; screen.reservedGameValue = values[5];
		screen.hiddenStartPrev = prev[6]; screen.hiddenStartNext = next[6]; screen.hiddenStartValue = values[6];
		screen.useScrollsAndPotionsPrev = prev[7]; screen.useScrollsAndPotionsNext = next[7]; screen.useScrollsAndPotionsValue = values[7];
		screen.armySize2xPrev = prev[8]; screen.armySize2xNext = next[8]; screen.armySize2xValue = values[8];
		// The start button's caption text is kept on the screen.
		screen.startButtonText = MpText("Text", MpButton("Start", go, 6, -4, go, "OnStartGame"), 0, 0, "");
		MpButton("Back", go, -7, -4, go, "OnBack");
		return go;
	}

	static GameObject MpWaitForQuickStartScreen(MultiplayerSession s)
	{
		GameObject go = MpScreen("WaitForQuickStartScreen");
		MultiplayerWaitForQuickStartScreen screen = (MultiplayerWaitForQuickStartScreen)go.AddComponent(typeof(MultiplayerWaitForQuickStartScreen));
		screen.session = s;
		screen.gameInfoText1 = MpText("GameInfo1", go, -7, 4.5f, "");
		screen.gameInfoText2 = MpText("GameInfo2", go, -7, 4, "");
		screen.textSession = MpText("Session", go, -7, 2.5f, "");
		screen.textTips = MpText("Tips", go, -7, -3, "");
		screen.sessionsButtonsTexts = new TextMesh[2];
		// Two other-session buttons at y 0 and -1.5, each with a caption text child.
		for (int i = 0; i < 2; i++)
			screen.sessionsButtonsTexts[i] = MpText("Text", MpButton("OtherSession" + i, go, 4, -i * 1.5f, go, "OnJoinOtherSession", 0), 0, 0, "");
		// The chat button gets the ShowMultiplayerChat key from its name, plus a MeshRenderer.
		screen.showChatButtonItems = new GameObject[] { MpButton("Chat", go, 0, -4, go, "OnShowSessionChat") };
		screen.showChatButtonItems[0].AddComponent(typeof(MeshRenderer));
		MpButton("Back", go, -7, -4, go, "OnBack");
		return go;
	}

	static GameObject MpLaunchSessionScreen(MultiplayerSession s)
	{
		GameObject go = MpScreen("LaunchSessionScreen");
		MultiplayerManualLaunchSessionScreen screen = (MultiplayerManualLaunchSessionScreen)go.AddComponent(typeof(MultiplayerManualLaunchSessionScreen));
		screen.session = s;
		screen.gameInfoText1 = MpText("GameInfo1", go, -7, 4.5f, "");
		screen.gameInfoText2 = MpText("GameInfo2", go, -7, 4, "");
		// The player and ping columns have four rows, at y 3, 1.8, 0.6 and -0.6.
		screen.playersTexts = MpColumn("Player", go, -6, 4, 1.2f);
		screen.playersPingTexts = MpColumn("Ping", go, 0, 4, 1.2f);
		screen.playersTeamButtons = new GameObject[4];
		screen.playersKillButtons = new GameObject[4];
		// The team and kick buttons of row i sit at 2.5 - i * 1.2, half a unit below its texts,
		// and carry i as their parameter.
		for (int i = 0; i < 4; i++)
		{
			screen.playersTeamButtons[i] = MpButton("Team" + i, go, 3, 2.5f - i * 1.2f, go, "OnSwitchTeam", i);
			screen.playersTeamButtons[i].AddComponent(typeof(MeshRenderer));
			screen.playersKillButtons[i] = MpButton("Kick" + i, go, 5, 2.5f - i * 1.2f, go, "OnClickKill", i);
		}
		// Team materials for normal and capture-the-flag games, loaded through MpMaterial.
		screen.materialTeamA = MpMaterial("TeamA");
		screen.materialTeamB = MpMaterial("TeamB");
		screen.materialTeamA_CTF = MpMaterial("TeamA_CTF");
		screen.materialTeamB_CTF = MpMaterial("TeamB_CTF");
		// The scroll buttons line up with the first and last team rows, at 2.5 and -1.1.
		screen.buttonScrollPrev = MpButton("ScrollPrev", go, 7, 2.5f, go, "OnScrollPrev");
		screen.buttonScrollNext = MpButton("ScrollNext", go, 7, -1.1f, go, "OnScrollNext");
		screen.readyCheckbox = MpCheckbox("Ready", go, -3, -3, go, "OnReady");
		screen.startButton = MpButton("Start", go, 6, -4, go, "OnStart");
		screen.showChatButtonItems = new GameObject[] { MpButton("Chat", go, 0, -4, go, "OnShowSessionChat") };
		screen.showChatButtonItems[0].AddComponent(typeof(MeshRenderer));
		MpButton("Back", go, -7, -4, go, "OnBack");

		// The kick confirm starts hidden at z -1. Confirm sends OnConfirmKillPlayer to the screen
		// and hides the window, Cancel only hides it, and the ban checkbox has no handler of its
		// own.
		GameObject win = MpNode("KickConfirm", go, 0, 0, -1);
		win.SetActive(false);
		screen.killPlayerConfirmWindow = win;
		screen.killPlayerConfirmText = MpText("Text", win, -4, 1, "");
		screen.killPlayerBanCheckBox = MpCheckbox("Ban", win, -3, 0, null, "");
		MpButton("Confirm", win, 1, -1, go, "OnConfirmKillPlayer").GetComponent<MUI_Button>().objectToHide = win;
		MpButton("Cancel", win, 4, -1, null, "").GetComponent<MUI_Button>().objectToHide = win;
		return go;
	}

	static GameObject MpSessionsListScreen(MultiplayerSession s)
	{
		GameObject go = MpScreen("SessionsListScreen");
		MultiplayerManualSessionsListScreen screen = (MultiplayerManualSessionsListScreen)go.AddComponent(typeof(MultiplayerManualSessionsListScreen));
		screen.session = s;
		// A single template line: its collider is widened to 12 by 1 so the whole line takes the
		// click, and nextLine marks y 2.1, 0.9 below it.
		screen.maxLinesCount = 4;
		GameObject line = MpButton("Session", go, 0, 3, go, "OnClickLine");
		((BoxCollider)line.GetComponent(typeof(BoxCollider))).size = new Vector3(12, 1, 1);
		MultiplayerManualSessionLine l = (MultiplayerManualSessionLine)line.AddComponent(typeof(MultiplayerManualSessionLine));
		l.infoLine1 = MpText("Info1", line, -6, 0.3f, "");
		l.infoLine2 = MpText("Info2", line, -6, -0.2f, "");
		screen.firstLine = line;
		screen.nextLine = MpNode("NextLine", go, 0, 1.8f + 0.3f, 0);
		screen.buttonScrollUp = MpButton("ScrollUp", go, 7.5f, 3, null, "");
		screen.buttonScrollDown = MpButton("ScrollDown", go, 7.5f, -1, null, "");
		screen.infoNoSession = MpText("NoSession", go, -3, 0, "").gameObject;
		screen.buttonSearchAgain = MpButton("SearchAgain", go, 0, -2.5f, go, "OnSearchAgain");
		MpButton("Back", go, -7, -4, go, "OnBack");
		return go;
	}

	static GameObject MpClanSetupScreen(MultiplayerSession s)
	{
		// The tag input and its value text share (-2, 4), and the asterisks sit beside tag and
		// name. The Setup button holds two captions at its centre.
		GameObject go = MpScreen("ClanSetupScreen");
		MultiplayerClanSetupScreen screen = (MultiplayerClanSetupScreen)go.AddComponent(typeof(MultiplayerClanSetupScreen));
		screen.session = s;
		screen.tagInput = MpInput("Tag", go, -2, 4);
		screen.tagValue = MpText("TagValue", go, -2, 4, "");
		screen.tagRequiredLabel = MpText("TagRequired", go, 2, 4, "*");
		screen.nameInput = MpInput("Name", go, -2, 3);
		screen.nameRequiredLabel = MpText("NameRequired", go, 2, 3, "*");
		screen.publicWWWInput = MpInput("PublicWWW", go, -2, 2);
		screen.privateWWWInput = MpInput("PrivateWWW", go, -2, 1);
		GameObject setup = MpButton("Setup", go, 4, -2, go, "OnSetupClan");
		screen.setupButtonText = MpText("SetupText", setup, 0, 0, "");
		screen.createButtonText = MpText("CreateText", setup, 0, 0, "");
		screen.createPriceText = MpText("Price", go, 4, -3, "");
		screen.createPriceIcon = MpNode("GoldIcon", go, 5, -3, 0);
		MpButton("ClanRules", go, 0, -2, go, "OnShowClanRulesScreen");
		MpButton("Back", go, -7, -4, go, "OnBack");
		return go;
	}

	// The clan, its members, and for its owner the invite line and the setup button.
	static MultiplayerClanMainScreen MpClanMainScreen(MultiplayerSession s)
	{
		GameObject go = MpScreen("ClanMainScreen");
		MultiplayerClanMainScreen screen = (MultiplayerClanMainScreen)go.AddComponent(typeof(MultiplayerClanMainScreen));
		screen.session = s;
		screen.infoText = MpText("Info", go, -7, 4, "", 60);
		screen.membersText = MpText("Members", go, -7, 2, "");
		screen.inviteInput = MpInput("InviteName", go, 2, 2);
		// ownerItems gathers the invite input, the invite button and the clan setup button.
		screen.ownerItems = new GameObject[] { screen.inviteInput.gameObject, MpButton("Invite", go, 6, 2, go, "OnInvitePlayer"),
			MpButton("ClanSetup", go, 4, -2, go, "OnShowClanSetupScreen") };
		screen.leaveButton = MpButton("Leave", go, 0, -2, go, "OnLeaveClan");
		MpButton("Back", go, -7, -4, go, "OnBack");
		return screen;
	}

	// The global chat keyboards: the whole chat, or its input line only.
	static MultiplayerGlobalChatScreenKeyboard MpGlobalChatKeyboard(string name, MultiplayerGlobalChat chat, bool inputLineOnly)
	{
		// Hidden and parentless; its Close sends CloseChat to the chat's object, which is the
		// session's.
		GameObject go = MpNode(name, null, 0, 0, 0);
		go.SetActive(false);
		MultiplayerGlobalChatScreenKeyboard kb = (MultiplayerGlobalChatScreenKeyboard)go.AddComponent(typeof(MultiplayerGlobalChatScreenKeyboard));
		kb.globalChat = chat;
		kb.inputLineOnly = inputLineOnly;
		kb.playersCount = MpText("PlayersCount", go, -7, 4.5f, "");
		MpChatKeyboard(kb, go, inputLineOnly ? 0 : 8);
		MpButton("Close", go, -7, -4, chat.gameObject, "CloseChat");
		return kb;
	}

	// The chat lines, the input line, Send (sends the typed line, as Return does) and Close.
	static void MpChatKeyboard(ChatScreenKeyboard kb, GameObject go, int lines)
	{
		// Lines run from y 3 down by 0.8, so eight lines end at -2.6, just above the input at -3.
		// With zero lines the array is empty and nothing is made. Each line's MUI_Text length is
		// raised to 60 from MpText's 0.
		kb.chatLines = MpColumn("Line", go, -7, lines, 0.8f);
		for (int i = 0; i < lines; i++)
			((MUI_Text)kb.chatLines[i].GetComponent(typeof(MUI_Text))).lineLength = 60;
		kb.inputText = MpInput("Input", go, -3, -3);
		MpButton("Send", go, 4, -3, go, "CloseKeyboard");
		// Only the session keyboard gets this Close, sending CancelKeyboard; the global ones add
		// their own Close, sending CloseChat, at the same spot.
		if (kb is MultiplayerSessionChatScreenKeyboard)
			MpButton("Close", go, -7, -4, go, "CancelKeyboard");
	}

	// A box the game shows with MessageBox.Show; its buttons close it.
	static void MpMessageBox()
	{
		// The box stands at z -2, in front of the screens; its text breaks at 60.
		GameObject go = MpNode("MessageBox", null, 0, 0, -2);
		MessageBox box = (MessageBox)go.AddComponent(typeof(MessageBox));
		box.text = MpText("Text", go, -6, 2, "");
		((MUI_Text)box.text.GetComponent(typeof(MUI_Text))).lineLength = 60;
		box.buttonClose = MpButton("Close", go, 0, -2, go, "OnClickClose");
		box.buttonYes = MpButton("Yes", go, -2, -2, go, "OnClickYes");
		box.buttonNo = MpButton("No", go, 2, -2, go, "OnClickNo");
		// Each of the three buttons hides the box after its handler.
		foreach (GameObject b in new GameObject[] { box.buttonClose, box.buttonYes, box.buttonNo })
			((MUI_Button)b.GetComponent(typeof(MUI_Button))).objectToHide = go;
	}

	// ---- the pieces ----

	static GameObject MpNode(string name, GameObject parent, float x, float y, float z)
	{
		// Without a parent the object stays at the scene root, so its local position is its world
		// position.
		GameObject go = new GameObject(name);
		go.layer = MuiLayer;
		if (parent)
			go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	// A screen of the session: hidden until the session shows it.
	static GameObject MpScreen(string name)
	{
		GameObject go = MpNode(name, null, 0, 0, 0);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// Texts stand at z 0 in their parent; lineLength is 0 unless the caller passes one.
	/// </summary>
	static TextMesh MpText(string name, GameObject parent, float x, float y, string text, int lineLength = 0)
	{
		GameObject go = MpNode(name, parent, x, y, 0);
		go.AddComponent(typeof(MeshRenderer));
		TextMesh t = (TextMesh)go.AddComponent(typeof(TextMesh));
		t.text = text;
		((MUI_Text)go.AddComponent(typeof(MUI_Text))).lineLength = lineLength;
		return t;
	}

	// Texts one below the other, named name0, name1...
	static TextMesh[] MpColumn(string name, GameObject parent, float x, int count, float dy)
	{
		// The column always starts at y 3 and steps down by dy, and the fourth argument is the row
		// count: count 5 with dy 1 gives y 3, 2, 1, 0 and -1.
		TextMesh[] texts = new TextMesh[count];
		for (int i = 0; i < count; i++)
			texts[i] = MpText(name + i, parent, x, 3 - i * dy, "");
		return texts;
	}

	// A button calling function on target, with param when one is given.
	static GameObject MpButton(string name, GameObject parent, float x, float y, GameObject target, string function, int? param = null)
	{
		// Buttons get no caption here; callers add one with MpText where needed.
		GameObject go = MpNode(name, parent, x, y, 0);
		MpClickable(go, target, function, param);
		// each screen's Back and the session chat's button answer their keys too
		if (name == "Back" || name == "Chat")
			Key(go, name == "Back" ? KbdShortcut.Back : KbdShortcut.ShowMultiplayerChat);
		return go;
	}

	static void MpClickable(GameObject go, GameObject target, string function, int? param)
	{
		((BoxCollider)go.AddComponent(typeof(BoxCollider))).size = new Vector3(1, 0.6f, 1);
		// Each clickable gets a 1 by 0.6 by 1 collider, smaller than the battle buttons'.
		MUI_Button b = (MUI_Button)go.AddComponent(typeof(MUI_Button));
		b.target = target;
		b.function = function;
		// Without a parameter none is set; the prev and next rows share a handler and differ only
		// by this value.
		if (param.HasValue)
			b.MUI_SetParam(param.Value);
	}

	static MUI_InputText MpInput(string name, GameObject parent, float x, float y)
	{
		// An input field is a text with a 4 by 0.6 by 1 collider and an MUI_InputText bound to
		// that same text.
		TextMesh t = MpText(name, parent, x, y, "");
		((BoxCollider)t.gameObject.AddComponent(typeof(BoxCollider))).size = new Vector3(4, 0.6f, 1);
		MUI_InputText input = (MUI_InputText)t.gameObject.AddComponent(typeof(MUI_InputText));
		input.textMesh = t;
		return input;
	}

	static CloudSave_Checkbox MpCheckbox(string name, GameObject parent, float x, float y, GameObject target, string function)
	{
		// The mark is an x text 0.7 right of the box, kept as its checkMark.
		GameObject go = MpNode(name, parent, x, y, 0);
		((BoxCollider)go.AddComponent(typeof(BoxCollider))).size = new Vector3(1, 0.6f, 1);
		CloudSave_Checkbox box = (CloudSave_Checkbox)go.AddComponent(typeof(CloudSave_Checkbox));
		box.target = target;
		box.function = function;
		box.checkMark = MpText("Checked", go, 0.7f, 0, "x").gameObject;
		return box;
	}

	static Material MpMaterial(string name)
	{
		// Loads from the Multiplayer folder of Resources; Resources.Load returns null when no such
		// material exists.
		return (Material)Resources.Load("Multiplayer/" + name, typeof(Material));
	}
}
