/*
 * Lists each custom keyboard shortcut as a text line cloned from a template and lets the user
 * rebind it. A double-click on a line puts it into edit mode. Update then takes the next key
 * pressed (other than the left mouse button) as the new binding. While editing, the back shortcut
 * is blocked. Changes are saved when the window is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Window_KeyboardCustomization : MonoBehaviour
{
	public TextMesh firstLine;
	public TextMesh nextLine;
	public GameObject buttonCloseToSettings;
	public GameObject buttonCloseToIngame;
	protected List<TextMesh> shortcutLines = new List<TextMesh>();
	protected int selectedIndex = -1;
	protected int firstClickIndex = -1;
	protected float firstClickTime;
	[NonSerialized]
	protected static bool openingFromShortcut;

	public static void OnOpeningFromShortcut()
	{
		openingFromShortcut = true;
	}

	public virtual void Start()
	{
		Vector3 pos;
		TextMesh shortcutTextMesh;
		for (int i = 0; i < KeyboardShortcuts.GetCustomShortcutKeys().Length; i++)
		{
			pos = firstLine.transform.position;
			pos.y += (nextLine.transform.position.y - firstLine.transform.position.y) * i;
			shortcutTextMesh = (TextMesh)((GameObject)UnityEngine.Object.Instantiate(
				firstLine.gameObject, 
				pos, 
				firstLine.transform.rotation)).GetComponent(typeof(TextMesh));
			shortcutTextMesh.transform.parent = firstLine.transform.parent;
			shortcutTextMesh.gameObject.SendMessage("MUI_SetParam", i);
			shortcutLines.Add(shortcutTextMesh);
			UpdateLineText(shortcutLines.Count - 1);
		}

		// The templates are hidden once cloned, so only the generated lines show.
		firstLine.gameObject.SetActive(false);
		nextLine.gameObject.SetActive(false);
	}

	public virtual void OnEnable()
	{
		if (openingFromShortcut) 
		{
			buttonCloseToSettings.SetActive(false);
			buttonCloseToIngame.SetActive(true);
		} 
		else
		{
			buttonCloseToSettings.SetActive(true);
			buttonCloseToIngame.SetActive(false);
		}
	}

	public virtual void OnDisable()
	{
		openingFromShortcut = false;
		KeyboardShortcuts.UpdateBackShortcut();
		KeyboardShortcuts.SaveCustomChanges();
	}

	public virtual void Update()
	{
		// selectedIndex is -1 when no line is being edited. Otherwise the first pressed key
		// becomes that shortcut's binding and edit mode ends.
		if (selectedIndex >= 0) 
		{
			KeyCode code = GetPressedKeyCode();
			if (code != KeyCode.None)
			{
				KeyboardShortcuts.SetCustomShortcutKey(KeyboardShortcuts.GetCustomShortcutKeys()[selectedIndex].shortcut, code);
				selectedIndex = -1;
				KeyboardShortcuts.UpdateBackShortcut();
				UpdateAllLines();
			}
		}
	}

	public virtual void UpdateLineText(int idx)
	{
		string strShortcut = "tKbdShortcut_" + Enum.GetName(typeof(KbdShortcut), KeyboardShortcuts.GetCustomShortcutKeys()[idx].shortcut);
		if (idx == selectedIndex)
			shortcutLines[idx].text = Trl.Get("tKeyboardEditingKey") + "  -  " + Trl.Get(strShortcut);
		else
			shortcutLines[idx].text = KeyboardShortcuts.GetKeyName(KeyboardShortcuts.GetCustomShortcutKeys()[idx].shortcut) + "  -  " + Trl.Get(strShortcut);
	}

	public virtual void UpdateAllLines()
	{
		for (int i = 0; i < shortcutLines.Count; i++)
			UpdateLineText(i);
	}

	public virtual void OnClickReset()
	{
		KeyboardShortcuts.ResetCustomShortcuts();
		UpdateAllLines();
	}

	public virtual void OnClickShortcut(int idx)
	{
		if (idx < 0 || idx >= shortcutLines.Count)
			return;

		if (selectedIndex >= 0)
		{
			int lastSelectedIndex = selectedIndex;
			selectedIndex = -1;
			KeyboardShortcuts.UpdateBackShortcut();
			UpdateLineText(lastSelectedIndex);
		}
		else if (firstClickIndex != idx || (Time.time - firstClickTime > 0.5f))
		{
			firstClickIndex = idx;
			firstClickTime = Time.time;
		}
		else 
		{
			if (Time.time - firstClickTime < 0.5f)
			{
				selectedIndex = firstClickIndex;
				KeyboardShortcuts.BlockBackShortcut();
				UpdateLineText(selectedIndex);
			}

			firstClickIndex = -1;
			firstClickTime = 0;
		}
	}

	protected virtual KeyCode GetPressedKeyCode()
	{
		if (!Input.anyKeyDown)
			return KeyCode.None;

		foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
		{
			// Mouse0 is skipped so the click that started editing is not captured as the new key.
			// Among the keys held down, the first in KeyCode enum order wins.
			if (code == KeyCode.Mouse0)
				continue;

			if(Input.GetKeyDown(code))
				return code;
		}

		return KeyCode.None;
	}

	public virtual void Main()
	{
	}
}
