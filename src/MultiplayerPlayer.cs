/*
 * Holds the state of one participant in a networked game: identity and clan, team and party,
 * gameplay setup, ready and pause state, outcome flags and revenge requests.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class MultiplayerPlayer
{
    public int networkNum;
    public String name;
    public uint clanId;
    public String clanTag;
    public uint accountUID;
    public String publicIP;
    public MultiplayerTeam team;
    public int requestChangeTeam;

    public eParty party;
    public PlayerGameplayInfo gameplayInfo;

    public bool isReady;

    public uint initHoldRand;
    public uint holdRand;

    public int startingLevel;

    public bool isPaused;
    public float setPausedTimeUnscaled;
    public bool lostUnits;
    public bool defeat;
    public bool victory;
    public bool draw;
    public bool isDetectedCheating;
    public bool requestingRevenge;
    public bool readyStartRevenge;

    /// <summary>
    /// Strings start empty instead of null, requestChangeTeam starts at -1, and each player gets
    /// its own gameplay info.
    /// </summary>
    public MultiplayerPlayer()
    {
        name = String.Empty;
        clanTag = String.Empty;
        publicIP = String.Empty;
        requestChangeTeam = -1;
        party = eParty.netPlayer1;
        gameplayInfo = new PlayerGameplayInfo();
    }
}
