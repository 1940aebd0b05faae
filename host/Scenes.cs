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

	static void EmptyScene()
	{
		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent(typeof(Camera));
		cam.transform.position = new Vector3(0, 1, -10);
	}
}
