/*
 * Builds a battle scene's whole interface from code, around x -1000. BuildUI stores the UI root,
 * the FightManager and the in-game node on the Battle, then creates FightManager's hex markers and
 * arrows, the button bar and every window. Buttons are wired to handlers on FightManager, the
 * camera mover, the save/load object or their own window. The chest, teleport and victory windows
 * have their own builders, which take the in-game node so their close buttons can show it again.
 * Node, Window, Quad, Text and Button are the shared pieces: each puts an object on MuiLayer at a
 * local position inside its parent.
 */
using UnityEngine;

/// <summary>
/// The UI of a battle scene: the UI camera (MUI_Input, seeing only the MUI layer, far from the map),
/// FightManager with its markers and arrows, the in-game buttons and the windows (new turn, unit,
/// enemy info, info, message, message box, dialogue, help, scrolls, chest, teleport, exit, victory
/// and defeat). Every clickable object has a collider on the MUI layer and a MUI_Button calling the
/// game's handler; windows stand nearer the UI camera than the in-game buttons.
/// </summary>
public static partial class Scenes
{
	static void BuildUI(Battle b, CameraMove move, GameObject saveLoad)
	{
		// The camera stands 10 in front of the UI root, both at x -1000.
		UICamera("UICamera", new Vector3(-1000, 0, -10), true);
		GameObject root = new GameObject("UI");
		root.transform.position = new Vector3(-1000, 0, 0);
		// The root transform goes on the Battle; BuildMatch later finds the exit window under it
		// by name.
		Transform ui = b.ui = root.transform;

		// FightManager gets its own top-level object; fmo is the target of every turn button.
		FightManager fm = b.fight = (FightManager)new GameObject("FightManager").AddComponent(typeof(FightManager));
		GameObject fmo = fm.gameObject;
		fm.hex = Marker("HexMove", "hexMove", "hex", true, true);
		fm.hexAttack = Marker("HexAttack", "hexAttack", "hex", true, true);
		fm.hexHeal = Marker("HexHeal", "hexHeal", "hex", true, true);
		fm.hexJoin = Marker("HexJoin", "hexJoin", "hex", true, false);
		fm.hexSelect = Marker("HexSelect", "Untagged", "Default", false, true);
		fm.hexRange = Marker("HexRange", "Untagged", "Default", false, true);
		// Eight move arrows, ArrowMove0 to ArrowMove7, made with the same marker settings as the
		// select and range markers.
		fm.arrowMove = new GameObject[8];
		for (int i = 0; i < fm.arrowMove.Length; i++)
			fm.arrowMove[i] = Marker("ArrowMove" + i, "Untagged", "Default", false, true);
		fm.arrowAttack = Marker("ArrowAttack", "Untagged", "Default", false, true);
		fm.arrowHeal = Marker("ArrowHeal", "Untagged", "Default", false, true);
		fm.arrowMoveEnd = Marker("ArrowMoveEnd", "Untagged", "Default", false, true);

		// in-game buttons
		GameObject ingame = b.ingame = Node("Ingame", ui, 0, 0, 0);
		ingame.AddComponent(typeof(UI_Ingame));
		fm.ingameUI = ingame;
		// The bar's bottom row steps 3 apart at y -5: EndTurn 8.5, UndoMove 5.5, CenterNext 2.5,
		// scrolls -0.5, the multiplayer chat -3.5, RotateView -7.5 and the compass -9.5. The top
		// row at y 5 holds EnemyInfo, RestartTurn and Exit.
		fm.endTurnButton = Key(Button("EndTurn", ingame, 8.5f, -5, "tKbdShortcut_EndTurn", fmo, "EndTurn"), KbdShortcut.EndTurn);
		fm.undoMoveButton = Key(Button("UndoMove", ingame, 5.5f, -5, "tKbdShortcut_UndoMove", fmo, "UndoMove"), KbdShortcut.UndoMove);
		// Next unit is plain text; Trl.Get is still applied to it.
		Button("CenterNext", ingame, 2.5f, -5, "Next unit", fmo, "CenterOnNext");
		// Restarting the turn sends LoadGame to the save/load object; RestartTurnButton on the bar
		// keeps this button.
		GameObject restart = Key(Button("RestartTurn", ingame, 8.5f, 5, "tKbdShortcut_RestartTurn", saveLoad, "LoadGame"), KbdShortcut.RestartTurn);
		((RestartTurnButton)ingame.AddComponent(typeof(RestartTurnButton))).button = restart;
		// The compass is an empty node handed to the camera mover, and RotateView sends
		// RotateCamera to the mover's object.
		move.compass = Node("Compass", ingame, -9.5f, -5, 0).transform;
		Key(Button("RotateView", ingame, -7.5f, -5, "tKbdShortcut_RotateCompass", move.gameObject, "RotateCamera"), KbdShortcut.RotateCompass);

		// EnemyInfo has no label and sends Click to itself, where EnemyInfoWindow holds the pivot
		// and its text.
		GameObject enemies = Button("EnemyInfo", ingame, -8.5f, 5, null, null, "Click");
		EnemyInfoWindow eiw = (EnemyInfoWindow)enemies.AddComponent(typeof(EnemyInfoWindow));
		eiw.pivot = Node("Pivot", enemies, 0, 0, 0);
		eiw.text = Text("Text", eiw.pivot, 0, 0, "", 0);

		// The exit confirm sits at z -4. Yes goes through LoadSceneButton, no only hides the
		// window, and the bar's Exit button shows it without hiding the bar.
		GameObject exitWindow = Window("ExitConfirm", ui, -4);
		UI_ExitMissionConfirm exit = (UI_ExitMissionConfirm)exitWindow.AddComponent(typeof(UI_ExitMissionConfirm));
		exit.text = Text("Text", exitWindow, 0, 1, "", 40);
		LoadSceneButton("ExitYes", exitWindow, -2, -1, "tYes");
		Key(Button("ExitNo", exitWindow, 2, -1, "tNo", null, "", exitWindow), KbdShortcut.Back);
		exitWindow.SetActive(false);
		Button("Exit", ingame, 10, 5, "Exit", null, "", null, exitWindow);

		// the turn
		GameObject newTurn = fm.newTurnWindow = Window("NewTurn", ui, -1);
		Text("TurnText", newTurn, 0, 1.5f, "", 0).gameObject.AddComponent(typeof(NewTurnText));
		TextMesh hint = Text("Hint", newTurn, 0, 0.5f, "", 50);
		hint.gameObject.AddComponent(typeof(Hint));
		Node("HintBkg", hint.gameObject, 0, 0, 0.1f).AddComponent(typeof(MeshRenderer));
		// the in-game buttons open before a second MUI_Button calls StartNewTurn, so a defeat it runs hides them
		MUI_Button startTurn = (MUI_Button)Button("StartTurn", newTurn, 0, -1.5f, "OK", null, "", null, ingame).AddComponent(typeof(MUI_Button));
		startTurn.target = fmo;
		startTurn.function = "StartNewTurn";
		// Because the second MUI_Button hides the new-turn window, the first only has to show the
		// bar.
		startTurn.objectToHide = newTurn;
		newTurn.SetActive(false);
		// The enemy turn text hangs straight from the UI root at y 3, outside any window.
		fm.enemyTurnText = Text("EnemyTurn", ui.gameObject, 0, 3, "", 0);
		fm.endTurnConfirmMsg = Window("EndTurnConfirm", ui, -1);
		Button("EndTurnConfirmed", fm.endTurnConfirmMsg, 0, -1, "tKbdShortcut_EndTurn", fmo, "EndTurn");

		// Help shows tHelp_Battle translated, with lines broken at 60 and 5 lines per page. Next
		// and prev page through it, and OK or Back hides it.
		GameObject help = fm.helpWindow = Window("Help", ui, -3);
		MUI_multipage_text pages = (MUI_multipage_text)help.AddComponent(typeof(MUI_multipage_text));
		pages.text = Text("Text", help, -4, 3, "tHelp_Battle", 60);
		pages.translate = true;
		pages.activateOnStart = true;
		pages.maxLines = 5;
		pages.buttonNext = Button("HelpNext", help, 2, -3, "Next", help, "Next");
		pages.buttonPrev = Button("HelpPrev", help, -2, -3, "Back", help, "Prev");
		pages.buttonClose = Key(Button("HelpClose", help, 5, -3, "OK", null, "", help), KbdShortcut.Back);
		help.SetActive(false);

		// unit, info and message windows
		UnitWindow uw = (UnitWindow)Node("UnitWindow", ui, -10, -2, 0).AddComponent(typeof(UnitWindow));
		uw.text = Text("Name", uw.gameObject, 2.4f, 0, "", 0);
		uw.text2 = Text("Info", uw.gameObject, 2.4f, -0.8f, "", 40);
		uw.bkg = Quad("Bkg", uw.gameObject, 0, 0);
		uw.bkg.AddComponent(typeof(MUI_Text));
		uw.portrait = Quad("Portrait", uw.gameObject, 1, -1).renderer;
		uw.progress = Quad("Progress", uw.gameObject, 1, -2.2f).renderer;

		// Info at (-4, 4) shows its text in an inner window; the message at (4, 4) has its unfold
		// button 0.8 above.
		InfoWindow iw = (InfoWindow)Node("InfoWindow", ui, -4, 4, 0).AddComponent(typeof(InfoWindow));
		iw.window = Node("Window", iw.gameObject, 0, 0, 0);
		iw.text = Text("Text", iw.window, 0, 0, "", 0);

		Message msg = (Message)Node("Message", ui, 4, 4, 0).AddComponent(typeof(Message));
		msg.text = Text("Text", msg.gameObject, 0, 0, "", 40);
		msg.bkg = Quad("Bkg", msg.gameObject, 0, 0);
		msg.bkg.AddComponent(typeof(MUI_Text));
		msg.buttonUnfold = Button("MessageUnfold", msg.gameObject, 0, 0.8f, "...", msg.gameObject, "Clicked");

		// Each message box button calls its handler on the box and then hides it; at z -5 only the
		// victory windows stand nearer the camera.
		GameObject boxGo = Window("MessageBox", ui, -5);
		MessageBox box = (MessageBox)boxGo.AddComponent(typeof(MessageBox));
		box.text = Text("Text", boxGo, 0, 1, "", 40);
		box.buttonClose = Button("BoxClose", boxGo, 0, -1.5f, "OK", boxGo, "OnClickClose", boxGo);
		box.buttonYes = Button("BoxYes", boxGo, -2, -1.5f, "tYes", boxGo, "OnClickYes", boxGo);
		box.buttonNo = Button("BoxNo", boxGo, 2, -1.5f, "tNo", boxGo, "OnClickNo", boxGo);

		// the dialogue stands at y 0 (Dialogue.Unhide puts it back there), its content at the bottom
		GameObject dlg = Window("Dialogue", ui, -2);
		// The bar is handed to the dialogue as the object it hides. Its text breaks at 60 and
		// shows 3 lines at a time, and Next and OK share the spot (6, -5).
		Dialogue d = (Dialogue)dlg.AddComponent(typeof(Dialogue));
		d.hideGO = ingame;
		d.maxLines = 3;
		d.picture = Quad("Picture", dlg, -8, -3).renderer;
		d.bkg = Quad("Bkg", dlg, 0, -3);
		d.buttonsPivot = Node("Buttons", dlg, 0, -5, 0).transform;
		d.textName = Text("Name", dlg, -6, -1.5f, "", 0);
		d.text = Text("Text", dlg, -6, -2.2f, "", 60);
		d.buttonNext = Button("DialogueNext", dlg, 6, -5, "Next", dlg, "Next");
		d.buttonPrev = Button("DialoguePrev", dlg, 3, -5, "Back", dlg, "Prev");
		d.buttonClose = Button("DialogueClose", dlg, 6, -5, "OK", dlg, "CloseConsoleNow");

		// scrolls and potions of the selected hero
		UI_ScrollsWindow sw = (UI_ScrollsWindow)Node("Scrolls", ui, 0, 0, 0).AddComponent(typeof(UI_ScrollsWindow));
		sw.button = Key(Button("ScrollsOpen", ingame, -0.5f, -5, "tKbdShortcut_ScrollsAndPotions", sw.gameObject, "OpenWindow"), KbdShortcut.ScrollsAndPotions);
		sw.window = Window("ScrollsWindow", sw.transform, -1);
		sw.window.transform.localPosition = new Vector3(-3, -1, -1);
		sw.buttonClose = Key(Button("ScrollsClose", sw.gameObject, 2.5f, -4, "OK", sw.gameObject, "CloseWindow"), KbdShortcut.Back);
		sw.buttonClose.transform.localPosition = new Vector3(2.5f, -4, -1);
		sw.text = Text("NoScrolls", sw.window, 0, 0, "-", 0).gameObject;
		// The icon template is a label-less button sending Click to itself, with its count text
		// 0.4 right and 0.2 down.
		GameObject icon = sw.iconPrefab = Button("ScrollIcon", sw.window, -3, 2, null, null, "Click");
		ScrollIcon si = (ScrollIcon)icon.AddComponent(typeof(ScrollIcon));
		si.text = Text("Count", icon, 0.4f, -0.2f, "", 0);

		BuildChestWindow(ui, ingame);
		BuildTeleportWindow(ui, ingame);
		BuildVictoryWindows(ui, ingame);

		// the flying damage numbers' template (FlyingNumber's first Awake keeps it hidden)
		GameObject fly = new GameObject("FlyingNumber");
		// Digits sit 0.6 apart with counter1 at x 0.6. mat[d] is loaded from Digit_d, so a digit's
		// value is its index into mat.
		FlyingNumber fn = (FlyingNumber)fly.AddComponent(typeof(FlyingNumber));
		fn.counter1 = Quad("Digit1", fly, 0.6f, 0).renderer;
		fn.counter2 = Quad("Digit2", fly, 0, 0).renderer;
		fn.counter3 = Quad("Digit3", fly, -0.6f, 0).renderer;
		fn.mat = new Material[10];
		for (int i = 0; i < 10; i++)
			fn.mat[i] = Resources.Load("Digit_Materials/Digit_" + i) as Material;
	}

	static void BuildChestWindow(Transform ui, GameObject ingame)
	{
		// Three icons at x -3, 0 and 3, each with its text 1 below. The two OK buttons share one
		// spot, and both hide the window and show the bar.
		UI_Chest ch = (UI_Chest)Node("ChestUI", ui, 0, 0, 0).AddComponent(typeof(UI_Chest));
		ch.hideUI = ingame;
		ch.window = Window("ChestWindow", ch.transform, -3);
		ch.title = Text("Title", ch.window, 0, 2, "", 0);
		ch.text = new TextMesh[3];
		ch.icon = new Renderer[3];
		for (int i = 0; i < 3; i++)
		{
			ch.icon[i] = Quad("Icon" + i, ch.window, -3 + 3 * i, 0.5f).renderer;
			ch.text[i] = Text("Text" + i, ch.icon[i].gameObject, 0, -1, "", 0);
		}
		ch.goldMaterial = Resources.Load("UI/Gold", typeof(Material)) as Material;
		ch.closeSingle = Key(Button("ChestClose", ch.window, 0, -2, "OK", null, "", ch.window, ingame), KbdShortcut.Back);
		ch.closeMulti = Key(Button("ChestCloseMulti", ch.window, 0, -2, "OK", null, "", ch.window, ingame), KbdShortcut.Back);
		ch.infoMulti = Text("InfoMulti", ch.window, 0, -3, "", 0).gameObject;
	}

	/// <summary>
	/// The teleport's window: a row of army unit slots made from the slot template; a slot opens its
	/// confirm window, whose yes brings the unit in and closes the window.
	/// </summary>
	static void BuildTeleportWindow(Transform ui, GameObject ingame)
	{
		// The slot is a template named UnitSlot that sends CallTeleportConfirmation to itself,
		// with a OneDigitDisplay counter on each side.
		GameObject tw = Window("TeleportUI", ui, -3);
		UI_Teleport t = (UI_Teleport)tw.AddComponent(typeof(UI_Teleport));
		t.bkg = Quad("Bkg", tw, 0, 0).transform;
		t.progressU = Quad("Progress", tw, 0, 3).renderer;
		t.progressU_multi_armySize2x = Quad("Progress2x", tw, 0, 2.5f).renderer;
		GameObject row = Node("Slots", tw, 0, 0, 0);
		t.scroller = row;
		row.AddComponent(typeof(MUI_Scroller));
		GameObject slot = t.unitSlot = Button("UnitSlot", row, 0, 0, null, null, "CallTeleportConfirmation");
		UI_UnitSlot us = (UI_UnitSlot)slot.AddComponent(typeof(UI_UnitSlot));
		us.portrait = Quad("Portrait", slot, 0, 0.5f);
		us.counter = Quad("Counter", slot, 0.8f, -0.5f);
		us.counter.AddComponent(typeof(OneDigitDisplay));
		us.counterLimit = Quad("CounterLimit", slot, -0.8f, -0.5f);
		us.counterLimit.AddComponent(typeof(OneDigitDisplay));
		us.uName = Text("Name", slot, 0, -1, "", 0);
		us.uStats = Text("Stats", slot, 0, -1.6f, "", 0);
		// The confirm hangs 3 below the slot at z -1. Yes sends TeleportNow to it, hides the
		// teleport window and shows the bar; no only hides the confirm.
		GameObject confirm = us.confirmWindow = Node("Confirm", slot, 0, -3, -1);
		((TeleportConfirmWindow)confirm.AddComponent(typeof(TeleportConfirmWindow))).text = Text("Text", confirm, 0, 0, "", 40);
		Button("TeleportYes", confirm, -1.5f, -1, "tYes", confirm, "TeleportNow", tw, ingame);
		Button("TeleportNo", confirm, 1.5f, -1, "tNo", null, "", confirm);
		Key(Button("TeleportClose", tw, 6, 3, "OK", null, "", tw, ingame), KbdShortcut.Back);
	}

	static void BuildVictoryWindows(Transform ui, GameObject ingame)
	{
		// Victory and defeat sit at z -6, nearest the camera, and each closes through a
		// scene-loading button.
		UI_Victory v = (UI_Victory)Node("VictoryUI", ui, 0, 0, 0).AddComponent(typeof(UI_Victory));
		v.hideUI = new GameObject[] { ingame };
		v.windowVictory = Window("VictoryWindow", v.transform, -6);
		v.textVictory = Text("Text", v.windowVictory, 0, 2, "", 0);
		LoadSceneButton("VictoryClose", v.windowVictory, 0, -3, "OK");
		v.windowDefeat = Window("DefeatWindow", v.transform, -6);
		v.textDefeat = Text("Text", v.windowDefeat, 0, 2, "", 0);
		// The label is empty but not null, so Button creates a Label text for
		// GetComponentInChildren to find.
		v.defeatTextClose = LoadSceneButton("DefeatClose", v.windowDefeat, 0, -3, "").GetComponentInChildren<TextMesh>();
	}

	/// <summary>A button that fades out and loads the race's base, or its map until the first mission is won.</summary>
	static GameObject LoadSceneButton(string name, GameObject parent, float x, float y, string label)
	{
		// The button sends Click to itself, where the fade loader and SetupBaseScene both sit.
		GameObject b = Button(name, parent, x, y, label, null, "Click");
		b.AddComponent(typeof(MUI_click_LoadScene_Fade));
		b.AddComponent(typeof(SetupBaseScene));
		return b;
	}

	/// <summary>
	/// Every UI object is put on MuiLayer here; x, y and z are local to the parent.
	/// </summary>
	static GameObject Node(string name, Transform parent, float x, float y, float z)
	{
		GameObject go = new GameObject(name);
		go.layer = MuiLayer;
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	static GameObject Node(string name, GameObject parent, float x, float y, float z)
	{
		return Node(name, parent.transform, x, y, z);
	}

	/// <summary>A window: an empty object nearer the UI camera by z, for its content.</summary>
	static GameObject Window(string name, Transform parent, float z)
	{
		return Node(name, parent, 0, 0, z);
	}

	/// <summary>
	/// A quad is a node at z 0 with a MeshRenderer.
	/// </summary>
	static GameObject Quad(string name, GameObject parent, float x, float y)
	{
		GameObject q = Node(name, parent, x, y, 0);
		q.AddComponent(typeof(MeshRenderer));
		return q;
	}

	/// <summary>A text with MUI_Text, breaking lines at lineLength.</summary>
	static TextMesh Text(string name, GameObject parent, float x, float y, string text, int lineLength)
	{
		// Text stands 0.1 nearer the camera than its parent, so a label shows over its button or
		// background.
		GameObject go = Node(name, parent, x, y, -0.1f);
		TextMesh t = (TextMesh)go.AddComponent(typeof(TextMesh));
		t.text = text;
		((MUI_Text)go.AddComponent(typeof(MUI_Text))).lineLength = lineLength;
		return t;
	}

	/// <summary>
	/// A button: a collider on the MUI layer and a MUI_Button sending function to target (its own
	/// object when null), then closing hide and opening show; label is a Trl key or a plain text.
	/// </summary>
	static GameObject Button(string name, GameObject parent, float x, float y, string label, GameObject target, string function, GameObject hide = null, GameObject show = null)
	{
		// Every battle button's collider is 2.4 by 0.8 by 0.2; a null label adds no Label text.
		GameObject go = Node(name, parent, x, y, 0);
		go.AddComponent(typeof(MeshRenderer));
		((BoxCollider)go.AddComponent(typeof(BoxCollider))).size = new Vector3(2.4f, 0.8f, 0.2f);
		MUI_Button mb = (MUI_Button)go.AddComponent(typeof(MUI_Button));
		mb.target = target;
		mb.function = function;
		mb.objectToHide = hide;
		mb.objectToShow = show;
		if (label != null) Text("Label", go, 0, 0, Trl.Get(label), 0);
		return go;
	}
}
