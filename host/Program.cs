using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: plays the Unity player's part on the engine stand-in. Sets the screen and the PlayerPrefs
/// folder (--data DIR), registers the scenes (Scenes.cs), loads the main menu, then runs typed commands,
/// one a line, until `quit` or the end of the input:
///   click NAME|NAME#N|PATH  key KEYCODE  type TEXT  wait SECONDS  frames N  load SCENE  show [NAME]  prefs  quit
/// and in a battle: hex X Y (clicks the map's hex X;Y: its marker, unit or ground, as the player
/// taps it, after the camera looks there if it is off the screen), units (each unit: name, party,
/// hex, HP, men).
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Screen.SetResolution(1280, 720, false);
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--data") EngineHost.dataFolder = args[i + 1];
		Scenes.Register();
		Application.LoadLevel(Scenes.First);
		EngineHost.Frames(3);
		string line;
		while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			int space = line.IndexOf(' ');
			string cmd = space < 0 ? line : line.Substring(0, space), arg = space < 0 ? "" : line.Substring(space + 1).Trim();
			try { Run(cmd, arg); }
			catch (Exception e) { Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message); }
		}
		Application.Quit();
	}

	public static void Run(string cmd, string arg)
	{
		switch (cmd)
		{
			case "click": Click(arg); break;
			case "key":
				KeyCode key;
				if (!Enum.TryParse(arg, true, out key)) { Console.WriteLine("error: no key " + arg); return; }
				EngineHost.PressKey(key);
				EngineHost.Frames(3);
				break;
			case "type": EngineHost.TypeText(arg); EngineHost.Frames(3); break;
			case "wait": EngineHost.Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
			case "frames": EngineHost.Frames(int.Parse(arg)); break;
			case "load": Application.LoadLevel(arg); EngineHost.Frames(3); break;
			case "show": Show(arg); break;
			case "prefs":
				foreach (var p in EngineHost.PrefsEntries()) Console.WriteLine(p.Key + " = " + p.Value);
				break;
			case "hex": Hex(arg); break;
			case "units": Units(); break;
			case "quit": Application.Quit(); break;
			default: Console.WriteLine("error: unknown command " + cmd); break;
		}
	}

	// NAME#N is the N-th active object of that name (e.g. the icons a window makes from one template).
	static GameObject Find(string nameOrPath)
	{
		if (nameOrPath.Contains("/")) return GameObject.Find(nameOrPath);
		int n = 1, hash = nameOrPath.LastIndexOf('#');
		if (hash > 0 && int.TryParse(nameOrPath.Substring(hash + 1), out n)) nameOrPath = nameOrPath.Substring(0, hash);
		foreach (var go in EngineHost.AllObjects())
			if (go.name == nameOrPath && go.activeInHierarchy && --n == 0) return go;
		return null;
	}

	// Puts the mouse on the object's collider through the camera that sees its layer (the nearest one
	// drawn on top), presses for one frame and releases, so the game's own input code handles the click.
	static void Click(string target)
	{
		var go = Find(target);
		if (go == null) { Console.WriteLine("error: no active object " + target); return; }
		var col = go.GetComponent<Collider>();
		if (col == null || !col.enabled) { Console.WriteLine("error: " + target + " has no collider"); return; }
		Camera cam = null;
		Vector3 pos = Vector3.zero;
		foreach (var c in Camera.allCameras)
		{
			if ((c.cullingMask & (1 << go.layer)) == 0) continue;
			var p = c.WorldToScreenPoint(col.bounds.center);
			if (p.z <= 0 || p.x < 0 || p.y < 0 || p.x > c.pixelWidth || p.y > c.pixelHeight) continue;
			if (cam != null && c.depth <= cam.depth) continue;
			cam = c;
			pos = new Vector3(p.x * Screen.width / c.pixelWidth, p.y * Screen.height / c.pixelHeight, 0);
		}
		if (cam == null) { Console.WriteLine("error: no camera sees " + target); return; }
		EngineHost.SetMousePosition(pos);
		EngineHost.Frame();
		EngineHost.SetMouseButton(0, true);
		EngineHost.Frame();
		EngineHost.SetMouseButton(0, false);
		EngineHost.Frames(4);
	}

	// Presses and releases the mouse over a hex of the battle map, where its marker or unit lies
	// (1.1 above the ground), through the world camera; the camera looks at it first if it is off
	// the screen.
	static void Hex(string arg)
	{
		string[] xy = arg.Split(' ');
		if (!Map.instance || xy.Length < 2) { Console.WriteLine("error: hex X Y in a battle"); return; }
		Vector3 p = Map.Cube2World(new Vector3(int.Parse(xy[0]), int.Parse(xy[1]), 0)) + Vector3.up * 1.1f;
		Camera cam = MUI_Input.GetCamera();
		Vector3 s = cam.WorldToScreenPoint(p);
		if (s.x < 0 || s.y < 0 || s.x > Screen.width || s.y > Screen.height)
		{
			CameraMove.LookAt(p);
			EngineHost.Wait(2);
			s = cam.WorldToScreenPoint(p);
		}
		EngineHost.SetMousePosition(new Vector3(s.x, s.y, 0));
		EngineHost.Frame();
		EngineHost.SetMouseButton(0, true);
		EngineHost.Frame();
		EngineHost.SetMouseButton(0, false);
		EngineHost.Frames(4);
	}

	static void Units()
	{
		Unit[] all = UnitManager.GetAllUnits();
		if (all == null) return;
		foreach (Unit u in all)
			if (u && u.IsAlive())
				Console.WriteLine(u.uName + "  " + u.party + "  " + u.pos.x + ";" + u.pos.y + "  HP " + u.GetHP() + "/" + (int)u.GetMaxHP() + "  men " + u.count + (u.CanDoSomething() ? "" : "  done"));
	}

	static void Show(string target)
	{
		if (target.Length > 0)
		{
			var go = Find(target);
			if (go == null) Console.WriteLine("error: no active object " + target);
			else Print(go.transform, 0);
			return;
		}
		foreach (var go in EngineHost.AllObjects())
			if (go.transform.parent == null && go.activeInHierarchy) Print(go.transform, 0);
	}

	static void Print(Transform t, int depth)
	{
		var tm = t.GetComponent<TextMesh>();
		string text = tm != null ? "  \"" + tm.text.Replace("\n", "\\n") + "\"" : "";
		Console.WriteLine(new string(' ', depth * 2) + t.name + text);
		foreach (Transform child in t)
			if (child.gameObject.activeSelf) Print(child, depth + 1);
	}
}
