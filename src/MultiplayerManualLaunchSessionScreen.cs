/*
 * Runs the lobby screen of a manually launched multiplayer session. It shows a scrollable page of
 * player rows, each with name, race, ready state, ping, a team button and a remove button, plus
 * session info text. OnEnable and OnGameChangedPlayers rebuild the screen through UpdateGameInfo
 * and UpdatePlayers. UpdatePlayers copies the game's player list into currPlayers, and scrolling,
 * team switching, removal, ping refresh and the start checks all index that copy as
 * firstVisibleIndex plus a row number. Update refreshes the visible pings about once a second and
 * advances the chat button blink. Starting the game needs every player ready and, in team modes
 * with more than one player, at least one player on each team.
 */
using UnityEngine;

[System.Serializable]
public class MultiplayerManualLaunchSessionScreen : MonoBehaviour {
	public MultiplayerSession session;
	public TextMesh[] playersTexts;
	public TextMesh[] playersPingTexts;
	public GameObject[] playersTeamButtons;
	public GameObject[] playersKillButtons;			
	public GameObject startButton;
	public CloudSave_Checkbox readyCheckbox;
	public GameObject buttonScrollPrev;
	public GameObject buttonScrollNext;
    public TextMesh gameInfoText1;
	public TextMesh gameInfoText2;
	public GameObject[] showChatButtonItems;
	public GameObject killPlayerConfirmWindow;
	public TextMesh killPlayerConfirmText;
	public CloudSave_Checkbox killPlayerBanCheckBox;
	/// <summary>
	/// Ping colors are chosen against the pingDisplayLow and pingDisplayMedium thresholds that
	/// Awake reads from the game config.
	/// </summary>
	public Color pingColorLow = new Color(0, 0.7f, 0);
	public Color pingColorMedium = new Color(0.86f, 0.86f, 0);
	public Color pingColorHigh = new Color(1, 0, 0);
	public Color localPlayerColor = new Color(0, 0, 0, 1);
	public Material materialTeamA;
	public Material materialTeamB;
	public Material materialTeamA_CTF;
	public Material materialTeamB_CTF;		
		
    /// <summary>
    /// Duration passed with every StartBlinkTime message used to point at controls that block team
    /// changes or the start.
    /// </summary>
    protected float notReadyBlinkTime = 3;
	protected bool noTeamsMode = false;
	/// <summary>
	/// Index into currPlayers of the player shown on row 0, so row r shows
	/// currPlayers[firstVisibleIndex + r].
	/// </summary>
	protected int firstVisibleIndex = 0;
	/// <summary>
	/// Copy of the game's player list, rebuilt by each UpdatePlayers call and null until the first
	/// one.
	/// </summary>
	protected MultiplayerPlayer[] currPlayers;
	/// <summary>
	/// Time.time at which the chat items toggle next; 0 means no blink is scheduled.
	/// </summary>
	protected float blinkChatButtonTime = 0;
	protected float blinkChatButtonCount = 0;
	/// <summary>
	/// networkNum of the player picked in OnClickKill, waiting for OnConfirmKillPlayer, which
	/// resets it to 0.
	/// </summary>
	protected int killPlayerNetworkNum = 0;
	protected int pingDisplayLow;
	protected int pingDisplayMedium;
	protected float lastUpdatePingTime;
	protected Color defaultPlayerColor;

	public virtual void Awake () {
		pingDisplayLow = GameConfig.GetConfigValueAsInt("MultiplayerPingDisplayLow");
		pingDisplayMedium = GameConfig.GetConfigValueAsInt("MultiplayerPingDisplayMedium");
		// Keeps the first row's own color so UpdatePlayer can restore rows that are not the local
		// player after highlighting.
		defaultPlayerColor = playersTexts[0].color;
	}

	public virtual void Start () {
	}
	
	public virtual void OnEnable () {
		// Clears any blink that was running when the screen was disabled and makes all chat items
		// visible again, so none stay hidden.
		blinkChatButtonCount = 0;
		blinkChatButtonTime = 0;
		for (int i = 0; i < showChatButtonItems.Length; i++)
			showChatButtonItems[i].renderer.enabled = true;
		
		noTeamsMode = false;
		// In game types that put all players in one team, UpdatePlayer hides the team buttons.
		if (MultiplayerConfig.IsPlayersInOneTeamGameType(MultiplayerGame.instance.GetGameConfig().gameType))
			noTeamsMode = true;		
		
		UpdateGameInfo();
		UpdatePlayers();
		
		// UpdatePlayers has just filled the pings, so the next periodic refresh comes one second
		// later.
		lastUpdatePingTime = Time.time;
	}

	public virtual void Update () {
		StepBlinkChatButton();
		
		if (Time.time - lastUpdatePingTime > 1.0f) {
			lastUpdatePingTime = Time.time;
			UpdatePlayersPing();
		}
	}
					
	public virtual void UpdateGameInfo () {
        if (MultiplayerGame.instance != null) {
            gameInfoText1.text = MultiplayerStartGameScreen.GetSessionInfoLine(0, MultiplayerGame.instance.GetGameConfig(), MultiplayerGame.instance.GetPlayers().Count);
            gameInfoText2.text = MultiplayerStartGameScreen.GetSessionInfoLine(1, MultiplayerGame.instance.GetGameConfig(), MultiplayerGame.instance.GetPlayers().Count) + "\n" +
                                 MultiplayerStartGameScreen.GetSessionInfoLine(2, MultiplayerGame.instance.GetGameConfig(), MultiplayerGame.instance.GetPlayers().Count);
			
			// SendMessage is used with its default options here, so Unity reports an error if no
			// component on the text object handles TextChanged.
			gameInfoText1.gameObject.SendMessage("TextChanged");
            gameInfoText2.gameObject.SendMessage("TextChanged");
        } else {
            gameInfoText1.text = string.Empty;
            gameInfoText2.text = string.Empty;
        }
    }
	
	public virtual void UpdatePlayers () {	
		int i = 0, line = 0, j = 0;
		MultiplayerPlayer localPlayer = null;		
		
		if (MultiplayerGame.instance != null) {
			localPlayer = MultiplayerGame.instance.GetLocalPlayer();
			// Pulls the page back when players leave, so the page stays full where it can. With 4
			// rows, index 3 and 5 players, 3+4 > 5 gives index max(5-4, 0) = 1; with 2 players it
			// gives 0.
			if (firstVisibleIndex + playersTexts.Length > MultiplayerGame.instance.GetPlayers().Count)
				firstVisibleIndex = Mathf.Max(MultiplayerGame.instance.GetPlayers().Count - playersTexts.Length, 0);
			                    
			// Later handlers use the order captured here, not the game's live list, until the next
			// UpdatePlayers.
			currPlayers = new MultiplayerPlayer[MultiplayerGame.instance.GetPlayers().Count];
			
			i = 0;
			while (i < MultiplayerGame.instance.GetPlayers().Count) {
				currPlayers[j] = MultiplayerGame.instance.GetPlayers()[i];
				j++;
				i++;
			}
			
			j = firstVisibleIndex;
			// Fills rows from firstVisibleIndex until either the rows or the players run out.
			for (i = j; i < currPlayers.Length; i++) {
				UpdatePlayer(line, currPlayers[i]);
				line++;
				j++;
				if (line >= playersTexts.Length)
					break;
			}
		}
				
		// Any rows left over are hidden through the null-player branch of UpdatePlayer.
		while (line < playersTexts.Length)
			UpdatePlayer(line++, null);
		
		if (localPlayer != null) {
			readyCheckbox.isChecked = localPlayer.isReady;
		}	
		
		if (MultiplayerGame.instance != null)
			startButton.gameObject.SetActive(MultiplayerGame.instance.IsServer());
		
		buttonScrollPrev.SetActive(firstVisibleIndex > 0);
		buttonScrollNext.SetActive(firstVisibleIndex + playersTexts.Length < currPlayers.Length);
	}
	
	public virtual void UpdatePlayersPing () {		
		int i = 0;
		int line = 0;		
		
		if (MultiplayerGame.instance == null || currPlayers == null)
			return;
				
		i = firstVisibleIndex;
		for (int index = i; index < currPlayers.Length; index++) {
			UpdatePlayerPing(currPlayers[index], line);
			line++;
			i++;
			if (line >= playersTexts.Length)
				break;
		}
	}
		
	/// <summary>
	/// With no game or a null player the row's controls are hidden. Otherwise the text reads name
	/// with clan, " - ", translated race, plus a ready tag, and the local player's row uses
	/// localPlayerColor.
	/// </summary>
	public virtual void UpdatePlayer (int idxLine, MultiplayerPlayer player) {		
		if (MultiplayerGame.instance == null || player == null) {
			playersTexts[idxLine].gameObject.SetActive(false);
			
			// Ping texts are optional and may be fewer than the rows, so each access is guarded.
			if (playersPingTexts != null && idxLine < playersPingTexts.Length)
				playersPingTexts[idxLine].gameObject.SetActive(false);
			
			playersTeamButtons[idxLine].SetActive(false);
			playersKillButtons[idxLine].SetActive(false);
		} else {
			playersTexts[idxLine].gameObject.SetActive(true);
			playersTexts[idxLine].text = MultiplayerGame.GetNameWithClan(player) + " - " + Trl.Get(Race.raceNames[(int)player.gameplayInfo.GetRace()]);
			playersTexts[idxLine].color = player == MultiplayerGame.instance.GetLocalPlayer() ? localPlayerColor : defaultPlayerColor;
			if (player.isReady)
				playersTexts[idxLine].text += " " + Trl.Get("tNetPlayerInfoReady");
			
			playersTexts[idxLine].gameObject.SendMessage("TextChanged");
			
			if (playersPingTexts != null && idxLine < playersPingTexts.Length) {
				playersPingTexts[idxLine].gameObject.SetActive(true);
				UpdatePlayerPing(player, idxLine);
			}
			
			if (noTeamsMode) {
				playersTeamButtons[idxLine].SetActive(false);
			} else {
				playersTeamButtons[idxLine].SetActive(true);
				// The team button is clickable for the host, on the local player's own row, or
				// once there are more than two players. A client in a two-player lobby sees the
				// other player's button disabled.
				if (MultiplayerGame.instance.IsServer() || player.networkNum == MultiplayerGame.instance.LocalPlayerNum() || MultiplayerGame.instance.GetPlayers().Count > 2)
					playersTeamButtons[idxLine].SendMessage("SetEnabled", true);
				else
					playersTeamButtons[idxLine].SendMessage("SetEnabled", false);
				
				// Capture-the-flag games use their own pair of team materials.
				if (MultiplayerGame.instance.GetGameConfig().gameType == eMultiGameType.CTF)
					playersTeamButtons[idxLine].renderer.material = (player.team == MultiplayerTeam.TeamA ? materialTeamA_CTF : materialTeamB_CTF);
				else
					playersTeamButtons[idxLine].renderer.material = (player.team == MultiplayerTeam.TeamA ? materialTeamA : materialTeamB);
			}
						
			// The remove button appears only in reserved games, only for the host, and never on
			// the host's own row.
			if (MultiplayerGame.instance.GetGameConfig().reservedGame && 
				MultiplayerGame.instance.IsServer() && 
				player.networkNum != MultiplayerGame.instance.LocalPlayerNum())
				playersKillButtons[idxLine].SetActive(true);
			else
				playersKillButtons[idxLine].SetActive(false);
		}
	}
		
	public virtual void OnGameChangedPlayers () {
		// Changes that arrive while the screen is inactive are ignored; OnEnable rebuilds
		// everything anyway.
		if (!gameObject.activeSelf)
			return;
		
		UpdateGameInfo();
		UpdatePlayers();
	}
	
	public virtual void OnScrollPrev () {
		if (firstVisibleIndex > 0)
			firstVisibleIndex--;
			
		UpdatePlayers();
	}
	
	public virtual void OnScrollNext () {
		if (firstVisibleIndex + playersTexts.Length < currPlayers.Length)
			firstVisibleIndex++;
			
		UpdatePlayers();
	}
	
	public virtual void OnSwitchTeam (int lineIdx) {
		// On the local player's own row the team toggles unless that player is ready, in which
		// case the ready checkbox blinks instead. The host can toggle any other row under the same
		// check on the host's own ready state. Other clicks do nothing.
		if (MultiplayerGame.instance != null && currPlayers[firstVisibleIndex + lineIdx] == MultiplayerGame.instance.GetLocalPlayer()) {
			if (MultiplayerGame.instance != null && MultiplayerGame.instance.IsLocalPlayerReady())
				readyCheckbox.gameObject.BroadcastMessage("StartBlinkTime", notReadyBlinkTime);
			else if (MultiplayerGame.instance != null)
				MultiplayerGame.instance.SetLocalPlayerTeam(MultiplayerGame.instance.GetLocalPlayer().team == MultiplayerTeam.TeamA ? MultiplayerTeam.TeamB : MultiplayerTeam.TeamA);
        } else if (MultiplayerGame.instance != null && MultiplayerGame.instance.IsServer()) {
			if (MultiplayerGame.instance != null && MultiplayerGame.instance.IsLocalPlayerReady())
				readyCheckbox.gameObject.BroadcastMessage("StartBlinkTime", notReadyBlinkTime);
			else {
				// The row must map to an existing entry of the current snapshot.
				if (currPlayers == null || firstVisibleIndex + lineIdx < 0 || firstVisibleIndex + lineIdx >= currPlayers.Length)
					return;
					
				MultiplayerGame.instance.SetPlayerTeam(currPlayers[firstVisibleIndex + lineIdx].networkNum, currPlayers[firstVisibleIndex + lineIdx].team == MultiplayerTeam.TeamA ? MultiplayerTeam.TeamB : MultiplayerTeam.TeamA);
			}
		}
	}
	
	public virtual void OnClickKill (int lineIdx) {
		// Only a valid row that is not the local player opens the confirmation. The ban checkbox
		// is cleared each time, so a ban must be chosen again for every removal.
		int playerIdx = firstVisibleIndex + lineIdx;
		if (playerIdx < 0 || playerIdx >= currPlayers.Length || (MultiplayerGame.instance != null && currPlayers[playerIdx].networkNum == MultiplayerGame.instance.LocalPlayerNum()))
			return;
		
		killPlayerNetworkNum = currPlayers[playerIdx].networkNum;
		killPlayerConfirmText.text = Trl.GetFormat("tNetConfirmRemovePlayerMessage", MultiplayerGame.GetNameWithClan(currPlayers[playerIdx]));
		killPlayerConfirmWindow.SetActive(true);
		killPlayerConfirmText.gameObject.SendMessage("TextChanged");
		killPlayerBanCheckBox.isChecked = false;
	}
	
	public virtual void OnConfirmKillPlayer() {
		// The player is found again by networkNum, because currPlayers may have been rebuilt while
		// the confirmation window was open.
		for (int i = 0; i < currPlayers.Length; i++)
			if (killPlayerNetworkNum == currPlayers[i].networkNum) {
				// Players with accountUID 0 get no ban or temporary-removal record but are still
				// removed from the session.
				if (currPlayers[i].accountUID != 0) {
					if (killPlayerBanCheckBox.isChecked)
						Player.AddNetBannedPlayerID(currPlayers[i].accountUID, currPlayers[i].name);
					else
						MultiplayerSession.AddPlayerTempRemovedFromCurrentSession(currPlayers[i].accountUID);
					
					// After a ban or temporary removal, the net session's banned-player custom
					// parameter is rewritten with the full current list.
					string customParams = MultiplayerSession.GetBannedPlayersCustomParamsList();
					if (session.GetNetSession() != null)
						session.GetNetSession().UpdateCustomParams((int)eCustomParamsAssignment.BannedPlayerIDs, customParams);
				}
											
				MultiplayerGame.instance.RemovePlayerFromSessionByHost(killPlayerNetworkNum);
				
				break;
			}
		
		killPlayerNetworkNum = 0;
	}
	
	public virtual void UpdatePlayerPing (MultiplayerPlayer player, int idxLine) {
		int playerPing = 0;
		
		// The local player's ping stays 0, and any RTT of 0 or below blanks the text, so the own
		// row shows no ping.
		if (MultiplayerGame.instance != null && player.networkNum != MultiplayerGame.instance.LocalPlayerNum())
			playerPing = MultiplayerGame.instance.GetPlayerRTT(player.networkNum);
		
		if (playersPingTexts != null && idxLine < playersPingTexts.Length) {
			if (playerPing > 0) {
				playersPingTexts[idxLine].text = Trl.GetFormat("tNetPingInfo", playerPing.ToString());
				// Thresholds are inclusive. If low were 100 and medium 200, an RTT of 100 shows
				// the low color, 150 the medium color and 201 the high color.
				if (playerPing <= pingDisplayLow)
					playersPingTexts[idxLine].color = pingColorLow;
				else if (playerPing <= pingDisplayMedium)
					playersPingTexts[idxLine].color = pingColorMedium;
				else
					playersPingTexts[idxLine].color = pingColorHigh;
			} else {
				playersPingTexts[idxLine].text = string.Empty;
			}
		}
	}

	public virtual void OnBack () {
		session.OnBackFromManualLaunchSessionScreen();		
	}
		
	public virtual void OnShowSessionChat () {
		session.OnOpenSessionChat();
	}
	
	public virtual void BlinkChatButton () {
		// Each call refills the count to 5 cycles. A blink already in progress keeps its schedule
		// and only gets its count topped up.
		blinkChatButtonCount = 5;
		if (blinkChatButtonTime == 0)
			blinkChatButtonTime = Time.time + 0.8f;
	}
	
	public virtual void StepBlinkChatButton () {
		// Each step flips every chat item; show ends up as the last item's new state. Items stay
		// visible for 0.8 s and hidden for 0.5 s. The count drops only when they reappear, so
		// after 5 reappearances the blink stops with them visible and the timer returns to 0.
		if (blinkChatButtonCount > 0 && Time.time > blinkChatButtonTime) {
			bool show = false;
			for (int i = 0; i < showChatButtonItems.Length; i++) {
				showChatButtonItems[i].renderer.enabled = !showChatButtonItems[i].renderer.enabled;
				show = showChatButtonItems[i].renderer.enabled;
			}
			
			blinkChatButtonTime = Time.time + (show ? 0.8f : 0.5f);
			if (show) {
				blinkChatButtonCount -= 1;
				if (blinkChatButtonCount == 0)
					blinkChatButtonTime = 0;
			}
		}
	}
	
	public virtual void OnReady () {	
		if (MultiplayerGame.instance != null)
			MultiplayerGame.instance.SetLocalPlayerReady(readyCheckbox.isChecked);
	}
	
	public virtual void OnStart () {
		if (MultiplayerGame.instance == null || !MultiplayerGame.instance.AreAllPlayersReady()) {
			// When not everyone is ready, the ready checkbox blinks, and so does each row of a
			// not-ready player that is on the current page.
			readyCheckbox.gameObject.BroadcastMessage("StartBlinkTime", notReadyBlinkTime);
			
			if (MultiplayerGame.instance != null && currPlayers != null) {
				for (int i = 0; i < currPlayers.Length; i++)
					if (!currPlayers[i].isReady && i >= firstVisibleIndex && i < firstVisibleIndex + playersTexts.Length)
						playersTexts[i - firstVisibleIndex].gameObject.SendMessage("StartBlinkTime", notReadyBlinkTime);
			}
		} else {
			// In team modes with more than one player, an empty team blocks the start and the
			// visible team buttons blink instead.
			if (!noTeamsMode && MultiplayerGame.instance.GetPlayers().Count > 1)
				if (MultiplayerGame.instance.CountPlayersInTeam(MultiplayerTeam.TeamA) == 0 || MultiplayerGame.instance.CountPlayersInTeam(MultiplayerTeam.TeamB) == 0) {
					if (MultiplayerGame.instance != null && currPlayers != null) {
						for (int i = 0; i < currPlayers.Length; i++)
							if (i >= firstVisibleIndex && i < firstVisibleIndex + playersTexts.Length)
								playersTeamButtons[i - firstVisibleIndex].gameObject.SendMessage("StartBlinkTime", notReadyBlinkTime);
					}
					
					return;
				}
			
			MultiplayerGame.instance.StartGame();
		}
	}
}
