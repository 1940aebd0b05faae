using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's settings (prices, delays, multiplayer rules, server addresses), read once from
/// Resources/GameConfig.txt: one "key=value" a line, a key may stand on several lines for a list;
/// blank lines and lines starting with "//" are skipped. A missing key gives an empty value (0,
/// false). The values ship with the game, so they are "downloaded" as soon as they are read.
/// </summary>
public class GameConfig
{
	const string applicationVersion = "1.0.0";

	[System.NonSerialized]
	static Dictionary<string, List<string>> values;
	[System.NonSerialized]
	static List<System.Action> downloadedCallbacks = new List<System.Action>();

	static Dictionary<string, List<string>> Values()
	{
		if (values != null)
			return values;

		values = new Dictionary<string, List<string>>();
		TextAsset file = Resources.Load("GameConfig") as TextAsset;
		if (!file)
			Debug.LogError("GameConfig: missing GameConfig");
		else
			foreach (string line in file.text.Split('\n'))
			{
				string l = line.Trim();
				int eq = l.IndexOf('=');
				if (eq <= 0 || l.StartsWith("//"))
					continue;
				string key = l.Substring(0, eq).Trim();
				if (!values.ContainsKey(key))
					values[key] = new List<string>();
				values[key].Add(l.Substring(eq + 1).Trim());
			}

		foreach (System.Action callback in downloadedCallbacks.ToArray())
			callback();
		return values;
	}

	public static bool HaveConfigValue(string key)
	{
		return Values().ContainsKey(key);
	}

	public static string GetConfigValue(string key)
	{
		List<string> list;
		return Values().TryGetValue(key, out list) ? list[0] : string.Empty;
	}

	public static string[] GetConfigValues(string key)
	{
		List<string> list;
		return Values().TryGetValue(key, out list) ? list.ToArray() : new string[0];
	}

	public static int GetConfigValueAsInt(string key)
	{
		int v;
		int.TryParse(GetConfigValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
		return v;
	}

	public static float GetConfigValueAsFloat(string key)
	{
		float v;
		float.TryParse(GetConfigValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
		return v;
	}

	public static bool GetConfigValueAsBool(string key)
	{
		string v = GetConfigValue(key);
		return v == "1" || string.Equals(v, "true", System.StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The callback runs when the values are read; when they are read already, at once.
	/// </summary>
	public static void RegisterConfigValuesDownloadedCallback(System.Action callback)
	{
		downloadedCallbacks.Add(callback);
		if (values != null)
			callback();
	}

	public static void UnregisterConfigValuesDownloadedCallback(System.Action callback)
	{
		downloadedCallbacks.Remove(callback);
	}

	public static string GetApplicationVersion()
	{
		return applicationVersion;
	}

	/// <summary>
	/// The version's digits as one number: "1.0.0" gives 100.
	/// </summary>
	public static short GetVersionNumberShort(string version)
	{
		string digits = string.Empty;
		foreach (char c in version)
			if (char.IsDigit(c))
				digits += c;
		short v;
		short.TryParse(digits, out v);
		return v;
	}
}
