using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 1, the host's main menu: race choice (tutorial first, then the race's map, then its base),
/// unlocking a race for its price, exit confirm.
/// </summary>
public class MenuTests
{
	// A fresh engine, data folder and profile, the host's scenes registered (the scenes the menu
	// leads to left empty, so a test sees what was asked for), then the scene loaded.
	internal static void Start(string scene)
	{
		EngineHost.Reset();
		EngineHost.dataFolder = Directory.CreateTempSubdirectory("menu").FullName;
		Scenes.Register();
		foreach (string s in new string[] { "Tutorial", "Map_human", "Base_human" })
			if (s != scene)
				EngineHost.RegisterScene(s, () => { });
		Player.Init();
		Player.ClearAllMembers();
		Application.LoadLevel(scene);
		EngineHost.Frames(3);
	}

	internal static GameObject Find(string name)
	{
		if (name.Contains("/"))
			return GameObject.Find(name);
		foreach (GameObject go in EngineHost.AllObjects())
			if (go.name == name && go.activeInHierarchy)
				return go;
		return null;
	}

	internal static string Text(string name)
	{
		return ((TextMesh)Find(name).GetComponent(typeof(TextMesh))).text;
	}

	// Presses and releases the mouse on the object through the camera that sees its layer (the UI
	// camera for the interface), as the host's click does.
	internal static void Click(string name)
	{
		GameObject go = Find(name);
		Camera cam = null;
		foreach (Camera c in Camera.allCameras)
			if ((c.cullingMask & (1 << go.layer)) != 0 && (cam == null || c.depth > cam.depth))
				cam = c;
		EngineHost.SetMousePosition(cam.WorldToScreenPoint(((Collider)go.GetComponent(typeof(Collider))).bounds.center));
		EngineHost.Frame();
		EngineHost.SetMouseButton(0, true);
		EngineHost.Frame();
		EngineHost.SetMouseButton(0, false);
		EngineHost.Frames(4);
	}

	static string ChooseRace(string button)
	{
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

		MissionManager.AddStar(MissionManager.instance.humanFirstMission);
		Assert.Equal("Base_human", ChooseRace("Race_human"));
		Assert.Equal((int)eRace.human, Player.currentRace);
	}

	[Fact]
	public void LockedRaceIsRefusedWhenGoldIsShortAndUnlockedForItsPrice()
	{
		Start(LoadingLevel.levelMainMenu);
		Player.SetGold(999);
		Assert.Equal(LoadingLevel.levelMainMenu, ChooseRace("Race_elf"));
		Assert.False(Player.HasRaceUnlocked(eRace.elf));
		Assert.Equal("1000", Text("UI/Menu/Race_elf/Price"));

		Player.SetGold(1500);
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
		Assert.Null(Find("Menu"));
		Click("ExitNo");
		Assert.False(EngineHost.quitRequested);
		Click("Exit");
		Click("ExitYes");
		Assert.True(EngineHost.quitRequested);
	}
}
