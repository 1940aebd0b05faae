using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: plays the Unity player's part on the engine stand-in. Sets the screen, the PlayerPrefs
/// folder (--data DIR) and a speed hack (--speed-hack N: game time N times real time), registers the
/// scenes (Scenes.cs), loads the main menu, then runs typed commands, one a line, until `quit` or the
/// end of the input:
///   click NAME|NAME#N|PATH  key KEYCODE  type TEXT  wait SECONDS  frames N  load SCENE  show [NAME]  prefs  quit
/// and in a battle: hex X Y (clicks the map's hex X;Y: its marker, unit or ground, as the player
/// taps it, after the camera looks there if it is off the screen or under a button), units (each
/// unit: name, party, hex, HP, men).
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Screen.SetResolution(1280, 720, false);
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--data") EngineHost.dataFolder = args[i + 1];
			else if (args[i] == "--speed-hack") EngineHost.speedHack = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
		Scenes.Register();
		Application.LoadLevel(Scenes.First);
		EngineHost.Frames(3);
		string line;
		while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			try { Run(line); }
			catch (CommandError e) { Console.WriteLine("error: " + e.Message); }
			catch (Exception e) { Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message); }
		}
		Application.Quit();
	}

	/// <summary>A command the host can't carry out (no such object, key or command); the host prints it and goes on.</summary>
	public class CommandError : Exception
	{
		public CommandError(string message) : base(message) { }
	}

	/// <summary>Runs one typed line: the command, a space, its argument.</summary>
	public static void Run(string line)
	{
		int space = line.IndexOf(' ');
		Run(space < 0 ? line : line.Substring(0, space), space < 0 ? "" : line.Substring(space + 1).Trim());
	}

	public static void Run(string cmd, string arg)
	{
		switch (cmd)
		{
			case "click": Click(arg); break;
			case "key":
				KeyCode key;
				if (!Enum.TryParse(arg, true, out key)) throw new CommandError("no key " + arg);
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
			default: throw new CommandError("unknown command " + cmd);
		}
	}

	/// <summary>
	/// The active object of that name or path, the commands' target; NAME#N is the N-th active object
	/// of that name (e.g. the icons a window makes from one template). None is a CommandError.
	/// </summary>
	public static GameObject Find(string nameOrPath)
	{
		if (nameOrPath.Contains("/")) return GameObject.Find(nameOrPath) ?? throw new CommandError("no active object " + nameOrPath);
		string name = nameOrPath;
		int n = 1, hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
		foreach (var go in EngineHost.AllObjects())
			if (go.name == name && go.activeInHierarchy && --n == 0) return go;
		throw new CommandError("no active object " + nameOrPath);
	}

	// Puts the mouse on the object's collider through the camera that sees its layer (the nearest one
	// drawn on top), presses for one frame and releases, so the game's own input code handles the click.
	static void Click(string target)
	{
		var go = Find(target);
		var col = go.GetComponent<Collider>();
		if (col == null || !col.enabled) throw new CommandError(target + " has no collider");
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
		if (cam == null) throw new CommandError("no camera sees " + target);
		Press(pos);
	}

	// Puts the mouse there, presses it for one frame and releases it.
	static void Press(Vector3 screenPos)
	{
		EngineHost.SetMousePosition(screenPos);
		EngineHost.Frame();
		EngineHost.SetMouseButton(0, true);
		EngineHost.Frame();
		EngineHost.SetMouseButton(0, false);
		EngineHost.Frames(4);
	}

	// Presses and releases the mouse over a hex of the battle map, where its marker or unit lies
	// (1.1 above the ground), through the world camera; the camera looks at it first if it is off
	// the screen or under a button (an object on the UI camera's layer).
	static void Hex(string arg)
	{
		string[] xy = arg.Split(' ');
		if (!Map.instance || xy.Length < 2) throw new CommandError("hex X Y in a battle");
		Vector3 p = Map.Cube2World(new Vector3(int.Parse(xy[0]), int.Parse(xy[1]), 0)) + Vector3.up * 1.1f;
		Camera cam = MUI_Input.GetCamera();
		Vector3 s = cam.WorldToScreenPoint(p);
		if (s.x < 0 || s.y < 0 || s.x > Screen.width || s.y > Screen.height
			|| Physics.Raycast(MUI_Input.GetUICamera().ScreenPointToRay(s), Mathf.Infinity, 1 << Scenes.MuiLayer))
		{
			CameraMove.LookAt(p);
			EngineHost.Wait(2);
			s = cam.WorldToScreenPoint(p);
		}
		Press(new Vector3(s.x, s.y, 0));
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
			Print(Find(target).transform, 0);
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
