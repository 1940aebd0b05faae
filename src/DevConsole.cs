using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The developer's console: the last lines logged, shown in its text while a console object is in
/// the scene. Only then is it logging, and detailed network logs are written to it.
/// </summary>
[System.Serializable]
public class DevConsole : MonoBehaviour
{
	public TextMesh text;

	const int maxLines = 30;

	[System.NonSerialized]
	private static DevConsole instance;
	[System.NonSerialized]
	private static List<string> lines = new List<string>();

	public virtual void Awake()
	{
		instance = this;
		Print();
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public static bool IsLogging()
	{
		return instance && instance.gameObject.activeInHierarchy;
	}

	public static void Log(string s)
	{
		Debug.Log(s);
		lines.Add(s);
		if (lines.Count > maxLines)
			lines.RemoveAt(0);
		if (instance)
			instance.Print();
	}

	public static void Clear()
	{
		lines.Clear();
		if (instance)
			instance.Print();
	}

	void Print()
	{
		if (text)
			text.text = string.Join("\n", lines.ToArray());
	}
}
