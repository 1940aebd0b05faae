using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ChatScreenKeyboard : MUI_ScreenKeyboard
{
    public TextMesh[] chatLines = { };
    public bool inputLineOnly = false;
    public ChatScreenKeyboard switchToKeyboard = null;

    public static bool showInputOnlyKeyboard = false;

    // Used by "all" and "team" keyboards to colour the text differently depending on the channel a message came from.
    public Color textColorTeam = new Color();
    protected bool textColorNormalInitialized = false;
    protected Color textColorNormal = new Color();

    /// <summary>
    /// Clears the display lines so that no text set up in the editor shows before chat arrives.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        for (int i = 0; i < chatLines.Length; i++)
            chatLines[i].text = string.Empty;

        if (inputLineOnly)
        {
            // Always hide chat input line when chat is triggered from a button on screen, don't show the "Chat" button at all.
            errorMissingButtons = false;
        }
    }

    public override void CloseKeyboard()
    {
        // Send any pending chat
        string chatText = TrimEndLineCharacters(inputText.text);
        // The text is filtered before it is sent; in this class SendChat does nothing, so only
        // subclasses actually send.
        if (chatText.Length > 0)
        {
            chatText = MultiplayerSession.FilterBadWordChat(chatText);
            SendChat(chatText);
        }

        // Clear out any partial typed lines, so that the next time the user starts typing again, they get a fresh empty buffer.
        inputText.SetText(string.Empty, 0);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        if (inputLineOnly)
            inputText.SetAllowInputInScreenKeyboard();

        // input can be received via the physical keyboard, or via direct clicking on the onscreen keyboard for the chat input cases
        if (!inputLineOnly || !TouchScreenKeyboard.isSupported)
            inputText.SetKeyboardInputActive(true);

        // Takes the normal colour from the first line only once, before any team colouring can
        // change it.
        if (chatLines.Length > 0 && textColorNormalInitialized == false)
        {
            textColorNormalInitialized = true;
            textColorNormal = chatLines[0].color;
        }

        FillChatLines();
    }

    public override void OnSwitchInputOnlyChat()
    {
        gameObject.SetActive(false);
        switchToKeyboard.gameObject.SetActive(true);
        showInputOnlyKeyboard = switchToKeyboard.inputLineOnly;
    }

    /// <summary>
    /// Fills from the newest message backwards so the most recent maxLines wrapped lines are kept;
    /// text after the first line break of a message gets a leading space.
    /// </summary>
    public static void PrepareWrappedChatLines(TextMesh textLB, int maxLines, List<string> chatLines, List<bool> chatLinesForTeamOnly, List<string> wrappedLines, List<bool> wrappedLinesForTeamOnly)
    {
        int i;

        wrappedLines.Clear();
        wrappedLinesForTeamOnly.Clear();

        // Preserve the old widget text.
        string tempOldText = textLB.text;

        int msgIndex = chatLines.Count - 1;
        for ( ; msgIndex >= 0 && wrappedLines.Count < maxLines; msgIndex--)
        {

            // Preserve the new string in a property of a widget, so that the wrapping logic can evaluate this
            // in a textwrap algorithm.
            textLB.text = chatLines[msgIndex];
            // The widget rewraps the text when it gets this message, which is why a real widget is
            // borrowed and its text put back afterwards.
            textLB.gameObject.SendMessage("TextChanged");

            string[] linesSplit = textLB.text.Split("\n"[0]);

            for (i = linesSplit.Length - 1; i >= 0 && wrappedLines.Count < maxLines; i--)
            {
                if (i > 0)
                {
                    wrappedLines.Insert(0, " " + linesSplit[i]);
                    wrappedLinesForTeamOnly.Insert(0, chatLinesForTeamOnly[msgIndex]);
                }
                else
                {
                    wrappedLines.Insert(0, linesSplit[i]);
                    wrappedLinesForTeamOnly.Insert(0, chatLinesForTeamOnly[msgIndex]);
                }
            }
        }

        // Revert the old text in the widget.
        textLB.text = tempOldText;
        textLB.gameObject.SendMessage("TextChanged");

    }
    public override void FillChatLines()
    {
        if (chatLines.Length == 0)
        {
            return;
        }

        int i;
        List<string> srcchatLines = GetChatLines();
        List<bool> srcchatLinesForTeamOnly = GetChatLinesForTeamOnly();

        List<string> wrappedLines = new List<string>();
        List<bool> wrappedLinesForTeamOnly = new List<bool>();

        i = 0;

        if (srcchatLines != null)
        {
            PrepareWrappedChatLines(chatLines[0], chatLines.Length, srcchatLines, srcchatLinesForTeamOnly, wrappedLines, wrappedLinesForTeamOnly);

            // Whatever wrapped lines there are fill the top of the display, and the loop below
            // blanks the rest.
            for (; i < wrappedLines.Count && i < chatLines.Length; i++)
            {
                chatLines[i].text = wrappedLines[i];
                chatLines[i].color = (wrappedLinesForTeamOnly[i] == false) ? textColorNormal : textColorTeam;
            }
        }

        for (; i < chatLines.Length; i++)
        {
            chatLines[i].text = string.Empty;
            chatLines[i].color = textColorNormal;
        }
    }
    public override void OnReceivedMultiplayerChat()
    {
        FillChatLines();
    }
    public override void SendChat(string chatText)
    {
        // default: do nothing
    }
    public override List<string> GetChatLines()
    {
        // default: return empty
        return null;
    }
    public override List<bool> GetChatLinesForTeamOnly()
    {
        // default: return empty
        return null;
    }
}
