/*
 * Runs the multiplayer player-name settings screen. On enable it fills the name field, using a
 * rejected entry saved before an info message if there is one and otherwise the logged-in name,
 * and shows the banned-players reset button only when a ban list is present and non-empty.
 * OnChangePlayerName trims the entry and checks it locally for allowed characters, length bounds
 * and the bad-word filter. Only a name that passes all of these is sent to the server, and only
 * one request runs at a time; both callbacks clear that request. Rejections go through
 * ShowInfoPlayerNameMessage, which hands off to the session if there is one; in game it hides this
 * screen behind a message box and shows it again when the box closes.
 */
using UnityEngine;

[System.Serializable]
public class MultiplayerSettingsScreen : MonoBehaviour
{
    public MultiplayerSession session = null;
    public MUI_InputText playerNameInput = null;
    public GameObject resetBannedPlayersButton = null;
    public GameObject ingameBackWindow = null;
    /// <summary>
    /// Holds a rejected entry while an info message is on screen. The next OnEnable puts it back
    /// into the field once and then clears it, so the user edits the entry instead of retyping it.
    /// </summary>
    protected string nameBeforeInfo = string.Empty;
    /// <summary>
    /// The pending rename request. While it is set, OnChangePlayerName ignores new submissions, and
    /// OnDisable cancels it.
    /// </summary>
    protected MultiplayerWWW request = null;

    public virtual void OnEnable()
    {
        if (nameBeforeInfo.Length > 0)
        {
            playerNameInput.text = nameBeforeInfo;
            nameBeforeInfo = string.Empty;
        }
        else
        {
            playerNameInput.text = CloudSave_UserSession.logged_player_name;
        }
        if (resetBannedPlayersButton)
        {
            if (Player.netBannedPlayersIDs != null && Player.netBannedPlayersIDs.Length > 0)
            {
                resetBannedPlayersButton.SetActive(true);
            }
            else
            {
                resetBannedPlayersButton.SetActive(false);
            }
        }
    }

    public virtual void OnDisable()
    {
        if (request)
        {
            // Hiding the screen cancels a pending rename, and that includes the in-game message
            // box hiding it.
            request.CancelRequest();
            request = null;
        }
    }

    public virtual void OnBack()
    {
        if (session)
        {
            // A logged name that is empty or holds either clan-tag marker counts as unset, so the
            // session takes its no-name path instead of going back to the start screen.
            if (CloudSave_UserSession.logged_player_name.Length == 0 || CloudSave_UserSession.logged_player_name.IndexOf(MultiplayerConfig.clanTagMarkBeg) >= 0 || CloudSave_UserSession.logged_player_name.IndexOf(MultiplayerConfig.clanTagMarkEnd) >= 0)
                session.OnBackFromSettingsNoPlayerName();
            else
                session.OnBackToStartScreen();
        }
        else
        {
            gameObject.SetActive(false);
            ingameBackWindow.SetActive(true);
        }
    }

    public virtual void ShowInfoPlayerNameMessage(string msg)
    {
        if (session)
        {
            session.ShowInfoPlayerNameMessage(msg);
        }
        else
        {
            gameObject.SetActive(false);
            // Without a session this screen is the in-game one. Its GameObject is deactivated
            // while the box is open, and reactivating it on close runs OnEnable, which restores
            // nameBeforeInfo.
            MessageBox.Show(msg, false, new BoolCallable(OnCloseIngameInfoPlayerNameMessage));
        }
    }

    public virtual void OnCloseIngameInfoPlayerNameMessage(bool ret)
    {
        gameObject.SetActive(true);
    }

    public virtual void OnChangePlayerName()
    {
        if (request) return;
        playerNameInput.text = playerNameInput.text.Trim();
        // A non-empty name equal to the current one skips the server and just goes back. An empty
        // name falls through to the checks below.
        if (playerNameInput.text.Length > 0 && playerNameInput.text == CloudSave_UserSession.logged_player_name)
        {
            OnBack();
        }
        else
        {
            // The checks run in order and only the first failure is reported. Each one saves the
            // entry so it reappears after the message.
            string invalidLetters = CheckValidNameLetters(playerNameInput.text);
            if (invalidLetters.Length > 0)
            {
                nameBeforeInfo = playerNameInput.text;
                ShowInfoPlayerNameMessage(Trl.Get("tNetInvalidCharacterInPlayerNameMessage") + " " + invalidLetters);
            }
            else if (playerNameInput.text.Length < MultiplayerConfig.minNameLength)
            {
                nameBeforeInfo = playerNameInput.text;
                ShowInfoPlayerNameMessage(Trl.GetFormat("tNetTooShortPlayerNameMessageFormat", MultiplayerConfig.minNameLength.ToString()));
            }
            else if (playerNameInput.text.Length > MultiplayerConfig.maxNameLength)
            {
                nameBeforeInfo = playerNameInput.text;
                ShowInfoPlayerNameMessage(Trl.GetFormat("tNetTooLongPlayerNameMessageFormat", MultiplayerConfig.maxNameLength.ToString()));
            }
            else if (!MultiplayerSession.FilterBadWordPlayerName(playerNameInput.text))
            {
                nameBeforeInfo = playerNameInput.text;
                ShowInfoPlayerNameMessage(Trl.Get("tNetInaapropriatePlayerNameMessage"));
            }
            else
            {
                // The request is stored at once, so the guard at the top ignores repeated presses
                // until a callback clears it.
                request = MultiplayerWWW.ChangePlayerName(playerNameInput.text, CallbackChangePlayerName, CallbackChangePlayerNameError);
            }
        }
    }

    public virtual void CallbackChangePlayerName(bool changed)
    {
        request = null;
        if (changed)
        {
            OnBack();
        }
        else
        {
            // A false result means the server refused the name, which is reported as already in
            // use.
            nameBeforeInfo = playerNameInput.text;
            ShowInfoPlayerNameMessage(Trl.Get("tNetPlayerNameAlreadyUsed"));
        }
    }

    public virtual void CallbackChangePlayerNameError(MultiplayerWWWErrorCode e)
    {
        // On error the request is cleared so the user can submit again; the field keeps its text.
        request = null;
        Debug.Log("CallbackGetScoreLeaderboardError: " + e);
    }

    /// <summary>
    /// Collects every character that is not an ASCII letter, an ASCII digit or in
    /// MultiplayerConfig.allowedCharactersInNames, in input order with repeats kept. An empty
    /// result means the name passes.
    /// </summary>
    public virtual string CheckValidNameLetters(string name)
    {
        int i = 0;
        string invalidCh = string.Empty;
        for (i = 0; i < name.Length; ++i)
        {
            if ((name[i] >= 'a' && name[i] <= 'z') || (name[i] >= 'A' && name[i] <= 'Z') || (name[i] >= '0' && name[i] <= '9') || MultiplayerConfig.allowedCharactersInNames.IndexOf(name[i]) >= 0)
            {
            }
            else
            {
                invalidCh = invalidCh + name[i];
            }
        }
        return invalidCh;
    }

    public virtual void OnResetBannedPlayers()
    {
        Player.ClearNetBannedPlayersIDs(true);
        if (resetBannedPlayersButton)
        {
            // The button is hidden straight away, matching the OnEnable rule that shows it only
            // for a non-empty ban list.
            resetBannedPlayersButton.SetActive(false);
        }
    }

    public virtual void Main()
    {
    }

    public MultiplayerSettingsScreen()
    {
        nameBeforeInfo = string.Empty;
    }

}
