using UnityEngine;

/// <summary>
/// Where the player's profile and the mission saves are kept: PlayerPrefs.
/// </summary>
public class SaveWrapper
{
	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static string GetString(string key)
	{
		return PlayerPrefs.GetString(key);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static int GetInt(string key)
	{
		return PlayerPrefs.GetInt(key);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}

	/// <summary>
	/// Writes the kept values to disk at once.
	/// </summary>
	public static void Save()
	{
		PlayerPrefs.Save();
	}
}
