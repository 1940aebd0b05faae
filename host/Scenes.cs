using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The scenes' builders, registered with the engine stand-in (scenes are not files here: each builder
/// makes the objects its scene needs). Register() first registers a plain main menu (an empty scene with
/// a camera), then calls, in the order of their names, every other static method of this partial class
/// whose name starts with "Register" and takes no parameters. So a file host/ScenesX.cs adds its scenes
/// with `static void RegisterX() { EngineHost.RegisterScene("Name", BuildName); }`; a builder registered
/// under a name already taken replaces the earlier one.
/// </summary>
public static partial class Scenes
{
	/// <summary>The scene the host loads first (LoadingLevel.levelMainMenu).</summary>
	public const string First = "MainMenu";

	public static void Register()
	{
		EngineHost.RegisterScene(First, EmptyScene);
		var methods = typeof(Scenes).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		Array.Sort(methods, (a, b) => string.CompareOrdinal(a.Name, b.Name));
		foreach (var m in methods)
			if (m.Name.StartsWith("Register") && m.Name != "Register" && m.GetParameters().Length == 0)
				m.Invoke(null, null);
	}

	/// <summary>The layer of the interface, seen by the UI camera only.</summary>
	internal static readonly int MuiLayer = LayerMask.NameToLayer("MUI");

	/// <summary>
	/// The UI camera with MUI_Input (orthographic, seeing only the MUI layer). Alone in its scene it is
	/// the main camera; over a world camera it is drawn on top of it (depth 1, clearing depth only) at
	/// size 6.
	/// </summary>
	internal static Camera UICamera(string name, Vector3 position, bool overWorld)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		Camera c = (Camera)go.AddComponent(typeof(Camera));
		c.orthographic = true;
		c.cullingMask = 1 << MuiLayer;
		if (overWorld)
		{
			c.orthographicSize = 6;
			c.depth = 1;
			c.clearFlags = CameraClearFlags.Depth;
		}
		else
			go.tag = "MainCamera";
		go.AddComponent(typeof(MUI_Input));
		return c;
	}

	/// <summary>
	/// A campfire, a decoration of the base and the battle map: hidden on low quality
	/// (HideOnLowQuality), its crackle an ambient effect sound (AmbientSound on its AudioSource).
	/// </summary>
	static void Campfire(Vector3 position)
	{
		GameObject fire = new GameObject("Campfire");
		fire.transform.position = position;
		fire.AddComponent(typeof(MeshRenderer));
		fire.AddComponent(typeof(HideOnLowQuality));
		((AudioSource)fire.AddComponent(typeof(AudioSource))).loop = true;
		((AmbientSound)fire.AddComponent(typeof(AmbientSound))).onlyWhenEffects = true;
	}

	/// <summary>Gives a button the keyboard shortcut (KeyboardShortcuts) whose key clicks it.</summary>
	internal static GameObject Key(GameObject button, KbdShortcut shortcut)
	{
		((MUI_Button)button.GetComponent(typeof(MUI_Button))).shortcut = shortcut;
		return button;
	}

	static void EmptyScene()
	{
		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent(typeof(Camera));
		cam.transform.position = new Vector3(0, 1, -10);
	}
}
