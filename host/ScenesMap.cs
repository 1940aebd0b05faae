using UnityEngine;

/// <summary>
/// The campaign maps (Map_human, Map_greenskin, Map_elf, Map_dwarf: LoadingLevel.levelMapPrefix + the race)
/// and the skirmish map (LoadingLevel.levelSkirmish). Each has a UI camera with MUI_Input, the mission pins
/// under "buttons" below the object of UI_Missions / UI_MissionsSkirmish (the pins call it through
/// transform.parent.parent), the description window the UI fills, and a button back to the base.
/// The mission ids are those of _PARAMETERS/MissionManager; a pin is named Pin_ and its mission id.
/// </summary>
static partial class Scenes
{
	// The pins of each race's map: mission id and place on the map.
	static readonly object[][] mapPins = {
		new object[] { "Tutorial", -6f, 2f, "M_IceHorn", -3f, -1f, "human_2", 1f, 1f, "human_3", 5f, -1f },
		new object[] { "greenskin_1", 0f, 0f },
		new object[] { "elf_1", -2f, 0f, "elf_2", 2f, 1f },
		new object[] { "dwarf_1", 0f, 0f },
	};

	static void RegisterMap()
	{
		for (int r = 0; r < mapPins.Length; r++)
		{
			object[] pins = mapPins[r];
			EngineHost.RegisterScene(LoadingLevel.levelMapPrefix + (eRace)r, () => BuildMap(pins));
		}
		EngineHost.RegisterScene(LoadingLevel.levelSkirmish, BuildSkirmish);
	}

	static void BuildMap(object[] pins)
	{
		UICamera("MUI_Camera", new Vector3(0, 0, -10), false);
		// The pins come first, so they find the missions before UI_Missions wakes and looks at them.
		GameObject buttons = new GameObject("buttons");
		for (int i = 0; i < pins.Length; i += 3)
		{
			GameObject pin = MapButton("Pin_" + pins[i], buttons, (float)pins[i + 1], (float)pins[i + 2], null, "Click");
			pin.AddComponent(typeof(MeshRenderer));
			MapLabel("Text", pin, 0, -0.7f, "");
			((MissionButton)pin.AddComponent(typeof(MissionButton))).id = (string)pins[i];
		}

		GameObject map = new GameObject("Map");
		map.AddComponent(typeof(ZoomMap));
		buttons.transform.parent = map.transform;
		UI_Missions ui = (UI_Missions)map.AddComponent(typeof(UI_Missions));
		ui.buttons = buttons;

		GameObject win = new GameObject("Description");
		win.SetActive(false);
		win.transform.position = new Vector3(0, 0, -1);
		ui.descriptionWindow = win;
		ui.descriptionTitle = MapLabel("Title", win, 0, 4, "");
		ui.descriptionText = MapLabel("Text", win, 0, 3, "");
		TextMesh goal = MapLabel("Goal", win, 0, 2, "");
		((UI_Goal)goal.gameObject.AddComponent(typeof(UI_Goal))).text = goal;
		ui.difficultyText = MapLabel("Difficulty", win, 0, 1, "");
		ui.difficultySwitch = new GameObject[3];
		for (int d = 0; d < 3; d++)
		{
			ui.difficultySwitch[d] = MapButton("Difficulty_" + (eDifficulty)d, win, d * 3 - 3, 0, map, "OnSwitchDifficulty");
			((MUI_Button)ui.difficultySwitch[d].GetComponent(typeof(MUI_Button))).MUI_SetParam(d);
		}
		ui.rewardValueGoldText = MapLabel("RewardGold", win, -2, -1.5f, "");
		ui.rewardValueGemsText = MapLabel("RewardGems", win, 2, -1.5f, "");
		ui.rewardValueGemsIcon = new GameObject("GemIcon");
		ui.rewardValueGemsIcon.transform.parent = win.transform;
		ui.startButton = MapButton("Start", win, 3, -3.5f, map, "StartMission");
		ui.continueButton = MapButton("Continue", win, 3, -3.5f, map, "ContinueMission");
		ui.restartButton = MapButton("Restart", win, -1, -3.5f, map, "RestartMission");
		MapClose(win, buttons);

		// Back to the base, or to the main menu while the race's first mission is not won.
		SetupBaseScene back = (SetupBaseScene)MapBack().AddComponent(typeof(SetupBaseScene));
		back.fromMap = true;
	}

	static void BuildSkirmish()
	{
		UICamera("MUI_Camera", new Vector3(0, 0, -10), false);
		GameObject root = new GameObject("Skirmish");
		UI_MissionsSkirmish ui = (UI_MissionsSkirmish)root.AddComponent(typeof(UI_MissionsSkirmish));
		GameObject buttons = new GameObject("buttons");
		buttons.transform.parent = root.transform;
		ui.buttons = buttons;
		GameObject pin = MapButton("Pin_skirmish_1", buttons, 0, 0, null, "Click");
		pin.AddComponent(typeof(MeshRenderer));
		((MissionSkirmishButton)pin.AddComponent(typeof(MissionSkirmishButton))).id = "skirmish_1";
		// With too small an army the pin gives way to the note saying so.
		DisableIfArmySmaller army = (DisableIfArmySmaller)buttons.AddComponent(typeof(DisableIfArmySmaller));
		army.button = pin;
		army.info = MapLabel("ArmyTooSmall", buttons, 0, -1, Trl.Get("tNoSkirmishInfo")).gameObject;

		GameObject win = new GameObject("Description");
		win.SetActive(false);
		win.transform.position = new Vector3(0, 0, -1);
		ui.descriptionWindow = win;
		ui.descriptionTitle = MapLabel("Title", win, 0, 4, "");
		ui.descriptionText = MapLabel("Text", win, 0, 3, "");
		Transform selectRace = new GameObject("SelectedRace").transform;
		selectRace.parent = win.transform;
		Transform selectDifficulty = new GameObject("SelectedDifficulty").transform;
		selectDifficulty.parent = win.transform;
		for (int r = 0; r < 4; r++)
		{
			GameObject b = MapButton("Race_" + (eRace)r, win, r * 3 - 4.5f, 1.5f, root, "SetRace");
			((MUI_Button)b.GetComponent(typeof(MUI_Button))).MUI_SetParam(r);
			PulseWhenSkirmisz p = (PulseWhenSkirmisz)b.AddComponent(typeof(PulseWhenSkirmisz));
			p.race = (eRace)r;
			p.select = selectRace;
		}
		for (int d = 0; d < 3; d++)
		{
			GameObject b = MapButton("Difficulty_" + (eDifficulty)d, win, d * 3 - 3, -0.5f, root, "SetDifficulty");
			((MUI_Button)b.GetComponent(typeof(MUI_Button))).MUI_SetParam(d);
			PulseWhenSkirmisz p = (PulseWhenSkirmisz)b.AddComponent(typeof(PulseWhenSkirmisz));
			p.difficulty = d;
			p.select = selectDifficulty;
		}
		ui.startButton = MapButton("Start", win, 3, -3.5f, root, "StartMission");
		ui.continueButton = MapButton("Continue", win, -1, -3.5f, root, "ContinueMission");
		MapClose(win, buttons);

		MapBack().AddComponent(typeof(SetupBaseScene));
	}

	// A UI button: a collider on the MUI layer and MUI_Button calling function on target (itself when null).
	static GameObject MapButton(string name, GameObject parent, float x, float y, GameObject target, string function)
	{
		GameObject go = new GameObject(name);
		go.layer = MuiLayer;
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0);
		go.AddComponent(typeof(BoxCollider));
		MUI_Button b = (MUI_Button)go.AddComponent(typeof(MUI_Button));
		b.target = target;
		b.function = function;
		return go;
	}

	static TextMesh MapLabel(string name, GameObject parent, float x, float y, string text)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0);
		go.AddComponent(typeof(MeshRenderer));
		TextMesh t = (TextMesh)go.AddComponent(typeof(TextMesh));
		t.text = text;
		return t;
	}

	// Closes the description window and shows the pins again.
	static void MapClose(GameObject win, GameObject buttons)
	{
		MUI_Button b = (MUI_Button)Key(MapButton("Close", win, 7, 4, null, ""), KbdShortcut.Back).GetComponent(typeof(MUI_Button));
		b.objectToHide = win;
		b.objectToShow = buttons;
	}

	// A button that loads the scene a SetupBaseScene on it names (added by the caller).
	static GameObject MapBack()
	{
		GameObject go = new GameObject("Back");
		go.layer = MuiLayer;
		go.transform.position = new Vector3(-7.5f, 4, 0);
		go.AddComponent(typeof(BoxCollider));
		go.AddComponent(typeof(MUI_click_LoadScene_Fade));
		((MUI_Button)go.AddComponent(typeof(MUI_Button))).function = "Click";
		return Key(go, KbdShortcut.Back);
	}
}
