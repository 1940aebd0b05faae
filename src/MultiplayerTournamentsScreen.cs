/*
 * Shows tournament leaderboards and details, and lets the user step between three tournament
 * types: -1, 0 and 1, labelled previous, current and next. Navigation and the more-info toggle do
 * nothing while a request is pending. Otherwise they relabel the screen and ask MultiplayerWWW for
 * the selected type. One of the two callbacks then clears the request, stores the result and the
 * type it answers, and calls UpdateTournamentInfo. That method rebuilds both the leaderboard rows
 * and the info text from the stored state.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

[System.Serializable]
public class MultiplayerTournamentsScreen : MultiplayerLeaderboardsScreen
{
	public GameObject delimeterLine;
	public GameObject labelPlayersName;
	public GameObject labelPoints;
	public GameObject labelGameCnt;

	public TextMesh tournamentNameText;
	public TextMesh tournamentInfo;

	/// <summary>
	/// Selected type, kept within -1..1 by the navigation handlers; it starts at 0, the current
	/// tournament.
	/// </summary>
	protected int currentType;

	protected TournamentInfo currTournamentInfo;
	/// <summary>
	/// Stays false until a callback runs; while it is false and no info is held, the text shows
	/// only bare labels.
	/// </summary>
	protected bool receivedCurrInfo;
	protected int receivedTournamentType;

	protected bool showMoreInfo;


	public override void OnEnable()
	{
		base.OnEnable();

		UpdateTournamentInfo();
	}

	public override void RequestCurrLeaderboard()
	{
		// While the stored request is non-null, every handler here returns early; both callbacks
		// set it back to null.
		request = MultiplayerWWW.GetTournamentInfo(currentType, true, CallbackGetTournamentInfo, CallbackGetTournamentInfoError);
	}

	public override void OnNextLeaderboard()
	{
		if (request != null)
			return;

		// Stepping past 1 wraps to -1, although UpdateLeaderboardType hides the next button at 1.
		currentType++;
		if (currentType > 1)
			currentType = -1;

		UpdateLeaderboardType();
		RequestCurrLeaderboard();
	}

	public override void OnPrevLeaderboard()
	{
		if (request != null)
			return;

		currentType--;
		// Stepping below -1 wraps to 1; the previous button is hidden at -1.
		if (currentType < -1)
			currentType = 1;

		UpdateLeaderboardType();
		RequestCurrLeaderboard();
	}

	public virtual void OnShowMoreInfo()
	{
		if (request != null)
			return;

		showMoreInfo = !showMoreInfo;
		UpdateTournamentInfo();
	}

	public override void UpdateLeaderboardType()
	{
		switch (currentType)
		{
			case -1:
				leaderboardTypeText.text = Trl.Get("tNetTournamentTypePrevious");
				scrollPrevButton.SetActive(false);
				scrollNextButton.SetActive(true);
				break;

			case 0:
				leaderboardTypeText.text = Trl.Get("tNetTournamentTypeCurrent");
				scrollPrevButton.SetActive(true);
				scrollNextButton.SetActive(true);
				break;
				
			case 1:
				leaderboardTypeText.text = Trl.Get("tNetTournamentTypeNext");
				scrollPrevButton.SetActive(true);
				scrollNextButton.SetActive(false);
				break;
		}
	}

	public virtual void UpdateTournamentInfo()
	{
		bool showInfo = currTournamentInfo != null && currTournamentInfo.leaderboard != null;

		// Column headers appear only when a leaderboard is held and the prize view is off.
		delimeterLine.SetActive(showInfo && !showMoreInfo);
		labelPlayersName.SetActive(showInfo && !showMoreInfo);
		labelPoints.SetActive(showInfo && !showMoreInfo);
		labelGameCnt.SetActive(showInfo && !showMoreInfo);

		// Passes the held rows, or null when there is no info or the prize view is on, with zeros
		// for the other arguments.
		CallbackGetScoreLeaderboard	( 0, currTournamentInfo == null || showMoreInfo ? null : currTournamentInfo.leaderboard, 0, 0 );

		string info = String.Empty;
		
		if (currTournamentInfo != null)
		{
			if (Trl.Has(currTournamentInfo.official_name))
				tournamentNameText.text = "\"" + Trl.Get(currTournamentInfo.official_name) + "\"";
			else
				tournamentNameText.text = "\"" + currTournamentInfo.official_name + "\"";

			Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentCulture;

			info = Trl.Get("tNetTournamentStartDateLabel") + " " + currTournamentInfo.start_date.ToString("g");
			info += "\n" + Trl.Get("tNetTournamentEndDateLabel") + " " + currTournamentInfo.end_date.ToString("g");
			
			// A single allowed type, or an inverted range, is shown as the race name that min_type
			// maps to through leaderboardScoreType2Race.
			if (currTournamentInfo.max_type <= currTournamentInfo.min_type)
				info += "\n" + Trl.GetFormat("tNetLeaderboardNameTypeFormat", Trl.Get(Race.raceNames[(int)MultiplayerConfig.leaderboardScoreType2Race[currTournamentInfo.min_type]]));
			
			if (showMoreInfo)
			{
				if (currTournamentInfo.prize_1.Length > 0 ||
					currTournamentInfo.prize_2.Length > 0 ||
					currTournamentInfo.prize_3.Length > 0)
				{
					info += "\n" + Trl.Get("tNetTournamentPrizesInfoLabel");
				
					if (currTournamentInfo.prize_1.Length > 0)
						info += "\n" + ParsePrizesInfo(currTournamentInfo.prize_1);
					
					if (currTournamentInfo.prize_2.Length > 0)
						info += "\n" + ParsePrizesInfo(currTournamentInfo.prize_2);
					
					if (currTournamentInfo.prize_3.Length > 0)
						info += "\n" + ParsePrizesInfo(currTournamentInfo.prize_3);
				}

				// The extra rules text appears only for current (0) or next (1) tournaments; a
				// configured minute count above zero adds a second line.
				if (receivedTournamentType >= 0)
				{
					info += "\n\n" + Trl.Get("tNetTournamentAdditionalInfo");

					int recentPlayerTimeMin = GameConfig.GetConfigValueAsInt("MultiplayerNoTournamentPointsForRecentPlayerTimeMin");
					if (recentPlayerTimeMin > 0)
						info += "\n" + Trl.GetFormat("tNetTournamentAdditionalInfo2", recentPlayerTimeMin.ToString());
				}
			}
		}
		else if (receivedCurrInfo)
		{
			tournamentNameText.text = String.Empty;
			
				 // A reply arrived but carried no info, so the message is picked by the type the
				 // reply was for.
				 if (receivedTournamentType == -1) info = Trl.Get("tNetTournamentInfoNoPreviousTournament");
			else if (receivedTournamentType ==  0) info = Trl.Get("tNetTournamentInfoNoCurrentTournament");
			else if (receivedTournamentType ==  1) info = Trl.Get("tNetTournamentInfoNoNextTournament");
		}
		else
		{
			tournamentNameText.text = String.Empty;

			// No reply yet, so only the labels are shown, without values.
			info = Trl.Get("tNetTournamentStartDateLabel");
			info += "\n" + Trl.Get("tNetTournamentEndDateLabel");
			info += "\n" + Trl.Get("tNetTournamentOneTypeLabel");
		}

		tournamentInfo.text = info;
		// Tells any component on the text object that its text changed; a missing receiver is not
		// an error.
		tournamentInfo.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Turns "begin-end|item;item" into a line such as "1-3. " followed by comma-separated item
	/// names. For example, "2-2|*;rubins=50" gives "2. ", then the any-premium-item name, ", " and
	/// the rubies label with 50. A missing '|', a missing '-' or a non-numeric bound yields an
	/// empty string.
	/// </summary>
	public virtual string ParsePrizesInfo(string prize)
	{
		var parts = prize.Split("|"[0]);
		
		if (parts.Length < 2)
			return String.Empty;

		string[] range = parts[0].Split("-"[0]);
		if (range.Length < 2)
			return String.Empty;

		int begin;
		int end;
		if (!int.TryParse(range[0], out begin) || !int.TryParse(range[1], out end))
			return String.Empty;
		
		var info = String.Empty;

		if (begin == end)
			info += begin + ". ";
		else
			info += begin + "-" + end + ". ";
		
		string[] items = parts[1].Split(";"[0]);
		
		if (items.Length <= 0)
			return String.Empty;

		for (int i = 0; i < items.Length; i++)
		{
			string itemSku = items[i];
			
			if (i > 0)
				info += ", ";
			
			// "*" means any premium item, a "rubins=" prefix in any case carries a rubies count,
			// and anything else is treated as a SKU whose translation key is looked up.
			if (itemSku == "*")
				info += Trl.Get("tCloudAnyPremiumItemName");
			else if (itemSku.StartsWith("rubins=", StringComparison.OrdinalIgnoreCase))
			{
				string rubCnt = itemSku.Substring("rubins=".Length);
				int rubiesAmount;
				if (int.TryParse(rubCnt, out rubiesAmount))
					info += Trl.Get("tRubiesLabel") + " " + rubiesAmount;
			}
			else
				info += Trl.Get("tName_" + IAPManager.GetSkuForTrl(itemSku));
		}

		return info;
	}

	public virtual void CallbackGetTournamentInfo(int type, TournamentInfo info)
	{
		request = null;

		currTournamentInfo = info;
		receivedCurrInfo = true;
		// The reply's own type decides which no-tournament message is shown and whether the extra
		// rules text appears.
		receivedTournamentType = type;

		UpdateTournamentInfo();
	}

	public virtual void CallbackGetTournamentInfoError(MultiplayerWWWErrorCode e)
	{
		request = null;
		
		// On error the held info is dropped and the selected type stands in for the reply's type,
		// so the matching no-tournament message appears.
		currTournamentInfo = null;

		receivedCurrInfo = true;
		receivedTournamentType = currentType;

		UpdateTournamentInfo();

		Debug.Log("CallbackGetTournamentInfoError: " + e);
	}
}
