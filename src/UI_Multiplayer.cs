using UnityEngine;

/// <summary>
/// The multiplayer match's own UI: a message line, the time left in the turn, received chat, the
/// finish window (victory, defeat or draw with the rewards, revenge) and the way back to base.
/// </summary>
[System.Serializable]
public class UI_Multiplayer : MonoBehaviour
{
	[System.NonSerialized]
	public static UI_Multiplayer instance;

	public TextMesh messageText;
	public TextMesh timeLimitText;
	public ChatScreenKeyboard chatKeyboard;		// the match chat, when open it shows new lines itself
	public GameObject finishWindow;
	public TextMesh finishTitleText;
	public TextMesh finishInfoText;
	public GameObject revengeButton;
	public GameObject[] hideUI = { };			// hidden when the finish window shows

	float messageTime;			// when the message goes (0: stays until replaced)
	bool messageBlink;
	bool messageEvenWhenFinished;

	public virtual void Awake()
	{
		instance = this;
		if (messageText)
			messageText.gameObject.SetActive(false);
		if (finishWindow)
			finishWindow.SetActive(false);
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public static GameObject GetFinishWindow()
	{
		return instance ? instance.finishWindow : null;
	}

	public static void MessageInfo(string msg, float time, bool blink)
	{
		MessageInfo(msg, time, blink, false);
	}

	/// <summary>
	/// Shows msg on the message line for time seconds (0: until the next message; an empty msg
	/// hides the line). Once the finish window is up, only a message marked evenWhenFinished shows.
	/// </summary>
	public static void MessageInfo(string msg, float time, bool blink, bool evenWhenFinished)
	{
		if (!instance || !instance.messageText)
		{
			if (msg.Length > 0)
				Debug.Log("UI_Multiplayer: " + msg);
			return;
		}
		if (!evenWhenFinished && instance.finishWindow && instance.finishWindow.activeSelf)
			return;
		instance.messageText.text = msg;
		instance.messageText.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
		instance.messageText.gameObject.SetActive(msg.Length > 0);
		instance.messageTime = time > 0 ? Time.time + time : 0;
		instance.messageBlink = blink;
		instance.messageEvenWhenFinished = evenWhenFinished;
	}

	public static void OnReceivedMultiplayerChat(string chat, bool teamOnly)
	{
		if (instance && instance.chatKeyboard && instance.chatKeyboard.gameObject.activeInHierarchy)
			instance.chatKeyboard.OnReceivedMultiplayerChat();
		else
			MessageInfo(chat, 5f, false);
	}

	public static void ShowFinishWindow(bool victory, bool draw)
	{
		MultiplayerGame game = MultiplayerGame.instance;
		if (!instance || !instance.finishWindow || !game)
			return;
		foreach (GameObject go in instance.hideUI)
			if (go)
				go.SetActive(false);
		instance.finishWindow.SetActive(true);
		instance.finishTitleText.text = Trl.Get(victory ? "tVictoryMsg" : draw ? "tNetDrawMsg" : "tDefeatMsg");
		string info = Trl.GetFormat("tNetFinishRewardFormat", game.GetFinishMissionTotalRewardGold().ToString(),
			game.GetFinishMissionDamageRewardGold().ToString(), game.GetFinishMissionVictoryRewardGold().ToString(),
			game.GetFinishMissionChestLootedGold().ToString(), game.GetFinishMissionChestLootedScrollsCount().ToString(),
			game.GetFinishMissionChestLootedPotionsCount().ToString());
		if (game.HaveScorePointsToSend(false))
			info += "\n" + Trl.GetFormat("tNetFinishScoreFormat", game.GetFinishMissionScorePoints().ToString(), game.GetFinishMissionTournamentPoints().ToString());
		instance.finishInfoText.text = info;
		instance.finishInfoText.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
		if (instance.messageText && !instance.messageEvenWhenFinished)
			instance.messageText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Revenge button: the match restarts when every player asked for it.
	/// </summary>
	public virtual void OnRevenge()
	{
		if (MultiplayerGame.instance)
			MultiplayerGame.instance.RequestLocalPlayerRevenge();
	}

	/// <summary>
	/// Back button of the finish window.
	/// </summary>
	public virtual void OnBackToBase()
	{
		MultiplayerGame game = MultiplayerGame.instance;
		BackFromMissionToBase(!game ? eBackFromMulti.Exit : game.IsLocalPlayerVictory() ? eBackFromMulti.Victory : game.IsLocalPlayerDraw() ? eBackFromMulti.Draw : eBackFromMulti.Defeat);
	}

	/// <summary>
	/// Leaves the match (or the lobby) for the base. Leaving a running match sends the score, which
	/// counts as a loss where MultiplayerGame says so.
	/// </summary>
	public static void BackFromMissionToBase(eBackFromMulti result)
	{
		MultiplayerGame game = MultiplayerGame.instance;
		if (game && game.IsGameStarted() && game.GetLocalPlayer() != null
			&& !game.IsLocalPlayerVictoryDefeatOrDraw() && !game.GetLocalPlayer().isDetectedCheating)
			game.SendScoreToServer();
		Player.BackFromMulti(result);
		MultiplayerGame.ShutdownNetwork();
		LoadingLevel.LoadLevel(Player.GetBaseSceneName((eRace)Player.currentRace), false);
	}

	public virtual void Update()
	{
		if (messageText && messageText.text.Length > 0)
		{
			if (messageTime > 0 && Time.time > messageTime)
			{
				messageText.text = string.Empty;
				messageText.gameObject.SetActive(false);
			}
			else if (messageBlink)
				messageText.gameObject.SetActive(Time.time % 0.5f < 0.35f);
		}

		MultiplayerGame game = MultiplayerGame.instance;
		if (!game)
			return;

		if (timeLimitText)
		{
			// the seconds left blink in the last timeLimitBlink seconds
			float left = MultiplayerMission.GetRemainingTurnTime();
			bool show = game.IsGameStarted() && !game.IsLocalPlayerVictoryDefeatOrDraw() && left > 0;
			timeLimitText.text = ((int)Mathf.Ceil(left)).ToString();
			timeLimitText.gameObject.SetActive(show && (left > MultiplayerConfig.timeLimitBlink || Time.time % 1f < 0.6f));
		}

		if (finishWindow && finishWindow.activeSelf && revengeButton)
			revengeButton.SetActive(game.IsRevengePossible() && !game.IsRevengeRequestedByLocalPlayer());

		// Every player asked for revenge and the server is restarting: this game is ready too.
		if (game.IsRestartingRevenge() && game.IsRevengeRequestedByLocalPlayer() && !game.IsReadyStartRevengeByLocalPlayer())
			game.SetReadyLocalPlayerRevenge();
	}
}
