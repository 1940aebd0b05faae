/*
 * Holds the settings of one multiplayer game: the local player's name, clan and race, plus the map
 * index, player count, game type, time limit and session and rule options. Copy overwrites this
 * instance field by field from another one.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class MultiplayerGameConfig
{
    public String localPlayerName = String.Empty;
    public uint localPlayerClanId;
    public String localPlayerClanTag = String.Empty;
    public eRace localPlayerRace = eRace.human;
    public int map;
    public int playersCount;
    public eMultiGameType gameType;
    public bool onlyLANSession;
    public bool reservedGame;
    public eMultiTimeLimitType timeLimitType;
    public bool clansOnlyGame;
    public bool hiddenStart;
    public eMultiUseScrolls useScrollsAndPotions;
    public bool armySize2x;

    /// <summary>
    /// Copies all fourteen fields; a field later added to the class is left unchanged by Copy
    /// unless it is added here too.
    /// </summary>
    public virtual void Copy(MultiplayerGameConfig config)
    {
        localPlayerName = config.localPlayerName;
        localPlayerClanId = config.localPlayerClanId;
        localPlayerClanTag = config.localPlayerClanTag;
        localPlayerRace = config.localPlayerRace;
        map = config.map;
        playersCount = config.playersCount;
        gameType = config.gameType;
        onlyLANSession = config.onlyLANSession;
        reservedGame = config.reservedGame;
        timeLimitType = config.timeLimitType;
        clansOnlyGame = config.clansOnlyGame;
        hiddenStart = config.hiddenStart;
        useScrollsAndPotions = config.useScrollsAndPotions;
        armySize2x = config.armySize2x;
    }

}
