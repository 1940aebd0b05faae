using UnityEngine;

[System.Serializable()]
public class UI_Multiplayer_Players : MonoBehaviour {
	public TextMesh[]    playersNames;        //names of all players in left list
	public TextMesh[]    playersPingTexts;    //texts with player's ping value
	public GameObject[]  playersBanButtons;   //net-ban buttons at the end of player name
	public System.Collections.Generic.List<uint> playersUIDs = new System.Collections.Generic.List<uint>(); //array of uids of players currently visible in user box
	public System.Collections.Generic.List<int>  playersNetworkNums = new System.Collections.Generic.List<int>(); //array of network nums of players currently visible in user box

	public GameObject    buttonClose;              //close button - for window closing
	public GameObject    buttonScrollPrev;         //previous (up) scroll button
	public GameObject    buttonScrollNext;         //next (down) scroll button

	public Color pingColorLow = new Color(0, 0.7f, 0);
	public Color pingColorMedium = new Color(0.86f, 0.86f, 0);
	public Color pingColorHigh = new Color(1f, 0, 0);

	protected int  firstVisibleIndex;      //index of list player which is visible as first (on the top) on list window
	protected int  allPlayersCnt=0;          //number of all valid players - for scroll buttons activation
	protected int  pingDisplayLow;			//settings - display color thresholds
	protected int  pingDisplayMedium;
	protected float lastUpdatePingTime=0;

	public virtual void Awake() {
		pingDisplayLow = GameConfig.GetConfigValueAsInt("MultiplayerPingDisplayLow");
		pingDisplayMedium = GameConfig.GetConfigValueAsInt("MultiplayerPingDisplayMedium");
	}

	public virtual void Start() {
		allPlayersCnt=0;
		// Init returns false when there is no game or no player array; FillItems(0) then still
		// runs so every row and both scroll buttons are hidden.
		if(!Init()) FillItems(0);
	}

	//version of Start called when window is to be activated
	public virtual void OnEnable() {
		// A count of zero means Init has not found any players yet, so it is retried here and in
		// every Update until one is counted.
		if(allPlayersCnt==0) Init();
		// Once the local player has won, lost or drawn, the close button is pointed at the finish
		// window instead.
		if(MultiplayerGame.instance && MultiplayerGame.instance.IsLocalPlayerVictoryDefeatOrDraw()) buttonClose.SendMessage("SetObjectToShow", UI_Multiplayer.GetFinishWindow());

		lastUpdatePingTime=0;
	}

	public virtual bool Init() {
		if(MultiplayerGame.instance) {
			MultiplayerPlayer[] multiplayerPlayers = MultiplayerGame.instance.GetAllPlayersOnStart();
			if(multiplayerPlayers != null) {
				for(int i=0; i<multiplayerPlayers.Length; i++) {
					// Counts players other than the local one with a nonzero account UID;
					// FillItems uses the same test, so the count and the listed rows agree.
					if(multiplayerPlayers[i].networkNum!=MultiplayerGame.instance.LocalPlayerNum() && multiplayerPlayers[i].accountUID!=0) allPlayersCnt++;		//do not display local player
				}
				FillItems(0);
				return true;
			}
		}
		return false;
	}

	public virtual void Update() {
		if(allPlayersCnt==0) Init();

		// lastUpdatePingTime is reset only in OnEnable and never set here, so once a second has
		// passed since then, pings are refreshed on every frame.
		if(Time.time-lastUpdatePingTime>1.0f) {
			UpdatePlayersPing();
		}
	}

	//called in Update to update pings for currently visible players
	public virtual void UpdatePlayersPing() {
		if(!MultiplayerGame.instance) return;

		int	idxLine=0;
		// playersNetworkNums holds only the visible rows, filled from line 0.
		for(int i=0; i<playersNetworkNums.Count; i++) {
			UpdatePlayerPing(playersNetworkNums[i], idxLine++);
			if(idxLine>=playersNames.Length) break;		//user visible limit reached
		}
	}

	//fills playeres in list of visible players - firstVisible is index of first visible item
	public virtual void FillItems(int firstVisible) {
		firstVisibleIndex=firstVisible;
		playersUIDs.Clear();
		playersNetworkNums.Clear();
		int  idxLine=0;
		if(MultiplayerGame.instance) {
			MultiplayerPlayer[] multiplayerPlayers = MultiplayerGame.instance.GetAllPlayersOnStart();

			if(multiplayerPlayers != null) {
				// firstVisibleIndex counts listed players, as allPlayersCnt does: that many are skipped.
				int skip=firstVisibleIndex;
				for(int i=0; i<multiplayerPlayers.Length; i++) {
					if(multiplayerPlayers[i].networkNum!=MultiplayerGame.instance.LocalPlayerNum() && multiplayerPlayers[i].accountUID!=0) {		//do not display local player
						if(skip-->0) continue;
						playersNames[idxLine].gameObject.SetActive(true);
						playersNames[idxLine].text=MultiplayerGame.GetNameWithClan(multiplayerPlayers[i]);
						if(Player.IsNetBannedPlayerID(multiplayerPlayers[i].accountUID)) {
							playersNames[idxLine].text = playersNames[idxLine].text + " " + Trl.Get("tNetBannedPlayerLabel");
							playersBanButtons[idxLine].SetActive(false);
						} else playersBanButtons[idxLine].SetActive(true);
						playersNames[idxLine].gameObject.SendMessage("TextChanged");

						UpdatePlayerPing(multiplayerPlayers[i].networkNum, idxLine);

						playersUIDs.Add(multiplayerPlayers[i].accountUID);
						playersNetworkNums.Add(multiplayerPlayers[i].networkNum);
						idxLine++;
						if(idxLine>=playersNames.Length) break;
					}
				}
			}
		}
		// Rows past the last filled line are hidden so that names, pings and ban buttons from an
		// earlier page do not stay on screen.
		for(; idxLine<playersNames.Length; idxLine++) {
			playersNames[idxLine].gameObject.SetActive(false);
			if(playersPingTexts!=null && idxLine<playersPingTexts.Length) playersPingTexts[idxLine].gameObject.SetActive(false);
			playersBanButtons[idxLine].SetActive(false);
		}

		buttonScrollPrev.SetActive(firstVisibleIndex>0);
		// Next is shown only while rows remain below the last visible line; e.g. 5 rows, first
		// index 3, 8 players gives 3+5<8, so Next stays visible.
		buttonScrollNext.SetActive(firstVisibleIndex+playersNames.Length<allPlayersCnt);
	}

	public virtual void UpdatePlayerPing(int networkNum, int idxLine) {
		int ping=MultiplayerGame.instance.GetPlayerRTT(networkNum);
		// Ping texts may be missing or fewer than the name rows, so the line index is checked
		// before each use.
		if(playersPingTexts!=null && idxLine<playersPingTexts.Length) {
			// A ping of zero or less is shown as an empty text, and the colour is left unchanged.
			if(ping>0) {
				playersPingTexts[idxLine].text=Trl.GetFormat("tNetPingInfo", ping.ToString());
				if(ping<=pingDisplayLow) playersPingTexts[idxLine].color=pingColorLow;
				else if(ping<=pingDisplayMedium) playersPingTexts[idxLine].color=pingColorMedium;
				else playersPingTexts[idxLine].color=pingColorHigh;
			} else playersPingTexts[idxLine].text=string.Empty;
		}
	}

	public virtual void OnBanPlayer(int idxName) {
		// idxName is a visible line; playersUIDs holds only the filled lines, so an index past
		// them does nothing.
		if(idxName>=0 && idxName<playersUIDs.Count) {
			Player.AddNetBannedPlayerID(playersUIDs[idxName], playersNames[idxName].text);
			playersNames[idxName].text = playersNames[idxName].text + " " + Trl.Get("tNetBannedPlayerLabel");
			playersBanButtons[idxName].SetActive(false);
		}
	}

	public virtual void OnScrollPrev() {
		if(firstVisibleIndex>0) FillItems(firstVisibleIndex-1);
	}

	public virtual void OnScrollNext() {
		if(firstVisibleIndex+playersNames.Length<allPlayersCnt) FillItems(firstVisibleIndex+1);
	}

}
