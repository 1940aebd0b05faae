using UnityEngine;

/// <summary>
/// The size of the screen the interface is laid out on, in pixels.
/// </summary>
public class MUI_Screen
{
	public static int width
	{
		get { return Screen.width; }
	}

	public static int height
	{
		get { return Screen.height; }
	}
}
