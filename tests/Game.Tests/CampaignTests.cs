using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The campaign map (Map_human of the host): pins unlocked by the mission before, stars,
/// description with goal, difficulty and reward, start, continue and restart.
/// </summary>
public class CampaignTests
{
	// The missions' own scenes are left empty (NewProfile), so a test sees what the map asked for.
	static string Marker(string pin)
	{
		return Find(pin).renderer.sharedMaterial.name;
	}

	[Fact]
	public void MapShowsReachedPinsWithStarsAndStartsTheChosenMission()
	{
		NewProfile("human_2");
		UI_Victory.TestVictoryWithoutGameplay("M_IceHorn");
		// As after a restart of the game: the stars come back from the saved profile.
		Player.ClearAllMembers();
		Player.LoadFromDisk();

		Application.LoadLevel("Map_human");
		EngineHost.Frames(3);
		Assert.Equal("UI_mission_marker_3", Marker("Pin_Tutorial"));
		Assert.Equal("UI_mission_marker_1", Marker("Pin_M_IceHorn"));
		Assert.Equal("UI_mission_marker_0", Marker("Pin_human_2"));
		Assert.Null(Find("Pin_human_3"));

		Click("Pin_human_2");
		Assert.Null(Find("buttons"));
		Assert.Equal("The Old Bridge", Text("Description/Title"));
		Assert.Equal("Take the bridge and defeat the greenskins.", Text("Description/Goal"));
		Assert.Equal("Easy", Text("Description/Difficulty"));
		Assert.Equal("100", Text("Description/RewardGold"));
		Assert.Equal("1", Text("Description/RewardGems"));
		Assert.NotNull(Find("Difficulty_easy"));
		Assert.Null(Find("Difficulty_medium"));
		Assert.Null(Find("Continue"));

		Click("Start");
		Assert.Equal("human_2", Application.loadedLevelName);
		Assert.Equal("human_2", Player.currentMission);
	}

	/// <summary>
	/// Stars stop at 3; the earned difficulty (stars up to 2) pays the stars' gold and a gem below
	/// 3 stars; a lower difficulty pays as many stars as its level, no gem, and is handed to the
	/// mission as an overwrite, so winning it adds no star.
	/// </summary>
	[Fact]
	public void StarsStopAtThreeAndALowerDifficultyPaysLess()
	{
		NewProfile("M_IceHorn");
		for (int i = 0; i < 4; i++)
			UI_Victory.TestVictoryWithoutGameplay("M_IceHorn");
		Application.LoadLevel("Map_human");
		EngineHost.Frames(3);
		Assert.Equal("UI_mission_marker_3", Marker("Pin_M_IceHorn"));
		Assert.Equal("UI_mission_marker_0", Marker("Pin_human_2"));

		Click("Pin_M_IceHorn");
		Assert.Equal("Hard", Text("Description/Difficulty"));
		Assert.Equal("250", Text("Description/RewardGold"));
		Assert.Null(Find("RewardGems"));
		Click("Difficulty_medium");
		Assert.Equal("Normal", Text("Description/Difficulty"));
		Assert.Equal("150", Text("Description/RewardGold"));
		Click("Difficulty_easy");
		Assert.Equal("100", Text("Description/RewardGold"));

		Click("Start");
		Assert.Equal("M_IceHorn", Application.loadedLevelName);
		Assert.Equal(0, Player.GetDifficulty());
		Assert.Equal(2, Player.GetDifficultyWithoutOverwrite());
		Assert.Equal(3, MissionManager.GetStars("M_IceHorn"));
	}

	/// <summary>
	/// A mission with a battle save offers continue (at the saved difficulty, the save kept for
	/// the mission to load) and restart (the save deleted, a new start offered).
	/// </summary>
	[Fact]
	public void SavedMissionContinuesAtItsDifficultyOrRestarts()
	{
		NewProfile("M_IceHorn");
		UI_Victory.TestVictoryWithoutGameplay("M_IceHorn");
		// A battle save of M_IceHorn played at Easy with no units: version#mission#chests#gates#teleports#0#skirmish#difficulty#race
		SaveWrapper.SetString("MSv1_M_IceHorn", "b#0@0@0@@#0@#@#@#0#1;0;0#0#0#");

		Application.LoadLevel("Map_human");
		EngineHost.Frames(3);
		Click("Pin_M_IceHorn");
		Assert.Equal("Easy", Text("Description/Difficulty"));
		Assert.Null(Find("Start"));
		Assert.Null(Find("Difficulty_easy"));
		Assert.NotNull(Find("Restart"));

		Click("Restart");
		Assert.False(SaveLoadManager.HasSave());
		Assert.Equal("Normal", Text("Description/Difficulty"));
		Assert.NotNull(Find("Start"));
		Assert.NotNull(Find("Difficulty_medium"));

		SaveWrapper.SetString("MSv1_M_IceHorn", "b#0@0@0@@#0@#@#@#0#1;0;0#0#0#");
		Click("Close");
		Click("Pin_M_IceHorn");
		Click("Continue");
		Assert.Equal("M_IceHorn", Application.loadedLevelName);
		Assert.True(SaveLoadManager.loadOnStart);
		Assert.True(SaveLoadManager.HasSave());
		Assert.Equal(0, Player.GetDifficulty());
	}
}
