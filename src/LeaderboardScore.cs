/*
 * Serializable leaderboard row whose player name starts empty rather than null.
 */
using System;
using UnityEngine;

[System.Serializable]
public class LeaderboardScore
{
	public uint account_id;
	public String playerName;

	public int position;
	public int gamesCnt;
	public int points;

	public LeaderboardScore()
	{
		playerName = String.Empty;
	}
}
