using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The settings of the host's base: options and sliders (the building labels, the campfire
/// and its sound follow them), the team colours and flag of the player's race, a keyboard shortcut
/// rebound and its new key closing the keyboard window.
/// </summary>
public class SettingsTests
{
	[Fact]
	public void OptionsSlidersColoursAndShortcutsAreKept()
	{
		Start("Base_human");
		Assert.NotNull(Find("Label_human_Militia"));
		Click("Settings");
		Click("Check_lowQuality");
		Click("Check_labels");
		Click("Check_isEffects");
		Click("Slider_Sound");
		Assert.True(MUI_data.Get(eCheck.lowQuality));
		Assert.False(MUI_data.Get(eCheck.labels));
		Assert.Equal(0.5f, MUI_data.GetFloat(eSlider.Sound));
		Do("wait 3");
		Assert.Null(Find("Label_human_Militia"));
		Assert.False(Find("Campfire").renderer.enabled);
		Assert.Equal(0f, ((AudioSource)Find("Campfire").GetComponent(typeof(AudioSource))).volume);

		Click("TeamColorsOpen");
		Click("Color_slider1");
		Click("Flag(Clone)#3");
		Click("AcceptColors");
		FlagSetup colors = TeamColorManager.GetColors((int)eRace.human);
		Assert.Equal(Color.blue, colors.color1);
		Assert.Equal(2, colors.textureNum);
		Assert.Equal(Color.blue, GameObject.Find("House_human_Militia/Flag").renderer.material.GetColor("_Color1"));
		Player.ClearAllMembers();
		Player.LoadFromDisk();
		Assert.Equal(Color.blue, TeamColorManager.GetColors((int)eRace.human).color1);

		Click("KeyboardOpen");
		Click("Shortcut(Clone)");
		Click("Shortcut(Clone)");
		EngineHost.PressKey(KeyCode.F5);
		EngineHost.Frame();
		Assert.StartsWith("F5", Text("Shortcut(Clone)"));
		Do("key Escape");
		Assert.NotNull(Find("Keyboard"));
		Do("key F5");
		Assert.Null(Find("Keyboard"));
		Assert.NotNull(Find("CloseSettings"));
		Assert.Equal((int)KeyCode.F5, PlayerPrefs.GetInt("KbdShortcut_Back"));
		Assert.Equal(KeyCode.F5, KeyboardShortcuts.backKey);
		KeyboardShortcuts.ResetCustomShortcuts();
	}
}
