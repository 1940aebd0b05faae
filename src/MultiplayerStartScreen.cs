/*
 * Runs the multiplayer start menu. Each button handler forwards to one MultiplayerSession method.
 * The screen keeps no state besides the session reference, which every handler uses without a null
 * check.
 */
using UnityEngine;

[System.Serializable]
public class MultiplayerStartScreen : MonoBehaviour
{
    public MultiplayerSession session = null;

    public virtual void Start()
    {
    }

    public virtual void OnBack()
    {
        // OnBackFromStartScreen is a coroutine, so this component runs it through StartCoroutine.
        // Unity stops it if this GameObject is deactivated or destroyed before it finishes.
        StartCoroutine(session.OnBackFromStartScreen());
    }

    public virtual void OnQuickPlayGame()
    {
        session.OnQuickPlayGameFromStartScreen();
    }

    public virtual void OnCreateSession()
    {
        session.OnCreateSessionFromStartScreen();
    }

    public virtual void OnJoinSession()
    {
        session.OnJoinSessionFromStartScreen();
    }

    public virtual void OnShowPlayerScore()
    {
        session.OnShowPlayerScoreScreen();
    }

    public virtual void OnShowLeaderboards()
    {
        session.OnShowLeaderboardsScreen();
    }

    public virtual void OnShowTournaments()
    {
        session.OnShowTournamentsScreen();
    }

    public virtual void OnShowSettings()
    {
        session.OnShowSettingsScreen();
    }

    public virtual void OnOpenGlobalChat()
    {
        session.OnOpenGlobalChat();
    }

    public virtual void OnShowGameRulesScreen()
    {
        session.OnShowGameRulesScreen();
    }

    public virtual void OnShowClan()
    {
        session.OnShowClanScreen();
    }

    public virtual void Main()
    {
    }

}
