using UnityEngine;

/// <summary>
/// The player's settings: the options (eCheck) and the slider values (eSlider), kept in
/// PlayerPrefs under "MUI_check_" or "MUI_slider_" and the name. Until set, the options shown on
/// screen are on (interface labels, effects, bodies, water, far fog, colour setup) and the others
/// off; the volumes are full and the colour sliders at 0.
/// </summary>
public class MUI_data
{
	[System.NonSerialized]
	public static float scale = 1;			// size of the interface; 1 is the size it is laid out at

	public static bool Get(eCheck c)
	{
		string key = "MUI_check_" + c;
		if (!PlayerPrefs.HasKey(key))
			return IsOnByDefault(c);
		return PlayerPrefs.GetInt(key) != 0;
	}

	public static void Set(eCheck c, bool val)
	{
		// Unchanged values are not written again; some callers set the same value every frame.
		if (Get(c) != val)
			PlayerPrefs.SetInt("MUI_check_" + c, val ? 1 : 0);
	}

	public static void Set(int c, bool val)
	{
		Set((eCheck)c, val);
	}

	public static float GetFloat(eSlider s)
	{
		string key = "MUI_slider_" + s;
		if (!PlayerPrefs.HasKey(key))
			return s == eSlider.soundVolume || s == eSlider.SFX || s == eSlider.Sound ? 1 : 0;
		return PlayerPrefs.GetFloat(key);
	}

	public static void SetFloat(eSlider s, float val)
	{
		if (GetFloat(s) != val)
			PlayerPrefs.SetFloat("MUI_slider_" + s, val);
	}

	private static bool IsOnByDefault(eCheck c)
	{
		switch (c)
		{
			case eCheck.UI:
			case eCheck.isEffects:
			case eCheck.bodies:
			case eCheck.ShowBodies:
			case eCheck.labels:
			case eCheck.waterTable:
			case eCheck.fogFar:
			case eCheck.ColorSetup:
				return true;
		}
		return false;
	}
}

/// <summary>
/// The options of MUI_data.
/// </summary>
public enum eCheck
{
	UI,						// labels of the mission pins
	isEffects,				// ambient effect sounds
	bodies,					// bodies stay after death
	ShowBodies,
	labels,					// labels over the base's buildings
	waterTable,
	fogFar,					// far terrain materials
	ColorSetup,				// colour grading of the map
	ColorSetupHighRes,		// render the map at a lower resolution on high-dpi screens
	lowQuality,
	lowDetailSoldiers,
	simpleSoldiers,
	magic_debug,
	ShowHiddenEnemies,
	enableHotkeyEndturn,	// the End turn key works, and ending the turn asks to confirm
	cameraZoomOn,
	cameraZoom,				// set by CameraMove from the zoom
	cameraZoomOff			// set by CameraMove from the zoom
}

/// <summary>
/// The slider values of MUI_data, 0 to 1.
/// </summary>
public enum eSlider
{
	soundVolume,			// ambient and interface sounds
	SFX,					// effect sounds
	Sound,					// voices
	slider1,				// team colours (UI_ColorConfig)
	slider2,
	slider3
}
