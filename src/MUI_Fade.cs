using UnityEngine;

/// <summary>
/// The screen fade: Out darkens the screen over some seconds, In brightens it again. Nothing is
/// drawn here; a fade is its time span, where it ends (dark or not) and its text (shown over the
/// dark screen).
/// </summary>
public class MUI_Fade
{
	[System.NonSerialized]
	public static string text = string.Empty;
	[System.NonSerialized]
	public static bool dark;

	[System.NonSerialized]
	static float startTime;
	[System.NonSerialized]
	static float endTime;

	public static void Out(float time)
	{
		Begin(time, true);
	}

	public static void In(float time)
	{
		Begin(time, false);
	}

	private static void Begin(float time, bool toDark)
	{
		dark = toDark;
		startTime = Time.time;
		endTime = Time.time + time;
	}

	public static bool IsFading()
	{
		return Time.time >= startTime && Time.time < endTime;
	}

	public static void SetText(string t)
	{
		text = t;
	}
}
