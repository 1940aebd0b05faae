using UnityEngine;

/// <summary>
/// A button of the interface. A click through MUI_Input (press and release on its collider) calls
/// its function on its target by SendMessage, with its parameter when it has one, then closes
/// objectToHide and opens objectToShow. The key of its shortcut (KeyboardShortcuts) clicks it the
/// same way. A disabled button takes no clicks.
/// </summary>
[System.Serializable]
public class MUI_Button : MonoBehaviour
{
	public GameObject target;					// receiver of the function; this object when not set
	public string function = string.Empty;		// method called on a click; none when empty
	public bool useParam = false;				// the function is called with param
	public int param = 0;
	public GameObject objectToHide;				// closed on a click, e.g. the window of a close button
	public GameObject objectToShow;				// opened on a click
	public bool isEnabled = true;
	public KbdShortcut shortcut = KbdShortcut.None;	// the keyboard shortcut that clicks it; none when None

	public virtual void Update()
	{
		if (shortcut != KbdShortcut.None && KeyboardShortcuts.TakeKeyDown(shortcut))
			SendMessage("MUI_Click", SendMessageOptions.DontRequireReceiver);
	}

	public virtual void MUI_Click()
	{
		if (!isEnabled)
			return;
		if (function != string.Empty)
		{
			GameObject go = target ? target : gameObject;
			if (useParam)
				go.SendMessage(function, param);
			else
				go.SendMessage(function);
		}
		if (objectToHide)
			objectToHide.SetActive(false);
		if (objectToShow)
			objectToShow.SetActive(true);
	}

	public virtual void MUI_SetFunction(string f)
	{
		function = f;
	}

	public virtual void MUI_SetParam(int p)
	{
		param = p;
		useParam = true;
	}

	public virtual void SetEnabled(bool e)
	{
		isEnabled = e;
	}

	public virtual void Enable()
	{
		SetEnabled(true);
	}

	public virtual void Disable()
	{
		SetEnabled(false);
	}

	/// <summary>
	/// Answers whether the button is held down now.
	/// </summary>
	public virtual void IsDown(BoolRef r)
	{
		r.val = isEnabled && MUI_Input.MUIObject == gameObject;
	}

	public virtual void SetObjectToShow(GameObject go)
	{
		objectToShow = go;
	}

	public virtual void StartBlinkTime(float time)
	{
		if (renderer)
			StartCoroutine(MUI_Text.Blink(renderer, time));
	}
}
