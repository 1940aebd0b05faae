using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the test classes share: a fresh engine and profile, the host's scenes, and the host's typed
/// commands (Program.Run), which fail the test when the host can't carry them out.
/// </summary>
static class TestKit
{
	/// <summary>A fresh engine with its data (PlayerPrefs) in a new temp folder, returned.</summary>
	internal static string Fresh()
	{
		EngineHost.Reset();
		return EngineHost.dataFolder = Directory.CreateTempSubdirectory("game").FullName;
	}

	/// <summary>
	/// Fresh, the host's scenes registered (those named left empty, so a test sees what was asked
	/// for) and a new profile. A mission scene would have taken up a continue asked for by an
	/// earlier test (SaveLoadManager.Start); none may have run, so it is cleared.
	/// </summary>
	internal static void NewProfile(params string[] emptyScenes)
	{
		Fresh();
		Scenes.Register();
		foreach (string s in emptyScenes)
			EngineHost.RegisterScene(s, () => { });
		Player.Init();
		Player.ClearAllMembers();
		SaveLoadManager.loadOnStart = false;
	}

	/// <summary>A new profile and the scene loaded; the scenes the menu leads to (tutorial, the human map and base) are left empty, but for that one.</summary>
	internal static void Start(string scene)
	{
		List<string> empty = new List<string> { "Tutorial", "Map_human", "Base_human" };
		empty.Remove(scene);
		NewProfile(empty.ToArray());
		Application.LoadLevel(scene);
		EngineHost.Frames(3);
	}

	/// <summary>Typed lines of the host, e.g. "hex 4 2" or "click EndTurn".</summary>
	internal static void Do(params string[] lines)
	{
		foreach (string line in lines)
			Program.Run(line);
	}

	/// <summary>The host's click: presses and releases the mouse on the object through the camera that sees it.</summary>
	internal static void Click(string name)
	{
		Program.Run("click", name);
	}

	/// <summary>GameObject.Find: the first active object of that name, or the one at a path from a root.</summary>
	internal static GameObject Find(string name)
	{
		return GameObject.Find(name);
	}

	internal static string Text(string path)
	{
		return ((TextMesh)GameObject.Find(path).GetComponent(typeof(TextMesh))).text;
	}

	/// <summary>Points a setting of the game's config (GameConfig.txt) at the test's own value, e.g. a server.</summary>
	internal static void SetConfig(string key, string value)
	{
		Dictionary<string, List<string>> values = (Dictionary<string, List<string>>)typeof(GameConfig).GetMethod("Values", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		values[key] = new List<string> { value };
	}
}
