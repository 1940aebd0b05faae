/*
 * Round-trips a profile through SaveToDisk and LoadFromDisk and drives the settings' delete flow.
 * ClearAllMembers between save and load resets the state to its defaults, one gem and elf locked,
 * so every value checked afterwards must come from the file.
 */
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The player's profile written by Player's own save code through JSONObject
/// and read back, and the save deleted from the settings.
/// </summary>
public class ProfileTests
{
	[Fact]
	public void ProfileIsSavedAndLoadedBack()
	{
		Start(LoadingLevel.levelMainMenu);
		Player.SetGems(4);
		Player.SetGold(321);
		Player.AddUpgrade(eUpgrade.elf_Race);
		// Loading gives 3, so the profile already held one militia before these 2 were added.
		Player.AddUnitsCount(eUpgrade.human_Militia, 2);
		Player.GetScrolls().AddScroll(eScroll.rage, 3);
		string mission = MissionManager.instance.humanFirstMission;
		MissionManager.SetStars(mission, 2);
		Player.SetTutorialFinished(true);
		Player.SetCurrentRace(eRace.elf);
		Player.SaveToDisk();

		Player.ClearAllMembers();
		Assert.Equal(1, Player.GetGems());
		Assert.False(Player.HasRaceUnlocked(eRace.elf));
		// LoadFromDisk reports true here because a save was just written.
		Assert.True(Player.LoadFromDisk());

		Assert.Equal(4, Player.GetGems());
		Assert.Equal(321, Player.GetGold());
		Assert.True(Player.HasRaceUnlocked(eRace.elf));
		Assert.Equal(3, Player.GetUnitsCount(eUpgrade.human_Militia));
		Assert.Equal(3, Player.GetScrolls().GetScrollAmount(eScroll.rage));
		Assert.Equal(2, MissionManager.GetStars(mission));
		Assert.True(Player.IsTutorialFinished());
		Assert.Equal((int)eRace.elf, Player.currentRace);
	}

	[Fact]
	public void DeleteSaveAsksTwiceThenStartsAgainInTheMenu()
	{
		Start("Base_human");
		Player.SetGold(500);
		Player.SaveToDisk();
		Click("Settings");
		// The first No closes the box and keeps the save.
		Click("DeleteSave");
		Click("BoxNo");
		Assert.Null(Find("MessageBox"));
		Assert.True(Player.HaveGameSave());

		Click("DeleteSave");
		// Yes only opens a second, warning box; BoxYesR there deletes the save, zeroes gold and
		// returns to the main menu.
		Click("BoxYes");
		Assert.Equal("Are you sure? This can't be undone.", Text("UI/MessageBox/Text"));
		Click("BoxYesR");
		Assert.False(Player.HaveGameSave());
		Assert.Equal(0, Player.GetGold());
		Assert.Equal(LoadingLevel.levelMainMenu, Application.loadedLevelName);
	}
}
