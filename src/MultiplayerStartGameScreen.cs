/*
 * Runs the multiplayer game-setup screen. It builds one MultiplayerGameConfig from the logged-in
 * account and saved PlayerPrefs, checking each saved choice against the MultiplayerConfig lists
 * and falling back to a default. Each enable then reapplies mode rules. Quick start forces
 * reserved and clan-only off and disables their arrows. Creating a session enables the arrows, but
 * leaves clan-only available only for non-AI game types when the player has a clan. Each OnScroll
 * handler steps or toggles one option and refreshes the labels through UpdateItemsFromGameConfig.
 * OnStartGame writes the choices back to PlayerPrefs before passing the config to the session. The
 * static GetSessionInfoLine formats any config as summary text.
 */
using UnityEngine;

[System.Serializable]
public class MultiplayerStartGameScreen : MonoBehaviour
{
    public MultiplayerSession session = null;
    public GameObject playersCntPrev;
    public GameObject playersCntNext;
    public TextMesh playersCntValue;
    public GameObject gameTypePrev;
    public GameObject gameTypeNext;
    public TextMesh gameTypeValue;
    public GameObject mapPrev;
    public GameObject mapNext;
    public TextMesh mapValue;
    public GameObject timeLimitPrev;
    public GameObject timeLimitNext;
    public TextMesh timeLimitValue;
    public GameObject clanOnlyPrev;
    public GameObject clanOnlyNext;
    public TextMesh clanOnlyValue;
    public GameObject reservedGamePrev;
    public GameObject reservedGameNext;
    public TextMesh reservedGameValue;
    public GameObject hiddenStartPrev;
    public GameObject hiddenStartNext;
    public TextMesh hiddenStartValue;
    public GameObject useScrollsAndPotionsPrev;
    public GameObject useScrollsAndPotionsNext;
    public TextMesh useScrollsAndPotionsValue;
    public GameObject armySize2xPrev;
    public GameObject armySize2xNext;
    public TextMesh armySize2xValue;
    public TextMesh startButtonText;
    /// <summary>
    /// Created by the first InitGameConfig call and then kept, so choices survive disabling and
    /// re-enabling. Later calls reset only the mode-dependent flags.
    /// </summary>
    protected MultiplayerGameConfig gameConfig = null;

    public virtual void Start()
    {
        // In Unity, OnEnable runs before Start, so by now the config normally exists and this call
        // only reapplies the mode flags.
        InitGameConfig();
    }

    public virtual void OnEnable()
    {
        InitGameConfig();
        // session is used without a null check here and in every handler, so it must be assigned.
        if (session.IsCurrQuickStartGameMode())
        {
            startButtonText.text = Trl.Get("tNetStartGame");
            reservedGamePrev.SendMessage("Disable");
            reservedGameNext.SendMessage("Disable");
            // Quick start cannot be reserved or clan-only, so both flags are forced off along with
            // disabling their arrows.
            gameConfig.reservedGame = false;
            clanOnlyPrev.SendMessage("Disable");
            clanOnlyNext.SendMessage("Disable");
            gameConfig.clansOnlyGame = false;
        }
        else
        {
            startButtonText.text = Trl.Get("tNetCreateSession");
            reservedGamePrev.SendMessage("Enable");
            reservedGameNext.SendMessage("Enable");
            clanOnlyPrev.SendMessage("Enable");
            clanOnlyNext.SendMessage("Enable");
            gameConfig.onlyLANSession = false;
            // Clan-only stays available only for a non-AI game type and a non-zero clan id.
            // Otherwise it is forced off, so a value loaded from PlayerPrefs cannot carry over.
            if (MultiplayerConfig.IsPlayerAgainstAIGameType(gameConfig.gameType) == false && CloudSave_UserSession.logged_clan_id != 0)
            {
                clanOnlyPrev.SendMessage("Enable");
                clanOnlyNext.SendMessage("Enable");
            }
            else
            {
                clanOnlyPrev.SendMessage("Disable");
                clanOnlyNext.SendMessage("Disable");
                gameConfig.clansOnlyGame = false;
            }
        }
        // Labels are refreshed after the flags are forced, so they show the values that
        // OnStartGame will use.
        UpdateItemsFromGameConfig();
    }

    public virtual void Update()
    {
    }

    public virtual void InitGameConfig()
    {
        int gtIdx = 0;
        int playersCntIdx = 0;
        int timeLmtIdx = 0;
        // For an existing config nothing is reread from PlayerPrefs; only the flags that depend on
        // quick-start mode are reset.
        if (gameConfig != null)
        {
            if (session.IsCurrQuickStartGameMode() == false)
                gameConfig.onlyLANSession = false;
            if (session.IsCurrQuickStartGameMode())
            {
                gameConfig.reservedGame = false;
                gameConfig.clansOnlyGame = false;
            }
        }
        else
        {
            gameConfig = new MultiplayerGameConfig();
            if (CloudSave_UserSession.logged_player_name.Length > 0)
                gameConfig.localPlayerName = CloudSave_UserSession.logged_player_name;
            else
                gameConfig.localPlayerName = Trl.Get("tNetDefaultPlayerName");
            gameConfig.localPlayerClanId = CloudSave_UserSession.logged_clan_id;
            gameConfig.localPlayerClanTag = CloudSave_UserSession.logged_clan_tag;
            gameConfig.localPlayerRace = (eRace)Player.currentRace;
            if (PlayerPrefs.HasKey("NetConfig_GameType"))
            {
                // The saved int is cast and looked up in gameTypes. If it is not found, the loop
                // leaves gtIdx equal to the length and the type falls back to CTF.
                gameConfig.gameType = (eMultiGameType)PlayerPrefs.GetInt("NetConfig_GameType");
                gtIdx = 0;
                for (gtIdx = 0; gtIdx < MultiplayerConfig.gameTypes.Length; ++gtIdx)
                {
                    if (gameConfig.gameType == MultiplayerConfig.gameTypes[gtIdx])
                        break;
                }
                if (gtIdx >= MultiplayerConfig.gameTypes.Length)
                    gameConfig.gameType = eMultiGameType.CTF;
            }
            else
            {
                gameConfig.gameType = eMultiGameType.CTF;
            }
            if (PlayerPrefs.HasKey("NetConfig_Map"))
                gameConfig.map = PlayerPrefs.GetInt("NetConfig_Map");
            else
                gameConfig.map = 0;
            // Keeps the saved map valid for the chosen type. For example, a saved 5 with three
            // maps becomes 2, and a negative value becomes 0.
            gameConfig.map = Mathf.Clamp(gameConfig.map, 0, MultiplayerConfig.GetMaps(gameConfig.gameType).Length - 1);
            if (PlayerPrefs.HasKey("NetConfig_PlayersCount"))
            {
                // The saved count must appear in the chosen type's player counts; otherwise it
                // falls back to 2.
                gameConfig.playersCount = PlayerPrefs.GetInt("NetConfig_PlayersCount");
                playersCntIdx = 0;
                for (playersCntIdx = 0; playersCntIdx < MultiplayerConfig.GetPlayersCount(gameConfig.gameType).Length; ++playersCntIdx)
                {
                    if (gameConfig.playersCount == MultiplayerConfig.GetPlayersCount(gameConfig.gameType)[playersCntIdx])
                        break;
                }
                if (playersCntIdx >= MultiplayerConfig.GetPlayersCount(gameConfig.gameType).Length)
                    gameConfig.playersCount = 2;
            }
            else
            {
                gameConfig.playersCount = 2;
            }
            if (PlayerPrefs.HasKey("NetConfig_TimeLimit"))
            {
                // Same lookup for the time limit, falling back to defaultTimeLimit when the saved
                // value is unlisted or missing.
                gameConfig.timeLimitType = (eMultiTimeLimitType)PlayerPrefs.GetInt("NetConfig_TimeLimit");
                timeLmtIdx = 0;
                for (timeLmtIdx = 0; timeLmtIdx < MultiplayerConfig.timeLimits.Length; ++timeLmtIdx)
                {
                    if (gameConfig.timeLimitType == MultiplayerConfig.timeLimits[timeLmtIdx])
                        break;
                }
                if (timeLmtIdx >= MultiplayerConfig.timeLimits.Length)
                    gameConfig.timeLimitType = MultiplayerConfig.defaultTimeLimit;
            }
            else
            {
                gameConfig.timeLimitType = MultiplayerConfig.defaultTimeLimit;
            }
            gameConfig.onlyLANSession = false;
            // Reserved and clan-only are restored from PlayerPrefs only outside quick-start mode;
            // in quick start both start false.
            if (session.IsCurrQuickStartGameMode() == false && PlayerPrefs.HasKey("NetConfig_ReservedGame"))
                gameConfig.reservedGame = (PlayerPrefs.GetInt("NetConfig_ReservedGame") == 0) ? false : true;
            else
                gameConfig.reservedGame = false;
            if (session.IsCurrQuickStartGameMode() == false && PlayerPrefs.HasKey("NetConfig_ClansOnlyGame"))
                gameConfig.clansOnlyGame = (PlayerPrefs.GetInt("NetConfig_ClansOnlyGame") == 0) ? false : true;
            else
                gameConfig.clansOnlyGame = false;
            if (PlayerPrefs.HasKey("NetConfig_HiddenStart"))
                gameConfig.hiddenStart = (PlayerPrefs.GetInt("NetConfig_HiddenStart") == 0) ? false : true;
            else
                gameConfig.hiddenStart = false;
            // The scrolls setting is cast from the saved int without a range check. A value
            // outside the three named cases gets no label update in UpdateItemsFromGameConfig's
            // switch.
            if (PlayerPrefs.HasKey("NetConfig_UseScrollsAndPotions"))
                gameConfig.useScrollsAndPotions = (eMultiUseScrolls)PlayerPrefs.GetInt("NetConfig_UseScrollsAndPotions");
            else
                gameConfig.useScrollsAndPotions = eMultiUseScrolls.limited;
            if (PlayerPrefs.HasKey("NetConfig_ArmySize2x"))
                gameConfig.armySize2x = (PlayerPrefs.GetInt("NetConfig_ArmySize2x") == 0) ? false : true;
            else
                gameConfig.armySize2x = false;
        }
    }

    /// <summary>
    /// Stores bools as 0 or 1 and enums as their underlying ints, under the keys InitGameConfig
    /// reads when it next builds a fresh config.
    /// </summary>
    public virtual void StoreSelectedConfig()
    {
        if (gameConfig == null)
            return;
        PlayerPrefs.SetInt("NetConfig_PlayersCount", gameConfig.playersCount);
        PlayerPrefs.SetInt("NetConfig_GameType", (int)gameConfig.gameType);
        PlayerPrefs.SetInt("NetConfig_Map", gameConfig.map);
        PlayerPrefs.SetInt("NetConfig_TimeLimit", (int)gameConfig.timeLimitType);
        PlayerPrefs.SetInt("NetConfig_ReservedGame", (!gameConfig.reservedGame) ? (0) : (1));
        PlayerPrefs.SetInt("NetConfig_ClansOnlyGame", (!gameConfig.clansOnlyGame) ? (0) : (1));
        PlayerPrefs.SetInt("NetConfig_HiddenStart", (!gameConfig.hiddenStart) ? (0) : (1));
        PlayerPrefs.SetInt("NetConfig_UseScrollsAndPotions", (int)gameConfig.useScrollsAndPotions);
        PlayerPrefs.SetInt("NetConfig_ArmySize2x", (!gameConfig.armySize2x) ? (0) : (1));
    }

    public virtual void UpdateItemsFromGameConfig()
    {
        // Against the AI the total count is shown. Otherwise it is split into two teams by integer
        // division: 6 passes 3 and 3 to the format, and an odd 5 would pass 2 and 2.
        if (MultiplayerConfig.IsPlayerAgainstAIGameType(gameConfig.gameType))
            playersCntValue.text = gameConfig.playersCount.ToString();
        else
            playersCntValue.text = Trl.GetFormat("tNetPlayerCountFormat", (gameConfig.playersCount / 2).ToString(), (gameConfig.playersCount / 2).ToString());
        // The label key is built from the enum name, so CTF looks up "tNetGameType_CTF".
        gameTypeValue.text = Trl.Get("tNetGameType_" + System.Enum.GetName(typeof(eMultiGameType), gameConfig.gameType));
        // Notifies components on the label's GameObject that its text changed.
        gameTypeValue.gameObject.SendMessage("TextChanged");
        // The map index is clamped again here, so a stale value cannot index past the type's map
        // list.
        mapValue.text = MultiplayerConfig.GetMapName(MultiplayerConfig.GetMaps(gameConfig.gameType)[Mathf.Clamp(gameConfig.map, 0, MultiplayerConfig.GetMaps(gameConfig.gameType).Length - 1)]);
        mapValue.gameObject.SendMessage("TextChanged");
        timeLimitValue.text = Trl.Get("tNetTimeLimit_" + (gameConfig.timeLimitType).ToString());
        timeLimitValue.gameObject.SendMessage("TextChanged");
        reservedGameValue.text = (!gameConfig.reservedGame) ? (Trl.Get("tNo")) : (Trl.Get("tYes"));
        clanOnlyValue.text = (!gameConfig.clansOnlyGame) ? (Trl.Get("tNo")) : (Trl.Get("tYes"));
        hiddenStartValue.text = (!gameConfig.hiddenStart) ? (Trl.Get("tNo")) : (Trl.Get("tYes"));
        switch (gameConfig.useScrollsAndPotions)
        {
            case eMultiUseScrolls.none:
                useScrollsAndPotionsValue.text = Trl.Get("tNetUseScrollsAndPotionsNone");
                break;
            case eMultiUseScrolls.limited:
                useScrollsAndPotionsValue.text = Trl.Get("tNetUseScrollsAndPotionsLimited");
                break;
            case eMultiUseScrolls.unlimited:
                useScrollsAndPotionsValue.text = Trl.Get("tNetUseScrollsAndPotionsUnlimited");
                break;
        }
        armySize2xValue.text = (!gameConfig.armySize2x) ? (Trl.Get("tNo")) : (Trl.Get("tYes"));
    }

    public static string GetSessionInfoLine(int line, MultiplayerGameConfig config, int currPlayersCnt)
    {
        string typeLn = Trl.Get("tNetGameType_" + System.Enum.GetName(typeof(eMultiGameType), config.gameType));
        string playersLn = null;
        if (MultiplayerConfig.IsPlayerAgainstAIGameType(config.gameType))
            playersLn = config.playersCount.ToString();
        else
            playersLn = Trl.GetFormat("tNetPlayerCountFormat", (config.playersCount / 2).ToString(), (config.playersCount / 2).ToString());
        string mapLn = MultiplayerConfig.GetMapName(MultiplayerConfig.GetMaps(config.gameType)[Mathf.Clamp(config.map, 0, MultiplayerConfig.GetMaps(config.gameType).Length - 1)]);
        string currPlayersLn = null;
        string clanOnlyLn = null;
        string reservedGameLn = null;
        string timeLmtLn = null;
        string hidStartLn = null;
        string useScrollsLn = null;
        string armySize2xLn = null;
        if (line == -1)
            return typeLn + " * " + mapLn + " * " + playersLn;
        if (line == 0)
        {
            typeLn = Trl.Get("tNetGameType_" + System.Enum.GetName(typeof(eMultiGameType), config.gameType));
            return typeLn;
        }
        if (line == 1)
        {
            currPlayersLn = Trl.Get("tNetSessionsLabelPlayers_lowercase") + " " + currPlayersCnt + "/" + config.playersCount;
            clanOnlyLn = Trl.Get("tNetClanOnlyGameLabelShort") + " " + ((!config.clansOnlyGame) ? (Trl.Get("tNo_lowercase")) : (Trl.Get("tYes_lowercase")));
            reservedGameLn = Trl.Get("tNetReservedGameLabelShort") + " " + ((!config.reservedGame) ? (Trl.Get("tNo_lowercase")) : (Trl.Get("tYes_lowercase")));
            return mapLn + " * " + playersLn + " * " + currPlayersLn + " * " + clanOnlyLn + " * " + reservedGameLn;
        }
        // The time-limit key is the enum's ToString name plus a "_lowercase" suffix.
        timeLmtLn = Trl.Get("tNetTimeLimitLabelShort") + " " + Trl.Get("tNetTimeLimit_" + (config.timeLimitType).ToString() + "_lowercase");
        hidStartLn = Trl.Get("tNetHiddenStartLabelShort") + " " + ((!config.hiddenStart) ? (Trl.Get("tNo_lowercase")) : (Trl.Get("tYes_lowercase")));
        useScrollsLn = Trl.Get("tNetUseScrollsAndPotionsLabelShort") + " ";
        // A scrolls value outside the three cases leaves only the label text and a trailing space.
        switch (config.useScrollsAndPotions)
        {
            case eMultiUseScrolls.none:
                useScrollsLn += Trl.Get("tNetUseScrollsAndPotionsNone_lowercase");
                break;
            case eMultiUseScrolls.limited:
                useScrollsLn += Trl.Get("tNetUseScrollsAndPotionsLimited_lowercase");
                break;
            case eMultiUseScrolls.unlimited:
                useScrollsLn += Trl.Get("tNetUseScrollsAndPotionsUnlimited_lowercase");
                break;
        }
        armySize2xLn = Trl.Get("tNetArmySize2xLabelShort") + " " + ((!config.armySize2x) ? (Trl.Get("tNo_lowercase")) : (Trl.Get("tYes_lowercase")));
        return armySize2xLn + " * " + timeLmtLn + " * " + hidStartLn + " * " + useScrollsLn;
    }

    /// <summary>
    /// Finds the current count's index and steps by dir with wraparound. With counts {2,4,6}: 4 and
    /// +1 gives 6, and 6 and +1 wraps to 2. If the current count is not listed, the index equals
    /// the length, so +1 wraps to the first entry and -1 lands on the last.
    /// </summary>
    public virtual void OnScrollPlayersCount(int dir)
    {
        int i = 0;
        for (i = 0; i < MultiplayerConfig.GetPlayersCount(gameConfig.gameType).Length; ++i)
        {
            if (gameConfig.playersCount == MultiplayerConfig.GetPlayersCount(gameConfig.gameType)[i])
                break;
        }
        i += dir;
        if (i < 0)
            i = MultiplayerConfig.GetPlayersCount(gameConfig.gameType).Length - 1;
        if (i >= MultiplayerConfig.GetPlayersCount(gameConfig.gameType).Length)
            i = 0;
        gameConfig.playersCount = MultiplayerConfig.GetPlayersCount(gameConfig.gameType)[i];
        UpdateItemsFromGameConfig();
    }

    /// <summary>
    /// Steps the game type with the same wraparound search as the player count.
    /// </summary>
    public virtual void OnScrollGameType(int dir)
    {
        int i = 0;
        for (i = 0; i < MultiplayerConfig.gameTypes.Length; ++i)
        {
            if (gameConfig.gameType == MultiplayerConfig.gameTypes[i])
                break;
        }
        i += dir;
        if (i < 0)
            i = MultiplayerConfig.gameTypes.Length - 1;
        if (i >= MultiplayerConfig.gameTypes.Length)
            i = 0;
        gameConfig.gameType = MultiplayerConfig.gameTypes[i];
        // After the type changes, the player count is kept if the new type lists it. Otherwise it
        // becomes the last smaller entry met before the end of the list, or defaultPlayersCount if
        // there is none. With counts {2,4}, a count of 6 becomes 4 and a count of 1 becomes the
        // default.
        int maxLowerPlayCnt = -1;
        for (i = 0; i < MultiplayerConfig.GetPlayersCount(gameConfig.gameType).Length; ++i)
        {
            if (gameConfig.playersCount == MultiplayerConfig.GetPlayersCount(gameConfig.gameType)[i])
                break;
            if (gameConfig.playersCount > MultiplayerConfig.GetPlayersCount(gameConfig.gameType)[i])
                maxLowerPlayCnt = MultiplayerConfig.GetPlayersCount(gameConfig.gameType)[i];
        }
        if (i >= MultiplayerConfig.GetPlayersCount(gameConfig.gameType).Length)
        {
            if (maxLowerPlayCnt > 0)
                gameConfig.playersCount = maxLowerPlayCnt;
            else
                gameConfig.playersCount = MultiplayerConfig.defaultPlayersCount;
        }
        // Map lists differ by type, so the map index restarts at 0.
        gameConfig.map = 0;
        // OnEnable's rules follow the new type (clan-only is off against the AI), then the items update.
        OnEnable();
    }

    public virtual void OnScrollMap(int dir)
    {
        // The map index is changed inside the condition. Stepping past the last map wraps to 0,
        // and stepping below 0 wraps to the last map.
        if ((gameConfig.map += dir) >= MultiplayerConfig.GetMaps(gameConfig.gameType).Length)
        {
            gameConfig.map = 0;
        }
        else
        {
            if (gameConfig.map < 0)
                gameConfig.map = MultiplayerConfig.GetMaps(gameConfig.gameType).Length - 1;
        }
        UpdateItemsFromGameConfig();
    }

    public virtual void OnScrollTimeLimit(int dir)
    {
        // Steps the time limit through timeLimits with the same wraparound as the player count.
        int i = 0;
        for (i = 0; i < MultiplayerConfig.timeLimits.Length; ++i)
        {
            if (gameConfig.timeLimitType == MultiplayerConfig.timeLimits[i])
                break;
        }
        i += dir;
        if (i < 0)
            i = MultiplayerConfig.timeLimits.Length - 1;
        if (i >= MultiplayerConfig.timeLimits.Length)
            i = 0;
        gameConfig.timeLimitType = MultiplayerConfig.timeLimits[i];
        UpdateItemsFromGameConfig();
    }

    public virtual void OnScrollClanOnly(int dir)
    {
        // The two-state options ignore dir and simply toggle.
        gameConfig.clansOnlyGame = !gameConfig.clansOnlyGame;
        UpdateItemsFromGameConfig();
    }

    public virtual void OnScrollReservedGame(int dir)
    {
        gameConfig.reservedGame = !gameConfig.reservedGame;
        UpdateItemsFromGameConfig();
    }

    public virtual void OnScrollHiddenStart(int dir)
    {
        gameConfig.hiddenStart = !gameConfig.hiddenStart;
        UpdateItemsFromGameConfig();
    }

    public virtual void OnScrollUseScrollsAndPotions(int dir)
    {
        // Steps through the enum's int values. Below zero wraps to unlimited and past unlimited
        // wraps to none.
        int newVal = (int)gameConfig.useScrollsAndPotions + dir;
        if (newVal < 0)
            newVal = (int)eMultiUseScrolls.unlimited;
        else if (newVal > (int)eMultiUseScrolls.unlimited)
            newVal = (int)eMultiUseScrolls.none;
        gameConfig.useScrollsAndPotions = (eMultiUseScrolls)newVal;
        UpdateItemsFromGameConfig();
    }

    public virtual void OnScrollArmySize2x(int dir)
    {
        gameConfig.armySize2x = !gameConfig.armySize2x;
        UpdateItemsFromGameConfig();
    }

    public virtual void OnStartGame()
    {
        // Choices are written to PlayerPrefs first, so a later fresh config restores them.
        StoreSelectedConfig();
        session.StartGame(gameConfig);
    }

    public virtual void OnBack()
    {
        // Navigation away is left entirely to the session.
        session.OnBackFromStartGameScreen();
    }

    public virtual void Main()
    {
    }

}
