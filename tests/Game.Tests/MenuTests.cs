/*
 * Runs the main menu through TestKit and checks which level each race button loads and what Player
 * records. Every race choice goes through ChooseRace, which returns the loaded level name, so a
 * refused or unlock-only click shows up as the main menu's name.
 */
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The host's main menu: race choice (tutorial first, then the race's map, then its base),
/// unlocking a race for its price, exit confirm.
/// </summary>
public class MenuTests
{
	static string ChooseRace(string button)
	{
		// Reloading the menu each time lets a test call this again from whatever level the last
		// choice opened; three frames let the buttons appear before the click, and one second lets
		// the chosen level load.
		Application.LoadLevel(LoadingLevel.levelMainMenu);
		EngineHost.Frames(3);
		Click(button);
		EngineHost.Wait(1);
		return Application.loadedLevelName;
	}

	[Fact]
	public void NewPlayerGoesToTutorialThenToTheRacesMapThenToItsBase()
	{
		Start(LoadingLevel.levelMainMenu);
		Assert.Equal("Tutorial", ChooseRace("Race_human"));

		Player.SetTutorialFinished(true);
		Assert.Equal("Map_human", ChooseRace("Race_human"));

		// A star on the first human mission is what switches the destination from the map to the
		// base.
		MissionManager.AddStar(MissionManager.instance.humanFirstMission);
		Assert.Equal("Base_human", ChooseRace("Race_human"));
		Assert.Equal((int)eRace.human, Player.currentRace);
	}

	[Fact]
	public void LockedRaceIsRefusedWhenGoldIsShortAndUnlockedForItsPrice()
	{
		Start(LoadingLevel.levelMainMenu);
		Player.SetGold(999);
		// 999 is one short of the 1000 price, so the race stays locked and the menu stays loaded.
		Assert.Equal(LoadingLevel.levelMainMenu, ChooseRace("Race_elf"));
		Assert.False(Player.HasRaceUnlocked(eRace.elf));
		Assert.Equal("1000", Text("UI/Menu/Race_elf/Price"));

		Player.SetGold(1500);
		// Unlocking takes 1000 of the 1500 and does not start the game; the button then reads
		// Start game.
		Assert.Equal(LoadingLevel.levelMainMenu, ChooseRace("Race_elf"));
		Assert.True(Player.HasRaceUnlocked(eRace.elf));
		Assert.Equal(500, Player.GetGold());
		Assert.Equal("Start game", Text("UI/Menu/Race_elf/Start"));
	}

	[Fact]
	public void ExitAsksToConfirm()
	{
		Start(LoadingLevel.levelMainMenu);
		Click("Exit");
		// The menu is hidden while the exit confirm is shown.
		Assert.Null(Find("Menu"));
		Click("ExitNo");
		Assert.False(EngineHost.quitRequested);
		Click("Exit");
		Click("ExitYes");
		Assert.True(EngineHost.quitRequested);
	}
}
