/*
 * Shows the player's multiplayer scores for each leaderboard type. On enable it blanks every row,
 * puts race names on the inner rows, shows or hides the fairness rating, and starts a score
 * request. The request's callbacks either fill the rows or log the error. Disabling cancels a
 * pending request, and both callbacks clear the stored reference.
 */
using System;
using UnityEngine;

[Serializable]
public class MultiplayerPlayerScoreScreen : MonoBehaviour
{
	public MultiplayerSession session;

	public TextMesh[] typeLabels;

	public TextMesh[] positionsValues;

	public TextMesh[] pointsValues;

	public TextMesh[] gamesCntValues;

	public TextMesh fairnessRatingInfo;

	public GameObject fairnessRatingButton;

	protected MultiplayerWWW request;

	public virtual void OnEnable()
	{
		int i = 0;
		while (i < typeLabels.Length)
		{
			// The first and last labels keep their existing text. Only the inner rows get a
			// translated race name, looked up through leaderboardScoreType2Race.
			if (i > 0 && i < typeLabels.Length - 1)
			{
				typeLabels[i].text = Trl.Get(Race.raceNames[(int)MultiplayerConfig.leaderboardScoreType2Race[i]]);
			}
			positionsValues[i].text = string.Empty;
			pointsValues[i].text = string.Empty;
			gamesCntValues[i].text = string.Empty;
			i++;
		}
		if (Player.IsUsingMultiplayerFairnessRating())
		{
			fairnessRatingInfo.gameObject.SetActive(true);
			fairnessRatingButton.SetActive(true);
			fairnessRatingInfo.text = Trl.Get("tNetFairPlayRatingValue") + " " + Player.netFairnessRatingVal;
		}
		else
		{
			fairnessRatingInfo.gameObject.SetActive(false);
			fairnessRatingButton.SetActive(false);
		}
		request = MultiplayerWWW.GetPlayerScore(CallbackGetPlayerScore, CallbackGetPlayerScoreError);
	}

	public virtual void OnDisable()
	{
		// Both callbacks null the request, so only an unfinished request gets cancelled here.
		if (request)
		{
			request.CancelRequest();
			request = null;
		}
	}

	public virtual void OnBack()
	{
		session.OnBackToStartScreen();
	}

	public virtual void OnShowRatingInfo()
	{
		session.OnShowGameRulesScreen();
	}

	public virtual void CallbackGetPlayerScore(int[] gamesCnt, int[] scores, int[] positions)
	{
		request = null;
		for (int i = 0; i < gamesCnt.Length; i++)
		{
			// Rows past the label count are dropped. scores and positions use the same index, so
			// each needs at least gamesCnt.Length entries.
			if (i >= typeLabels.Length)
			{
				return;
			}
			if (gamesCnt[i] > 0)
			{
				// A position of 0 shows the none mark, as rows without games do.
				if (positions[i] == 0)
				{
					positionsValues[i].text = Trl.Get("tNetScoreNoneMark");
				}
				else
				{
					positionsValues[i].text = Trl.GetFormat("tNetPositionValueFormat", positions[i].ToString());
				}
				pointsValues[i].text = scores[i].ToString();
				gamesCntValues[i].text = gamesCnt[i].ToString();
			}
			else
			{
				positionsValues[i].text = Trl.Get("tNetScoreNoneMark");
				pointsValues[i].text = Trl.Get("tNetScoreNoneMark");
				gamesCntValues[i].text = Trl.Get("tNetScoreNoneMark");
			}
		}
	}

	public virtual void CallbackGetPlayerScoreError(MultiplayerWWWErrorCode e)
	{
		request = null;
		Debug.Log("CallbackGetPlayerScoreError: " + e);
	}

	public virtual void Main()
	{
	}
}
