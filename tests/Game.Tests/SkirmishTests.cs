using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The skirmish map (the host's "Skirmish" scene): race and difficulty, reward by
/// difficulty, start with a new seed or continue, refused with too small an army.
/// </summary>
public class SkirmishTests
{
	[Fact]
	public void SkirmishStartsWithTheChosenRaceDifficultyAndANewSeed()
	{
		NewProfile("skirmish_1");
		Player.AddUnitsCount(eUpgrade.human_Militia, 3);
		Application.LoadLevel("Skirmish");
		EngineHost.Frames(3);
		Assert.Null(Find("ArmyTooSmall"));

		Click("Pin_skirmish_1");
		Assert.Null(Find("Continue"));
		Click("Race_elf");
		Click("Difficulty_hard");
		Assert.Equal("Reward: 250 gold, 1 gem", Text("Description/Text"));
		Assert.Equal(Find("Race_elf").transform.position + new Vector3(0, 0, 0.1f), Find("SelectedRace").transform.position);
		Click("Difficulty_medium");
		Assert.Equal("Reward: 200 gold", Text("Description/Text"));
		Assert.Equal(Find("Difficulty_medium").transform.position + new Vector3(0, 0, 0.1f), Find("SelectedDifficulty").transform.position);

		Skirmish.seed = -1;
		Click("Start");
		Assert.Equal("skirmish_1", Application.loadedLevelName);
		Assert.InRange(Skirmish.seed, 0, 999);
		Assert.Equal("1;" + Skirmish.seed + ";2", Skirmish.GetSaveString());
		Assert.False(SaveLoadManager.loadOnStart);
	}

	/// <summary>
	/// A saved skirmish is continued with the race it was started with.
	/// </summary>
	[Fact]
	public void SavedSkirmishContinuesWithItsRace()
	{
		NewProfile("skirmish_1");
		Player.AddUnitsCount(eUpgrade.human_Militia, 3);
		// version#mission#chests#gates#teleports#0 units#skirmish "difficulty;seed;race"#difficulty#player's race
		SaveWrapper.SetString("MSv1_skirmish_1", "b#0@0@0@@#0@#@#@#0#2;77;1#2#3#");
		Application.LoadLevel("Skirmish");
		EngineHost.Frames(3);
		Click("Pin_skirmish_1");
		Click("Continue");
		Assert.Equal("skirmish_1", Application.loadedLevelName);
		Assert.True(SaveLoadManager.loadOnStart);
		Assert.Equal(3, Player.currentRace);
	}

	/// <summary>
	/// Below 4 units of the player's race the skirmish pin gives way to the note; each race counts
	/// its own units (greenskin and dwarf too).
	/// </summary>
	[Fact]
	public void SkirmishIsRefusedWhenTheArmyIsTooSmall()
	{
		NewProfile();
		Player.AddUnitsCount(eUpgrade.human_Militia, 2);
		Application.LoadLevel("Skirmish");
		EngineHost.Frames(3);
		Assert.NotNull(Find("ArmyTooSmall"));
		Assert.Null(Find("Pin_skirmish_1"));

		Player.AddUnitsCount(eUpgrade.human_Militia, 1);
		Assert.False(DisableIfArmySmaller.IsDisabled());
		Player.SetCurrentRace(eRace.greenskin);
		Assert.True(DisableIfArmySmaller.IsDisabled());
		Player.AddUnitsCount(eUpgrade.greenskin_Melee, 3);
		Assert.False(DisableIfArmySmaller.IsDisabled());
		Player.SetCurrentRace(eRace.dwarf);
		Player.AddUnitsCount(eUpgrade.dwarf_Hammer, 3);
		Assert.False(DisableIfArmySmaller.IsDisabled());
	}
}
