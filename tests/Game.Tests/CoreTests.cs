using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestKit;

public class CoreTests
{
	/// <summary>
	/// The multiplayer rules screen shows its translated text with the five config values put in
	/// their places.
	/// </summary>
	[Fact]
	public void RulesScreenShowsTextWithConfigValues()
	{
		Fresh();
		GameObject textObject = new GameObject("InfoText");
		TextMesh text = (TextMesh)textObject.AddComponent(typeof(TextMesh));
		textObject.AddComponent(typeof(MUI_Text));
		MultiplayerGameRulesScreen screen = (MultiplayerGameRulesScreen)new GameObject("GameRulesScreen").AddComponent(typeof(MultiplayerGameRulesScreen));
		screen.infoText = text;

		EngineHost.Frames(1);

		Assert.StartsWith("Leaderboard points: win games against other players.\n", text.text);
		Assert.Contains("count once in 60 minutes.", text.text);
		Assert.Contains("from -10 to 10;", text.text);
		Assert.Contains("At -3 or below", text.text);
		Assert.EndsWith("rises 1 point every 30 minutes.", text.text);
	}

	/// <summary>
	/// An unknown key shows as itself, arguments go to their marks in any order, and a line
	/// break of the table is kept by Get and dropped by GetNoBreaks.
	/// </summary>
	[Fact]
	public void TextsByKey()
	{
		Fresh();
		Assert.Equal("tNoSuchKey", Trl.Get("tNoSuchKey"));
		Assert.False(Trl.Has("tNoSuchKey"));
		Assert.Equal("Leaderboard: Elves, March 2024", Trl.GetFormat("tNetLeaderboardNameTypeMonthYearDateFormat", Trl.Get(Race.raceNames[(int)eRace.elf]), Trl.Get("tMonth_03"), "2024"));
		Assert.Equal("Reward:\n120 gold\nsurviving units: 3 x 10 = 30 gold\n1 gems", Trl.GetFormat("tRewardGoldGems", "120", "3 x 10 = 30", "1"));
		Assert.Equal("Well done! You have finished the tutorial. Your campaign begins now.", Trl.GetNoBreaks("tTutorialFinished"));
	}

	/// <summary>
	/// The skirmish settings kept in a mission save come back as they were.
	/// </summary>
	[Fact]
	public void SkirmishSettingsRoundTrip()
	{
		Fresh();
		Skirmish.difficulty = 2;
		Skirmish.seed = 517;
		Skirmish.race = eRace.dwarf;
		string save = Skirmish.GetSaveString();

		Skirmish.difficulty = 0;
		Skirmish.seed = 1;
		Skirmish.race = eRace.human;
		Skirmish.LoadFromString(save);

		Assert.Equal(2, Skirmish.difficulty);
		Assert.Equal(517, Skirmish.seed);
		Assert.Equal(eRace.dwarf, Skirmish.race);
	}

	/// <summary>
	/// In a started multiplayer game, game time in step with real time is not taken for a speed hack;
	/// gold changed in memory behind its encoding is reported.
	/// </summary>
	[Fact]
	public void ChangedGoldIsReportedInMultiplayer()
	{
		Fresh();
		List<string> log = new List<string>();
		System.Action<string> consoleLog = EngineHost.log;
		EngineHost.log = log.Add;
		try
		{
			Component game = new GameObject("MultiplayerGame").AddComponent(typeof(MultiplayerGame));
			typeof(MultiplayerGame).GetField("gameStarted", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, true);
			AntiCheat.OnStartMultiplayer();

			EngineHost.Wait(20);
			Assert.DoesNotContain(log, l => l.StartsWith("AntiCheat"));

			// a memory editor finds the gold by its value and changes it
			object gold = (EncodedInt)250;
			typeof(EncodedInt).GetField("bait", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gold, 999);
			Assert.Equal(250, ((EncodedInt)gold).getValue());
			EngineHost.Frames(1);
			Assert.Contains(log, l => l == "AntiCheat: changed encoded value");
		}
		finally
		{
			EngineHost.log = consoleLog;
		}
	}
}
