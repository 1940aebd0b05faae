/*
 * Serializable tournament record covering dates, an allowed type range, three prize strings and an
 * optional leaderboard. The prize strings start empty, so the screen can test Length on them
 * without a null check.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TournamentInfo
{
	public int type;
	public int tournament_id;
	public String official_name;
	public DateTime start_date;
	public DateTime end_date;
	public int min_type;
	public int max_type;
	public String prize_1;
	public String prize_2;
	public String prize_3;
	public bool isactive;
	public bool isfinished;
	
	public LeaderboardScore[] leaderboard;

	public TournamentInfo()
	{
		official_name = String.Empty;
		start_date = DateTime.Now;
		end_date = DateTime.Now;
		prize_1 = String.Empty;
		prize_2 = String.Empty;
		prize_3 = String.Empty;
	}
}
