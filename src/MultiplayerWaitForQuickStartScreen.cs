/*
 * Drives a wait screen shown while a quick-start multiplayer session searches, gathers players or
 * starts. Update refreshes it about every 0.7 seconds. Each refresh advances an animated dot
 * suffix and rebuilds two texts: the game info lines from MultiplayerGame.instance, and a status
 * text from the session state, the joined players and the hosts listed by the master. For a
 * limited time the session buttons may offer other hosts, and a press reaches OnJoinOtherSession.
 * BlinkChatButton arms a chat-button blink that StepBlinkChatButton plays out frame by frame.
 */
using System;
using UnityEngine;

[Serializable]
public class MultiplayerWaitForQuickStartScreen : MonoBehaviour
{
	public MultiplayerSession session;
	public TextMesh textSession;
	public TextMesh textTips;
	public TextMesh[] sessionsButtonsTexts;
	public int showOtherSessionsMaxTimeSec;
	public TextMesh gameInfoText1;
	public TextMesh gameInfoText2;
	public GameObject[] showChatButtonItems;
	protected string dotsSuffix;
	protected float nextDotTime;
	/// <summary>
	/// Once true, the other-sessions offer stays hidden until OnEnable clears it.
	/// </summary>
	protected bool otherSessionsWereNotDisplayed;
	/// <summary>
	/// Zero means the offer timer has not started yet.
	/// </summary>
	protected float showOtherSessionsStartTime;
	/// <summary>
	/// Set during UpdateInfo and false if any host put on a button fails IsMatchingSessionConfig.
	/// OnJoinOtherSession reads it.
	/// </summary>
	protected bool otherSessionsMatching;
	protected float blinkChatButtonTime;
	/// <summary>
	/// Visible phases left to blink. It drops by one each time the items turn visible again.
	/// </summary>
	protected float blinkChatButtonCount;

	public MultiplayerWaitForQuickStartScreen()
	{
		showOtherSessionsMaxTimeSec = 30;
		dotsSuffix = " .";
	}

	public virtual void Start()
	{
		textTips.gameObject.SetActive(false);
		for (int i = 0; i < sessionsButtonsTexts.Length; i++)
		{
			sessionsButtonsTexts[i].gameObject.transform.parent.gameObject.SetActive(false);
		}
		UpdateGameInfo();
		UpdateInfo();
	}

	public virtual void OnEnable()
	{
		// Resetting on each enable stops a blink left from an earlier showing and makes the chat
		// items visible.
		blinkChatButtonCount = 0;
		blinkChatButtonTime = 0;
		for (int i = 0; i < showChatButtonItems.Length; i++)
		{
			showChatButtonItems[i].GetComponent<Renderer>().enabled = true;
		}
		dotsSuffix = " .";
		nextDotTime = Time.time;
		otherSessionsWereNotDisplayed = false;
		showOtherSessionsStartTime = 0;
	}

	public virtual void Update()
	{
		StepBlinkChatButton();
		// Every ~0.7s the suffix grows " ." to " .." to " ...". At length 5 it falls back to " .",
		// so at most three dots show.
		if (!(Time.time - nextDotTime <= 0.7f))
		{
			nextDotTime = Time.time;
			dotsSuffix += ".";
			if (dotsSuffix.Length > 4)
			{
				dotsSuffix = " .";
			}
			UpdateGameInfo();
			UpdateInfo();
		}
	}

	public virtual void UpdateGameInfo()
	{
		if (MultiplayerGame.instance != null)
		{
			gameInfoText1.text = MultiplayerStartGameScreen.GetSessionInfoLine(0, MultiplayerGame.instance.GetGameConfig(), MultiplayerGame.instance.GetPlayers().Count);
			gameInfoText2.text = MultiplayerStartGameScreen.GetSessionInfoLine(1, MultiplayerGame.instance.GetGameConfig(), MultiplayerGame.instance.GetPlayers().Count) + "\n" + MultiplayerStartGameScreen.GetSessionInfoLine(2, MultiplayerGame.instance.GetGameConfig(), MultiplayerGame.instance.GetPlayers().Count);
			gameInfoText1.gameObject.SendMessage("TextChanged");
			gameInfoText2.gameObject.SendMessage("TextChanged");
		}
		else
		{
			gameInfoText1.text = string.Empty;
			gameInfoText2.text = string.Empty;
		}
	}

	public virtual void UpdateInfo()
	{
		string text = string.Empty;
		string playersList = string.Empty;
		// Starts at 1 for the local player, and each other listed player adds one.
		int playersJoined = 1;

		bool searching = false;
		if (session.GetGameConfig() != null)
		{
			SessionState state = session.GetCurrentSessionState();
			// In these states the screen shows only the searching message and hides every session
			// button.
			searching = state == SessionState.searchingLanSession || state == SessionState.waitingForSessionsListFromMaster || state == SessionState.joiningToSession || state == SessionState.restarting;
		}

		if (searching)
		{
			text += Trl.Get("tNetSearchingForSessions") + dotsSuffix;
			for (int i = 0; i < sessionsButtonsTexts.Length; i++)
			{
				sessionsButtonsTexts[i].gameObject.transform.parent.gameObject.SetActive(false);
			}
		}
		else
		{
			if (MultiplayerGame.instance != null)
			{
				for (int i = 0; i < MultiplayerGame.instance.GetPlayers().Count; i++)
				{
					// The local player is skipped, so the list names only the others.
					if (MultiplayerGame.instance.GetPlayers()[i] == MultiplayerGame.instance.GetLocalPlayer())
					{
						continue;
					}
					if (playersList.Length > 0)
					{
						playersList += "\n";
					}
					playersList += MultiplayerGame.GetNameWithClan(MultiplayerGame.instance.GetPlayers()[i]) + " - " + Trl.Get(Race.raceNames[(int)MultiplayerGame.instance.GetPlayers()[i].gameplayInfo.GetRace()]);
					MultiplayerGame.instance.GetPlayerRTT(MultiplayerGame.instance.GetPlayers()[i].networkNum);
					playersJoined++;
				}
			}

			if (playersList.Length > 0)
			{
				text += Trl.Get("tNetJoinedPlayersLabel");
				text += "\n";
				text += playersList;
				text += "\n";
			}

			// Example: with playersCount 4, two joined gives the plural message with "2". Three
			// joined gives the single-player message, and four gives the starting message.
			if (session.GetGameConfig() != null && session.GetGameConfig().playersCount > playersJoined)
			{
				if (session.GetGameConfig().playersCount - playersJoined > 1)
				{
					text += Trl.GetFormat("tNetWaitingForRemainingPlayerMulti", (session.GetGameConfig().playersCount - playersJoined).ToString()) + dotsSuffix;
				}
				else
				{
					text += Trl.Get("tNetWaitingForRemainingPlayerOne") + dotsSuffix;
				}
			}
			else
			{
				text += Trl.Get("tNetStartingGame") + dotsSuffix;
			}

			// The offer needs a non-empty master list whose first host has at least two custom
			// params, since index 1 holds the encoded config. It also needs the local player to be
			// alone.
			if (!otherSessionsWereNotDisplayed && playersJoined <= 1 && session.GetListHostsFromMaster() != null && session.GetListHostsFromMaster().Count > 0 && session.GetListHostsFromMaster()[0].customParams.Length >= 2 && session.GetGameConfig() != null)
			{
				// The first pass stamps the time. After showOtherSessionsMaxTimeSec (30 by
				// default) the flag is set, but this pass still fills the buttons. The next
				// refresh takes the else branch and hides them.
				if (showOtherSessionsStartTime == 0)
				{
					showOtherSessionsStartTime = Time.time;
				}
				else if (!(Time.time - showOtherSessionsStartTime <= showOtherSessionsMaxTimeSec))
				{
					otherSessionsWereNotDisplayed = true;
				}

				MultiplayerGameConfig sessionConfig = MultiplayerSession.GetSessionConfigFromCustomParams(session.GetListHostsFromMaster()[0].customParams[1]);
				otherSessionsMatching = true;
				int buttonIndex = 0;
				for (int i = 0; i < session.GetListHostsFromMaster().Count; i++)
				{
					// Hosts beyond the number of buttons are ignored. Hosts with fewer than two
					// custom params are skipped.
					if (buttonIndex >= sessionsButtonsTexts.Length)
					{
						break;
					}
					if (session.GetListHostsFromMaster()[i].customParams.Length < 2)
					{
						continue;
					}
					sessionConfig = MultiplayerSession.GetSessionConfigFromCustomParams(session.GetListHostsFromMaster()[i].customParams[1]);
					// A host whose settings quick start would not join makes the offer not matching.
					if (!session.IsMatchingSessionConfig(sessionConfig))
					{
						otherSessionsMatching = false;
					}
					sessionsButtonsTexts[buttonIndex].gameObject.transform.parent.gameObject.SetActive(true);
					sessionsButtonsTexts[buttonIndex].text = MultiplayerStartGameScreen.GetSessionInfoLine(-1, sessionConfig, session.GetListHostsFromMaster()[i].playersCount);
					sessionsButtonsTexts[buttonIndex].gameObject.SendMessage("TextChanged");
					// MUI_SetParam hands the host's localUID to the button object.
					sessionsButtonsTexts[buttonIndex].gameObject.transform.parent.gameObject.SendMessage("MUI_SetParam", session.GetListHostsFromMaster()[i].localUID);
					buttonIndex++;
				}

				// If no host could be shown, the offer is dropped until the next enable.
				if (buttonIndex == 0)
				{
					otherSessionsWereNotDisplayed = true;
				}
				else if (otherSessionsMatching)
				{
					text += "\n\n";
					text += Trl.Get("tNetInfoOtherSessionOnMasterMatching");
				}
				else
				{
					text += "\n\n";
					text += Trl.Get("tNetInfoOtherSessionOnMasterNotMatching");
				}

				// Buttons left over after the shown hosts are hidden.
				for (; buttonIndex < sessionsButtonsTexts.Length; buttonIndex++)
				{
					sessionsButtonsTexts[buttonIndex].gameObject.transform.parent.gameObject.SetActive(false);
				}
			}
			else
			{
				otherSessionsWereNotDisplayed = true;
				for (int i = 0; i < sessionsButtonsTexts.Length; i++)
				{
					sessionsButtonsTexts[i].gameObject.transform.parent.gameObject.SetActive(false);
				}
			}
		}

		textSession.text = text;
		textSession.gameObject.SendMessage("TextChanged");
	}

	public virtual void OnJoinOtherSession(int uid)
	{
		// Uses the flag from the latest UpdateInfo. If the hosts matched, the session restarts and
		// joins. Otherwise it joins the host directly.
		if (otherSessionsMatching)
		{
			session.OnRestartAndJoinOtherSession(uid, false);
		}
		else
		{
			session.JoinSession(uid);
		}
	}

	public virtual void OnBack()
	{
		session.OnBackFromWaitForQuickStartScreen();
	}

	public virtual void OnShowSessionChat()
	{
		session.OnOpenSessionChat();
	}

	public virtual void BlinkChatButton()
	{
		// Calling again while a blink runs refills the count to 5 but keeps the pending toggle
		// time.
		blinkChatButtonCount = 5;
		if (blinkChatButtonTime == 0)
		{
			blinkChatButtonTime = Time.time + 0.8f;
		}
	}

	public virtual void StepBlinkChatButton()
	{
		// Each toggle flips every item, and visibility is read from the last item. The blink
		// starts 0.8s after arming with a hide, then shows 0.5s later. Five hide/show cycles bring
		// the count to 0, which also clears the time so the next BlinkChatButton schedules afresh.
		// The items end visible.
		if (!(blinkChatButtonCount <= 0) && !(Time.time <= blinkChatButtonTime))
		{
			bool visible = false;
			for (int i = 0; i < showChatButtonItems.Length; i++)
			{
				showChatButtonItems[i].GetComponent<Renderer>().enabled = !showChatButtonItems[i].GetComponent<Renderer>().enabled;
				visible = showChatButtonItems[i].GetComponent<Renderer>().enabled;
			}
			// Hidden phases last 0.5s and visible phases last 0.8s.
			blinkChatButtonTime = Time.time + (!visible ? 0.5f : 0.8f);
			if (visible)
			{
				blinkChatButtonCount -= 1;
				if (blinkChatButtonCount == 0)
				{
					blinkChatButtonTime = 0;
				}
			}
		}
	}
}
