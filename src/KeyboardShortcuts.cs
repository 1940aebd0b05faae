using UnityEngine;

/// <summary>
/// The keyboard shortcuts the player can rebind (Window_KeyboardCustomization), each with its
/// default key. The bindings are kept in PlayerPrefs ("KbdShortcut_" and the shortcut's name).
/// The Back shortcut's key (Escape by default) is held back while a binding is being edited, so
/// that key can be picked as a binding too. A MUI_Button with a shortcut is clicked by its key.
/// </summary>
public class KeyboardShortcuts
{
	[System.Serializable]
	public class CustomShortcutKey
	{
		public KbdShortcut shortcut;
		public KeyCode key;
		public KeyCode defaultKey;

		public CustomShortcutKey(KbdShortcut s, KeyCode k)
		{
			shortcut = s;
			key = k;
			defaultKey = k;
		}
	}

	const string prefsPrefix = "KbdShortcut_";

	[System.NonSerialized]
	static CustomShortcutKey[] customKeys;

	// the key that works as Back now; None while it is held back
	[System.NonSerialized]
	public static KeyCode backKey = KeyCode.Escape;

	// the frame whose key press was taken (TakeKeyDown, SetCustomShortcutKey)
	[System.NonSerialized]
	static int takenFrame = -1;

	public static CustomShortcutKey[] GetCustomShortcutKeys()
	{
		if (customKeys == null)
		{
			customKeys = new CustomShortcutKey[] {
				new CustomShortcutKey(KbdShortcut.Back, KeyCode.Escape),
				new CustomShortcutKey(KbdShortcut.EndTurn, KeyCode.Space),
				new CustomShortcutKey(KbdShortcut.UndoMove, KeyCode.Backspace),
				new CustomShortcutKey(KbdShortcut.RestartTurn, KeyCode.R),
				new CustomShortcutKey(KbdShortcut.ScrollsAndPotions, KeyCode.S),
				new CustomShortcutKey(KbdShortcut.RotateCompass, KeyCode.C),
				new CustomShortcutKey(KbdShortcut.MissionsMap, KeyCode.M),
				new CustomShortcutKey(KbdShortcut.SkirmishMap, KeyCode.K),
				new CustomShortcutKey(KbdShortcut.AlchemistsGuild, KeyCode.A),
				new CustomShortcutKey(KbdShortcut.MagesGuild, KeyCode.G),
				new CustomShortcutKey(KbdShortcut.ShowMultiplayerChat, KeyCode.Return),
			};
			foreach (CustomShortcutKey c in customKeys)
				if (PlayerPrefs.HasKey(prefsPrefix + c.shortcut))
					c.key = (KeyCode)PlayerPrefs.GetInt(prefsPrefix + c.shortcut);
			UpdateBackShortcut();
		}
		return customKeys;
	}

	static CustomShortcutKey Find(KbdShortcut shortcut)
	{
		foreach (CustomShortcutKey c in GetCustomShortcutKeys())
			if (c.shortcut == shortcut)
				return c;
		return null;
	}

	public static void SetCustomShortcutKey(KbdShortcut shortcut, KeyCode key)
	{
		CustomShortcutKey c = Find(shortcut);
		if (c != null)
			c.key = key;
		takenFrame = Time.frameCount;
	}

	public static string GetKeyName(KbdShortcut shortcut)
	{
		CustomShortcutKey c = Find(shortcut);
		return c == null || c.key == KeyCode.None ? "-" : c.key.ToString();
	}

	public static void ResetCustomShortcuts()
	{
		foreach (CustomShortcutKey c in GetCustomShortcutKeys())
			c.key = c.defaultKey;
		UpdateBackShortcut();
	}

	public static void SaveCustomChanges()
	{
		foreach (CustomShortcutKey c in GetCustomShortcutKeys())
			PlayerPrefs.SetInt(prefsPrefix + c.shortcut, (int)c.key);
	}

	public static void UpdateBackShortcut()
	{
		backKey = Find(KbdShortcut.Back).key;
	}

	// Answers whether the key of shortcut went down this frame, and takes that press: a press does
	// one thing (one button, or the binding it was picked as). None while a text input takes the
	// typing; Back through backKey; End turn only with the enableHotkeyEndturn option on.
	public static bool TakeKeyDown(KbdShortcut shortcut)
	{
		if (takenFrame == Time.frameCount || MUI_InputText.IsTyping() || (shortcut == KbdShortcut.EndTurn && !MUI_data.Get(eCheck.enableHotkeyEndturn)))
			return false;
		if (!Input.GetKeyDown(shortcut == KbdShortcut.Back ? backKey : Find(shortcut).key))
			return false;
		takenFrame = Time.frameCount;
		return true;
	}

	public static void BlockBackShortcut()
	{
		backKey = KeyCode.None;
	}
}
