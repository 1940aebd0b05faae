/*
 * Shows one page of a players or clans leaderboard, either the all-time board or a monthly board
 * for one type. Each navigation handler does nothing while a request is pending; otherwise it
 * changes the selection, relabels the screen and requests the new page. The success callback
 * clears the request, stores the reachable month range and fills the rows, and the error path
 * reuses it with no data. Disabling the screen cancels a pending request.
 */
using System;
using UnityEngine;
using HomeNet;

[Serializable]
public class MultiplayerLeaderboardsScreen : MonoBehaviour {
	public MultiplayerSession	session;

	public TextMesh			leaderboardTypeText;
	public TextMesh			leaderboardSwitchTypeButtonText;
	public TextMesh			leaderboardSwitchPlayerClanButtonText;
	public TextMesh			playerNameColumLabelText;
	public GameObject		scrollPrevButton;
	public GameObject		scrollNextButton;
	public TextMesh[]		positionsValues;
	public TextMesh[]		playerNamesValues;
	public TextMesh[]		pointsValues;
	public TextMesh[]		gamesCntValues;
	/// <summary>
	/// Highlights the row whose id matches the logged-in account, or the logged-in clan on the
	/// clans board.
	/// </summary>
	public Color			ourScoreFontColor = new Color(1, 0, 0, 1);
	public FontStyle		ourScoreFontStyle = FontStyle.Bold;

	/// <summary>
	/// Non-null while a fetch is pending; the navigation handlers return early then.
	/// </summary>
	protected MultiplayerWWW	request;
	/// <summary>
	/// -1 means unset; the first enable replaces it with the total type, and later enables keep the
	/// last choice.
	/// </summary>
	protected int				currLeaderboardType = -1;
	protected bool				currPlayersLeaderboard = true;
	/// <summary>
	/// 0 means the current month; otherwise year times 100 plus month, so month 3 of year Y is
	/// Y*100+3.
	/// </summary>
	protected int				currPastPeriod;
	/// <summary>
	/// Bounds from the last response: min is the oldest month Prev can reach, max the month Prev
	/// jumps to from 0 and Next leaves for 0.
	/// </summary>
	protected int				currPastPeriodMin;
	protected int				currPastPeriodMax;

	/// <summary>
	/// Colour and style of the first position cell, captured once on first enable so rows can be
	/// restored after highlighting.
	/// </summary>
	protected Color				normalFontColor;
	protected FontStyle			normalFontStyle;
	protected bool				normalFontInitialized;

	protected uint[]			currAccountsIds;

	public virtual void OnEnable() {
		if (currLeaderboardType < 0)
			currLeaderboardType = MultiplayerConfig.totalLeaderboardType;

		if (!normalFontInitialized) {
			normalFontInitialized = true;
			normalFontColor = positionsValues[0].color;
			normalFontStyle = positionsValues[0].fontStyle;
		}

		// Rows are blanked before the fetch; all four arrays are assumed to have at least
		// positionsValues.Length entries.
		for (int i = 0; i < positionsValues.Length; i++) {
			positionsValues[i].text = string.Empty;
			playerNamesValues[i].text = string.Empty;
			pointsValues[i].text = string.Empty;
			gamesCntValues[i].text = string.Empty;
		}

		UpdateLeaderboardType();
		RequestCurrLeaderboard();
	}

	public virtual void OnDisable() {
		// Cancels a pending fetch and clears the reference, so navigation is not blocked when the
		// screen is shown again.
		if (request) {
			request.CancelRequest();
			request = null;
		}
	}

	public virtual void OnBack() {
		session.OnBackToStartScreen();
	}

	public virtual void RequestCurrLeaderboard() {
		if (currPlayersLeaderboard) {
			request = MultiplayerWWW.GetScoreLeaderboard(currLeaderboardType, currPastPeriod, true, CallbackGetScoreLeaderboard, CallbackGetScoreLeaderboardError);
		} else {
			request = MultiplayerWWW.GetScoreClanLeaderboard(currLeaderboardType, currPastPeriod, true, CallbackGetScoreLeaderboard, CallbackGetScoreLeaderboardError);
		}
	}

	public virtual void OnNextLeaderboard() {
		if (request) return;
		if (currLeaderboardType == MultiplayerConfig.totalLeaderboardType) return;
		// Next moves toward the present, so it stops at the current month, and the total board has
		// no months.
		if (currPastPeriod == 0) return;

		// Stepping past the newest stored month goes to 0 rather than to a computed month.
		if (currPastPeriod == currPastPeriodMax) {
			currPastPeriod = 0;

		} else {
			int	pastYear = currPastPeriod / 100;
			int	pastMonth = currPastPeriod % 100;
			// Month rollover: Y*100+12 becomes (Y+1)*100+1; Prev mirrors this, so Y*100+1 becomes
			// (Y-1)*100+12.
			if (pastMonth < 12) {
				currPastPeriod = pastYear * 100 + (pastMonth + 1);
			} else {
				currPastPeriod = (pastYear + 1) * 100 + 1;
			}
		}

		UpdateLeaderboardType();
		RequestCurrLeaderboard();
	}

	public virtual void OnPrevLeaderboard() {
		if (request) return;
		if (currLeaderboardType == MultiplayerConfig.totalLeaderboardType) return;
		// Prev stops at the oldest month reported by the server.
		if (currPastPeriod == currPastPeriodMin) return;

		// From the current month, Prev jumps to the newest stored month.
		if (currPastPeriod == 0) {
			currPastPeriod = currPastPeriodMax;

		} else {
			int	pastYear = currPastPeriod / 100;
			int	pastMonth = currPastPeriod % 100;
			if (pastMonth > 1) {
				currPastPeriod = pastYear * 100 + (pastMonth - 1);
			} else {
				currPastPeriod = (pastYear - 1) * 100 + 12;
			}
		}

		UpdateLeaderboardType();
		RequestCurrLeaderboard();
	}

	public virtual void OnSwitchPlayersClans() {
		if (request) return;

		currPlayersLeaderboard = !currPlayersLeaderboard;
		currPastPeriod = 0;

		UpdateLeaderboardType();
		RequestCurrLeaderboard();
	}

	public virtual void OnSwitchLeaderboardType() {
		if (request) return;

		// Cycles types from min to max and wraps; reaching the total type resets the period to 0
		// since that board has no months.
		currLeaderboardType++;
		if (currLeaderboardType > MultiplayerConfig.maxLeaderboardType)
			currLeaderboardType = MultiplayerConfig.minLeaderboardType;

		if (currLeaderboardType == MultiplayerConfig.totalLeaderboardType)
			currPastPeriod = 0;

		UpdateLeaderboardType();
		RequestCurrLeaderboard();
	}

	public virtual void OnClickScoreLine(int idx) {
		if (request) return;
		// Only clan rows open a detail screen, and the index must have a stored id.
		if (currPlayersLeaderboard) return;

		if (currAccountsIds == null || idx < 0 || idx >= currAccountsIds.Length) return;

		session.ShowClanMainScreen(currAccountsIds[idx], null, UIState.leaderboardsScreen);
	}

	public virtual void UpdateLeaderboardType() {
		// Title is the total board, the current month of a type, or a past month whose name key
		// uses a two-digit month, so month 3 gives tMonth_03.
		if (currLeaderboardType == MultiplayerConfig.totalLeaderboardType) {
			leaderboardTypeText.text = Trl.GetFormat("tNetLeaderboardNameTypeFormat", Trl.Get("tNetLeaderboardNameHallOfFame"));
		} else if (currPastPeriod == 0) {
			leaderboardTypeText.text = Trl.GetFormat("tNetLeaderboardNameTypeCurrentMonthlyFormat", Trl.Get(Race.raceNames[(int)MultiplayerConfig.leaderboardScoreType2Race[currLeaderboardType]]));
		} else {
			int pastYear = currPastPeriod / 100;
			int pastMonth = currPastPeriod % 100;
			leaderboardTypeText.text = Trl.GetFormat("tNetLeaderboardNameTypeMonthYearDateFormat", Trl.Get(Race.raceNames[(int)MultiplayerConfig.leaderboardScoreType2Race[currLeaderboardType]]), Trl.Get("tMonth_" + pastMonth.ToString("00")), pastYear.ToString());
		}
		leaderboardTypeText.gameObject.SendMessage("TextChanged");

		if (leaderboardSwitchPlayerClanButtonText) {
			if (currPlayersLeaderboard) {
				leaderboardSwitchPlayerClanButtonText.text = Trl.Get("tNetSwitchToClansLeaderboard");
			} else {
				leaderboardSwitchPlayerClanButtonText.text = Trl.Get("tNetSwitchToPlayersLeaderboard");
			}
			leaderboardSwitchPlayerClanButtonText.gameObject.SendMessage("TextChanged");
		}
		if (leaderboardSwitchTypeButtonText) {
			// The button names the type the next press selects, using the same wrap as
			// OnSwitchLeaderboardType.
			int	nextType = currLeaderboardType + 1;
			if (nextType > MultiplayerConfig.maxLeaderboardType)
				nextType = MultiplayerConfig.minLeaderboardType;
			if (nextType == MultiplayerConfig.totalLeaderboardType) {
				leaderboardSwitchTypeButtonText.text = Trl.Get("tNetSwitchToLeaderboard_total");
			} else {
				leaderboardSwitchTypeButtonText.text = Trl.Get("tNetSwitchToLeaderboard_" + MultiplayerConfig.leaderboardScoreType2Race[nextType]);
			}
			leaderboardSwitchTypeButtonText.gameObject.SendMessage("TextChanged");
		}

		if (currLeaderboardType == MultiplayerConfig.totalLeaderboardType) {
			scrollPrevButton.SetActive(false);
			scrollNextButton.SetActive(false);
		} else {
			scrollPrevButton.SetActive(true);
			scrollNextButton.SetActive(true);

			// Prev is told to disable at the oldest month and Next at the current month, matching
			// the handlers' early returns.
			scrollPrevButton.SendMessage("SetEnabled", (currPastPeriod != currPastPeriodMin));
			scrollNextButton.SendMessage("SetEnabled", (currPastPeriod != 0));
		}

		if (playerNameColumLabelText) {
			if (currPlayersLeaderboard) {
				playerNameColumLabelText.text = Trl.Get("tNetLabelPlayerName");
			} else {
				playerNameColumLabelText.text = Trl.Get("tNetLabelClan");
			}
			playerNameColumLabelText.gameObject.SendMessage("TextChanged");
		}
	}

	public virtual void CallbackGetScoreLeaderboard(int type, LeaderboardScore[] leaderboard, int pastPeriodMin, int pastPeriodMax) {
		request = null;

		currPastPeriodMin = pastPeriodMin;
		currPastPeriodMax = pastPeriodMax;

		// A null board counts as empty, so every row is blanked below and currAccountsIds becomes
		// empty.
		int		cnt = ((leaderboard == null) ? 0 : leaderboard.Length);

		currAccountsIds = new uint[cnt];

		for (int i = 0; i < cnt; i++) {
			// Entries beyond the row count are not shown, and their slots in currAccountsIds stay
			// 0.
			if (i >= positionsValues.Length)
				break;

			currAccountsIds[i] = leaderboard[i].account_id;

			if (currPlayersLeaderboard) {
				playerNamesValues[i].text = leaderboard[i].playerName;
			} else {
				playerNamesValues[i].text = MultiplayerConfig.ClanTag(leaderboard[i].playerName);
			}
			playerNamesValues[i].gameObject.SendMessage("TextChanged");

			// Position 0 marks an entry with no ranking; the three value cells show the none mark.
			if (leaderboard[i].position == 0) {
				positionsValues[i].text = Trl.Get("tNetScoreNoneMark");
				pointsValues[i].text = Trl.Get("tNetScoreNoneMark");
				gamesCntValues[i].text = Trl.Get("tNetScoreNoneMark");
			} else {
				positionsValues[i].text = Trl.GetFormat("tNetPositionValueFormat", leaderboard[i].position.ToString());
				pointsValues[i].text = leaderboard[i].points.ToString();
				gamesCntValues[i].text = leaderboard[i].gamesCnt.ToString();
			}

			// Colour and style are set for every filled row, so a highlight from a previous page
			// does not stay on a reused row.
			if ((currPlayersLeaderboard &&
					leaderboard[i].account_id == CloudSave_UserSession.logged_account_id) ||
				(!currPlayersLeaderboard &&
					leaderboard[i].account_id == CloudSave_UserSession.logged_clan_id)) {
				positionsValues[i].color = ourScoreFontColor;
				playerNamesValues[i].color = ourScoreFontColor;
				pointsValues[i].color = ourScoreFontColor;
				gamesCntValues[i].color = ourScoreFontColor;
				positionsValues[i].fontStyle = ourScoreFontStyle;
				playerNamesValues[i].fontStyle = ourScoreFontStyle;
				pointsValues[i].fontStyle = ourScoreFontStyle;
				gamesCntValues[i].fontStyle = ourScoreFontStyle;
			} else {
				positionsValues[i].color = normalFontColor;
				playerNamesValues[i].color = normalFontColor;
				pointsValues[i].color = normalFontColor;
				gamesCntValues[i].color = normalFontColor;
				positionsValues[i].fontStyle = normalFontStyle;
				playerNamesValues[i].fontStyle = normalFontStyle;
				pointsValues[i].fontStyle = normalFontStyle;
				gamesCntValues[i].fontStyle = normalFontStyle;
			}
		}
		for (int i = cnt; i < positionsValues.Length; i++) {
			positionsValues[i].text = string.Empty;
			playerNamesValues[i].text = string.Empty;
			pointsValues[i].text = string.Empty;
			gamesCntValues[i].text = string.Empty;
		}

		// Relabels after the new min and max are stored, so the scroll buttons reflect them.
		UpdateLeaderboardType();
	}

	public virtual void CallbackGetScoreLeaderboardError(MultiplayerWWWErrorCode e) {
		// After an error the request is cleared so the user can navigate again; the rows and
		// their ids are blanked, as for an empty board.
		request = null;
		Debug.Log("CallbackGetScoreLeaderboardError: " + e);
		CallbackGetScoreLeaderboard(currLeaderboardType, null, currPastPeriodMin, currPastPeriodMax);
	}
}
