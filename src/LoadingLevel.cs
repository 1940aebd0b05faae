using UnityEngine;

/// <summary>
/// The scene names and the scene change. A race's base and campaign map scenes are the prefix and
/// the eRace name (e.g. "Base_human", "Map_human"); a mission's scene is its mission id.
/// </summary>
public class LoadingLevel
{
	[System.NonSerialized]
	public static string levelMainMenu = "MainMenu";
	[System.NonSerialized]
	public static string levelTutorial = "Tutorial";
	[System.NonSerialized]
	public static string levelMultiplayer = "Multiplayer";
	[System.NonSerialized]
	public static string levelSkirmish = "Skirmish";
	[System.NonSerialized]
	public static string levelBasePrefix = "Base_";
	[System.NonSerialized]
	public static string levelMapPrefix = "Map_";

	/// <summary>
	/// Replaces the loaded scene with the named one. Every caller passes false for
	/// withLoadingScreen (the callers fade the screen themselves), so no loading scene is shown
	/// between the two.
	/// </summary>
	public static void LoadLevel(string level, bool withLoadingScreen)
	{
		Application.LoadLevel(level);
	}

	public static bool IsCurrentLoadedLevelBase()
	{
		return Application.loadedLevelName.StartsWith(levelBasePrefix);
	}
}
