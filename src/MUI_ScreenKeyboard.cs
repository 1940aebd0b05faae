using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A keyboard window with a line to type into (inputText) and buttons to close it with. Return in
/// the line, or a button calling CloseKeyboard, accepts the text and closes the window;
/// CancelKeyboard drops the text and closes it. The chat keyboards (ChatScreenKeyboard) send the
/// line instead and fill their chat lines through the hooks below.
/// </summary>
[System.Serializable]
public class MUI_ScreenKeyboard : MonoBehaviour
{
	public MUI_InputText inputText;				// found among the children when not set
	public bool errorMissingButtons = true;		// log an error when the window has no buttons

	public virtual void Awake()
	{
		if (!inputText)
			inputText = GetComponentInChildren(typeof(MUI_InputText)) as MUI_InputText;
	}

	public virtual void Start()
	{
		if (errorMissingButtons && GetComponentsInChildren(typeof(MUI_Button)).Length == 0)
			Debug.LogError("MUI_ScreenKeyboard " + gameObject.name + " has no buttons");
	}

	public virtual void OnEnable()
	{
		if (inputText)
			inputText.keyboard = this;
	}

	public virtual void CloseKeyboard()
	{
		gameObject.SetActive(false);
	}

	public virtual void CancelKeyboard()
	{
		inputText.SetText(string.Empty, 0);
		gameObject.SetActive(false);
	}

	// Hooks of the chat keyboards.
	public virtual void SendChat(string chatText)
	{
	}

	public virtual void OnSwitchInputOnlyChat()
	{
	}

	public virtual void OnReceivedMultiplayerChat()
	{
	}

	public virtual void FillChatLines()
	{
	}

	public virtual List<string> GetChatLines()
	{
		return null;
	}

	public virtual List<bool> GetChatLinesForTeamOnly()
	{
		return null;
	}

	public virtual string TrimEndLineCharacters(string s)
	{
		return s.TrimEnd('\n', '\r');
	}
}
