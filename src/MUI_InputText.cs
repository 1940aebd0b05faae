using UnityEngine;

/// <summary>
/// A line of text the player types. While its keyboard input is active it takes the typed
/// characters (Input.inputString) at its cursor, Backspace removes the one before the cursor, and
/// Return closes its screen keyboard (sends a chat line) or, without one, ends the input. A click
/// makes it the active input, unless it sits in a screen keyboard that did not allow it. Its text
/// is shown in its TextMesh.
/// </summary>
[System.Serializable]
public class MUI_InputText : MonoBehaviour
{
	public TextMesh textMesh;				// shows the text; this object's TextMesh when not set
	public int maxLength = 0;				// most characters it takes; 0 for no limit

	[System.NonSerialized]
	public MUI_ScreenKeyboard keyboard;		// the screen keyboard it belongs to, set by the keyboard

	[System.NonSerialized]
	static MUI_InputText activeInput;		// only one input takes the typed text

	private string value = string.Empty;
	private int cursor;
	private bool keyboardInputActive;
	private bool allowInputInScreenKeyboard;

	public string text
	{
		get { return value; }
		set
		{
			this.value = value == null ? string.Empty : value;
			cursor = this.value.Length;
			Show();
		}
	}

	public virtual void SetText(string t, int cursorPos)
	{
		text = t;
		cursor = Mathf.Clamp(cursorPos, 0, value.Length);
	}

	public virtual void SetAllowInputInScreenKeyboard()
	{
		allowInputInScreenKeyboard = true;
	}

	// Answers whether an input takes the typed keys now.
	public static bool IsTyping()
	{
		return activeInput;
	}

	public virtual void SetKeyboardInputActive(bool active)
	{
		if (active && activeInput && activeInput != this)
			activeInput.keyboardInputActive = false;
		keyboardInputActive = active;
		if (active)
			activeInput = this;
		else if (activeInput == this)
			activeInput = null;
	}

	public virtual void MUI_Click()
	{
		if (!keyboard || allowInputInScreenKeyboard)
			SetKeyboardInputActive(true);
	}

	public virtual void OnDisable()
	{
		SetKeyboardInputActive(false);
	}

	public virtual void Update()
	{
		if (!keyboardInputActive)
			return;
		string typed = Input.inputString;
		bool enter = Input.GetKeyDown(KeyCode.Return);
		if (Input.GetKeyDown(KeyCode.Backspace) && typed.IndexOf('\b') < 0)
			typed += "\b";
		foreach (char c in typed)
		{
			if (c == '\b')
			{
				if (cursor > 0)
				{
					value = value.Remove(cursor - 1, 1);
					cursor--;
				}
			}
			else if (c == '\n' || c == '\r')
				enter = true;
			else if (maxLength <= 0 || value.Length < maxLength)
			{
				value = value.Insert(cursor, c.ToString());
				cursor++;
			}
		}
		if (typed.Length > 0)
			Show();
		if (enter)
		{
			if (keyboard && keyboard.gameObject.activeInHierarchy)
				keyboard.CloseKeyboard();
			else
				SetKeyboardInputActive(false);
		}
	}

	private void Show()
	{
		if (!textMesh)
			textMesh = GetComponent(typeof(TextMesh)) as TextMesh;
		if (textMesh)
			textMesh.text = value;
	}
}
