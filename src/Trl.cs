using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by key. They are read once from the table Resources/Trl/English.txt: one
/// "key=text" a line, "\n" in a text is a line break; blank lines and lines starting with "//" are
/// skipped. An unknown key gives the key itself.
/// </summary>
public class Trl
{
	[System.NonSerialized]
	static Dictionary<string, string> texts;

	static Dictionary<string, string> Texts()
	{
		if (texts != null)
			return texts;

		texts = new Dictionary<string, string>();
		TextAsset table = Resources.Load("Trl/English") as TextAsset;
		if (!table)
		{
			Debug.LogError("Trl: missing Trl/English");
			return texts;
		}
		foreach (string line in table.text.Split('\n'))
		{
			string l = line.TrimEnd('\r');
			int eq = l.IndexOf('=');
			if (eq <= 0 || l.StartsWith("//"))
				continue;
			texts[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Replace("\\n", "\n");
		}
		return texts;
	}

	public static bool Has(string key)
	{
		return Texts().ContainsKey(key);
	}

	public static string Get(string key)
	{
		string text;
		return Texts().TryGetValue(key, out text) ? text : key;
	}

	/// <summary>
	/// The text with each argument put in place of its {0}, {1}, ... mark.
	/// </summary>
	public static string GetFormat(string key, params string[] args)
	{
		string text = Get(key);
		for (int i = 0; i < args.Length; i++)
			text = text.Replace("{" + i + "}", args[i]);
		return text;
	}

	/// <summary>
	/// The text on one line: its line breaks become spaces (for titles of texts that are broken
	/// to fit a button).
	/// </summary>
	public static string GetNoBreaks(string key)
	{
		return Get(key).Replace("\n", " ");
	}
}
