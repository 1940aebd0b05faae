/*
 * Holds the static multiplayer settings: map lists and their translation keys, player counts,
 * time-limit tables, clan text limits and leaderboard tables. It also sets up the HomeNet network
 * layer. StartupInitialize configures NetConfig logging and fills the map-name table, and
 * SetupHomeNetConfig sets the game id, derives the protocol version and reads server addresses
 * from game config. GetMaps may append a test map to both map lists for certain accounts, and
 * GetMapName turns a map id into display text through mapsNames. All members are static, so every
 * caller shares the same arrays.
 */
using System;
using System.Collections.Generic;
using HomeNet;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class MultiplayerConfig : MonoBehaviour
{
    [System.NonSerialized]
    public static eScroll[] disabledScrolls_always;

    [System.NonSerialized]
    public static eScroll[] disabledScrolls_limited_armySize2x;

    [System.NonSerialized]
    public static int totalLeaderboardType;

    [System.NonSerialized]
    public static int minLeaderboardType;

    [System.NonSerialized]
    public static bool showOtherUnitsMove;

    [System.NonSerialized]
    public static bool showOtherTurnMove;

    /// <summary>
    /// Set once GetMaps has appended the test map, so the map is appended at most once per run.
    /// </summary>
    [System.NonSerialized]
    private static bool addedTestLevel;

    [System.NonSerialized]
    public static float sendGamePacketsRatio = 0.1f;

    [System.NonSerialized]
    public static int getMaxSessionsFromMaster = 3;

    [System.NonSerialized]
    public static int[] playersCount_CTF = new int[2]
        {
            2,
            4
        };

    /// <summary>
    /// Both player-count arrays have two entries; GetPlayersCount returns the CTF array for CTF and
    /// this array for every other game type.
    /// </summary>
    [System.NonSerialized]
    public static int[] playersCount_Battle = new int[2]
        {
            2,
            4
        };

    [System.NonSerialized]
    public static int defaultPlayersCount = 2;

    [System.NonSerialized]
    public static string[] maps_CTF = new string[5]
        {
            "N_EnaloneCastle",
            "N_Hayton2",
            "N_Dragon0",
            "N_IceHorn",
            "N_Defence"
        };

    [System.NonSerialized]
    public static string[] maps_Battle = new string[5]
        {
            "N_DruidRescue",
            "N_Dragon2",
            "N_WyvernCircle",
            "N_Rauenborn2",
            "N_HumanCamp2"
        };

    /// <summary>
    /// Maps each map id to a translation key; StartupInitialize fills it and GetMapName reads it.
    /// </summary>
    [System.NonSerialized]
    public static Dictionary<string, string> mapsNames = new Dictionary<string, string>();

    [System.NonSerialized]
    public static eMultiGameType[] gameTypes = new eMultiGameType[2]
        {
            eMultiGameType.CTF,
            eMultiGameType.Battle
        };

    [System.NonSerialized]
    public static eMultiGameType defaultGameType = eMultiGameType.CTF;

    [System.NonSerialized]
    public static eMultiTimeLimitType[] timeLimits = new eMultiTimeLimitType[3]
        {
            eMultiTimeLimitType.fast,
            eMultiTimeLimitType.normal,
            eMultiTimeLimitType.slow
        };

    [System.NonSerialized]
    public static eMultiTimeLimitType defaultTimeLimit = eMultiTimeLimitType.normal;

    [System.NonSerialized]
    public static int maxBannedPlayersSendToMaster = 20;

    [System.NonSerialized]
    public static eScroll[] disabledScrolls_limited = new eScroll[11]
        {
            eScroll.reg_5,
            eScroll.reg_10,
            eScroll.reg_20,
            eScroll.poison_90,
            eScroll.haste_x,
            eScroll.healing_200,
            eScroll.weaponDamage100,
            eScroll.mindControl,
            eScroll.rage,
            eScroll.golem_stone,
            eScroll.golem_lava
        };

    [System.NonSerialized]
    public static int vehiclesLimit_normal = 3;

    [System.NonSerialized]
    public static int vehiclesLimit_armySize2x = 5;

    [System.NonSerialized]
    public static int maxLeaderboardType = 2;

    /// <summary>
    /// Score types 1 to 4 map back to human, elf, greenskin and dwarf in leaderboardScoreType2Race,
    /// and the two -1 entries here have no counterpart there.
    /// </summary>
    [System.NonSerialized]
    public static int[] race2LeaderboardScoreType = new int[6]
        {
            1,
            3,
            2,
            4,
            -1,
            -1
        };

    [System.NonSerialized]
    public static eRace[] leaderboardScoreType2Race = new eRace[5]
        {
            eRace.num,
            eRace.human,
            eRace.elf,
            eRace.greenskin,
            eRace.dwarf
        };

    [System.NonSerialized]
    public static String allowedCharactersInNames = " !@#$%^&*|_-=<>,.\"'?`~/\\";

    [System.NonSerialized]
    public static int minNameLength = 4;

    [System.NonSerialized]
    public static int maxNameLength = 15;

    [System.NonSerialized]
    public static int clanTagLengthMin = 2;

    [System.NonSerialized]
    public static int clanTagLengthMax = 8;

    [System.NonSerialized]
    public static int clanNameLengthMin = 5;

    [System.NonSerialized]
    public static int clanNameLengthMax = 25;

    /// <summary>
    /// The brackets that ClanTag and AddClanToName place around a tag.
    /// </summary>
    [System.NonSerialized]
    public static String clanTagMarkBeg = "[";

    [System.NonSerialized]
    public static String clanTagMarkEnd = "]";

    [System.NonSerialized]
    public static int clanWWWLengthMax = 100;

    /// <summary>
    /// Letters and digits only, so CheckClanTag rejects any other character, including a space.
    /// </summary>
    [System.NonSerialized]
    public static String allowedClanTagCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    /// <summary>
    /// Each time table has three entries, as many as timeLimits, and the _armySize2x tables hold
    /// larger values at every position.
    /// </summary>
    [System.NonSerialized]
    public static float[] timeLimitFirstRoundTime = new float[3]
        {
            140f,
            160f,
            200f
        };

    [System.NonSerialized]
    public static float[] timeLimitFirstRoundTime_armySize2x = new float[3]
        {
            220f,
            240f,
            290f
        };

    [System.NonSerialized]
    public static float[] timeLimitRoundTime = new float[3]
        {
            15f,
            25f,
            35f
        };

    [System.NonSerialized]
    public static float[] timeLimitRoundTime_armySize2x = new float[3]
        {
            25f,
            35f,
            50f
        };

    [System.NonSerialized]
    public static float[] timeLimitRoundTimePerUnit = new float[3]
        {
            12f,
            15f,
            20f
        };

    [System.NonSerialized]
    public static float timeLimitPlayerPaused = 7f;

    [System.NonSerialized]
    public static float timeLimitBlink = 10f;

    [System.NonSerialized]
    public static int firstRoundMinMoveRange = 3;

    /// <summary>
    /// Must run only once, because Dictionary.Add throws on a key that is already present, so a
    /// second call fails at N_Test. Every map in maps_CTF and maps_Battle, plus the test map, gets
    /// a translation key here.
    /// </summary>
    public static void StartupInitialize()
    {
        NetConfig.Initialize();
        NetConfig.debugLevel = DebugLevel.OFF;
        NetConfig.debugInternalLog = true;
        NetConfig.outputToDefaultLog = true;
        mapsNames.Add("N_Test", "Test");
        mapsNames.Add("N_EnaloneCastle", "tM_EnaloneCastle");
        mapsNames.Add("N_Hayton2", "tM_Hayton2");
        mapsNames.Add("N_Dragon0", "tM_Dragon0");
        mapsNames.Add("N_IceHorn", "tM_IceHorn");
        mapsNames.Add("N_Defence", "tM_Defence");
        mapsNames.Add("N_DruidRescue", "tM_DruidRescue");
        mapsNames.Add("N_Dragon2", "tM_Dragon2");
        mapsNames.Add("N_WyvernCircle", "tM_WyvernCircle");
        mapsNames.Add("N_Rauenborn2", "tM_Rauenborn2");
        mapsNames.Add("N_HumanCamp2", "tM_HumanCamp2");
    }

    public static void SetupHomeNetProtocolVersion()
    {
        short gameProtocolVersion = GameConfig.GetVersionNumberShort(GameConfig.GetApplicationVersion());
        // For low-fairness players the online version is made to differ from that of other players
        // on the same application version. Bit 16384 is set if it is clear (e.g. 5 becomes 16389);
        // if it is already set, the version is raised by one (e.g. 16389 becomes 16390).
        if (Player.IsLowLevelMultiplayerFairnessRating())
        {
            if ((gameProtocolVersion & 16384) != 0)
                NetConfig.gameProtocolVersion = (short)(gameProtocolVersion + 1);
            else
                NetConfig.gameProtocolVersion = (short)(gameProtocolVersion | 16384);
        }
        else
            NetConfig.gameProtocolVersion = gameProtocolVersion;
        // The LAN version is the plain application version, whatever the fairness rating.
        NetConfig.gameProtocolVersionOnLAN = gameProtocolVersion;
    }

    public static void SetupHomeNetConfig()
    {
        NetConfig.gameID = CloudSave_Game.gameID;
        MultiplayerConfig.SetupHomeNetProtocolVersion();
        // Each MultiplayerServer value holds four parts separated by ';': the master IP-reply,
        // sessions and forwarding addresses as host:port, then the chat part as
        // host:port,name,port,name and so on. One value is picked at random; with any other number
        // of parts, the addresses are left as they are.
        String[] multiplayerServers = GameConfig.GetConfigValues("MultiplayerServer");
        if (multiplayerServers.Length > 0)
        {
            // Indexing the one-character string yields the char ';' used as the separator.
            multiplayerServers = multiplayerServers[UnityEngine.Random.Range(0, multiplayerServers.Length)].Split((";")[0]);
            if (multiplayerServers.Length == 4)
            {
                NetAddress.GetIPPortFromString(multiplayerServers[0], ref NetConfig.masterIPReplyHost, ref NetConfig.masterIPReplyPort);
                NetAddress.GetIPPortFromString(multiplayerServers[1], ref NetConfig.masterSessionsHost, ref NetConfig.masterSessionsPort);
                NetAddress.GetIPPortFromString(multiplayerServers[2], ref NetConfig.masterForwardingHost, ref NetConfig.masterForwardingPort);
                // The chat part splits at ':' into a host and a room list; a chat part with any
                // other number of ':' gives more or fewer than two pieces, and the chat settings
                // are skipped.
                String[] chatParts = multiplayerServers[3].Split((":")[0]);
                if (chatParts.Length == 2)
                {
                    NetConfig.chatHost = chatParts[0];
                    String[] roomParts = chatParts[1].Split((",")[0]);
                    // Rooms come as port,name pairs, so each array holds half the item count; with
                    // an odd count the last unpaired item is dropped, e.g. 5 items give 2 rooms.
                    NetConfig.chatRoomPorts = new int[roomParts.Length / 2];
                    NetConfig.chatRoomNames = new String[roomParts.Length / 2];
                    for (int i = 0; i + 1 < roomParts.Length; i+=2)
                    {
                        // TryParse writes 0 on failure, so a port that fails to parse is stored as
                        // 0.
                        int.TryParse(roomParts[i], out NetConfig.chatRoomPorts[i / 2]);
                        NetConfig.chatRoomNames[i / 2] = roomParts[i + 1];
                    }
                }
            }
        }
        // These network defaults are set whether or not a usable server entry was found.
        NetConfig.useForwardingServer = true;
        NetConfig.defaultLanDiscoveryTimeoutMs = 5000;
        NetConfig.defaultSessionGamePort = 19638;
        NetConfig.resendReliableRTTRatio = 3f;
        NetConfig.resendReliableMinDelayMs = 200;
        NetConfig.sendPingIntervalMs = 2000;
    }

    /// <summary>
    /// This method and IsPlayerAgainstAIGameType both return false for any game type.
    /// </summary>
    public static bool IsPlayersInOneTeamGameType(eMultiGameType gameType)
    {
        return false;
    }

    public static bool IsPlayerAgainstAIGameType(eMultiGameType gameType)
    {
        return false;
    }

    public static int[] GetPlayersCount(eMultiGameType gameType)
    {
        if (gameType == eMultiGameType.CTF)
            return MultiplayerConfig.playersCount_CTF;
        return MultiplayerConfig.playersCount_Battle;
    }

    /// <summary>
    /// True only for a logged-in session whose account id is one of four fixed values.
    /// </summary>
    public static bool IsTestLevelCloudAccount()
    {
        if (CloudSave_UserSession.IsLoggedIn() && (CloudSave_UserSession.logged_account_id == 1u || CloudSave_UserSession.logged_account_id == 4u || CloudSave_UserSession.logged_account_id == 1357u || CloudSave_UserSession.logged_account_id == 523220u))
            return true;
        return false;
    }
    
    /// <summary>
    /// The first call from such an account copies both map arrays into arrays one longer, with
    /// N_Test last. The flag is never cleared, so later calls return the enlarged arrays for any
    /// account.
    /// </summary>
    public static String[] GetMaps(eMultiGameType gameType)
    {
        if (!MultiplayerConfig.addedTestLevel && MultiplayerConfig.IsTestLevelCloudAccount())
        {
            MultiplayerConfig.addedTestLevel = true;
            String[] oldMaps = MultiplayerConfig.maps_CTF;
            MultiplayerConfig.maps_CTF = new String[oldMaps.Length + 1];
            int i;
            for (i = 0; i < oldMaps.Length; ++i)
                MultiplayerConfig.maps_CTF[i] = oldMaps[i];
            MultiplayerConfig.maps_CTF[i] = "N_Test";

            oldMaps = MultiplayerConfig.maps_Battle;
            MultiplayerConfig.maps_Battle = new String[oldMaps.Length + 1];
            for (i = 0; i < oldMaps.Length; ++i)
                MultiplayerConfig.maps_Battle[i] = oldMaps[i];
            MultiplayerConfig.maps_Battle[i] = "N_Test";
        }
        if (gameType == eMultiGameType.CTF)
            return MultiplayerConfig.maps_CTF;
        return MultiplayerConfig.maps_Battle;
    }

    /// <summary>
    /// Wraps even an empty tag, giving []; for example, ABC gives [ABC].
    /// </summary>
    public static String ClanTag(String tag)
    {
        return ((MultiplayerConfig.clanTagMarkBeg + tag) + MultiplayerConfig.clanTagMarkEnd);
    }

    /// <summary>
    /// Appends the bracketed tag directly after the name with no space, e.g. Bob and ABC give
    /// Bob[ABC]; an empty tag leaves the name unchanged.
    /// </summary>
    public static String AddClanToName(String name, String tag)
    {
        if (tag.Length != 0)
            return (name + (MultiplayerConfig.clanTagMarkBeg + tag + MultiplayerConfig.clanTagMarkEnd));
        return name;
    }

    public static int GetMaxClanMembersCount()
    {
        return GameConfig.GetConfigValueAsInt("MultiplayerMaxClanMembersCount");
    }

    /// <summary>
    /// An unknown id is logged as an error and returned as given, so the caller still has text to
    /// show.
    /// </summary>
    public static String GetMapName(String map)
    {
        String mapName;
        if (MultiplayerConfig.mapsNames.ContainsKey(map))
            mapName = Trl.Get(MultiplayerConfig.mapsNames[map]);
        else
        {
            UnityEngine.Debug.LogError((("map name " + map) + " not found"));
            mapName = map;
        }
        return mapName;
    }

}
