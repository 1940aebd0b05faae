/*
 * Maps game parties to relationships and display styles. Each query first checks whether a
 * MultiplayerGame instance exists. Without one, it answers from the fixed single-player parties
 * (player, friend, enemy) and the enemy table. With one, it asks MultiplayerGame about the local
 * player, teams and enmity. Before any material or color lookup, net-player parties are folded
 * into player, friend or enemy by GetNetPlayerPartyForUI, so those lookups index by base parties
 * only. Materials are loaded lazily into a shared static cache on the first GetMaterial call.
 */
#pragma warning disable 109

using System;
using UnityEngine;

[Serializable()]
public class Party : MonoBehaviour
{
    /// <summary>
    /// Static cache filled once by GetMaterial and shared by all callers.
    /// </summary>
    [System.NonSerialized()]
    public static Material[] mat;

    /// <summary>
    /// Flattened 7 by 7 table read by AreEnemies at index a + b * 7, after each party value from 6
    /// upward is shifted down by one.
    /// </summary>
    [System.NonSerialized()]
    public static bool[] enemy = {
	false, true, false, false, false, true, true,
	true, false, false, true, true, false, true,
	false, false, false, false, false, false, false,
	false, true, false, false, false, false, true,
	false, true, false, false, false, false, true,
	true, false, false, false, false, false, false,
	true, true, false, true, true, false, false
};

    /// <summary>
    /// The four net-player parties in order; IsNetPlayer treats any party whose value is at least
    /// netPlayer1's as a net player.
    /// </summary>
    [System.NonSerialized()]
    public static eParty[] netPlayers = {
	eParty.netPlayer1, eParty.netPlayer2, eParty.netPlayer3,
	 eParty.netPlayer4
};

    /// <summary>
    /// Three colors per party slot, read as color[p * 3] to color[p * 3 + 2] by SetIconColors; 18
    /// entries give slots 0 to 5, and slot 5 is used for heroes of the player party. Components are
    /// written on a 0 to 255 scale and divided by 255 when read.
    /// </summary>
    [System.NonSerialized()]
    private static Color[] color = {
	new Color(1, 131, 45), new Color(58, 83, 17),
	new Color(255, 254, 252), new Color(188, 30, 30),
	new Color(221, 86, 28), new Color(255, 207, 122),
	new Color(66, 66, 66), new Color(188, 188, 188),
	new Color(188, 188, 188), new Color(11, 49, 47),
	new Color(21, 159, 159), new Color(21, 159, 159),
	new Color(120, 10, 10), new Color(64, 64, 64),
	new Color(64, 64, 64), new Color(1, 131, 45),
	new Color(201, 211, 1), new Color(255, 254, 252)
};

    /// <summary>
    /// One entry per slot, indexed directly by the mapped party in GetIconColor; some entries are
    /// scaled down by a factor when the table is built.
    /// </summary>
    [System.NonSerialized()]
    private static Color[] iconColor = {
	new Color(0, 90, 0), new Color(170, 50, 30), new Color(140, 140, 80) * 0.8f,
	new Color(20, 80, 160), new Color(120, 40, 120), new Color(20, 90, 0),
	new Color(40, 40, 40), new Color(40, 40, 40)
};

    [System.NonSerialized()]
    private static Color[] unitWindowColor = {
	new Color(37, 98, 57), new Color(82, 2, 2), new Color(140, 140, 80) * 0.6f,
	new Color(50, 80, 160) * 0.9f, new Color(90, 30, 90), new Color(37, 98, 57),
	new Color(80, 80, 80), new Color(80, 80, 80)
};


    /// <summary>
    /// Unlike the other tables, these give alpha explicitly, so the whole color, alpha included,
    /// lands in 0 to 1 after GetTextColor divides by 255.
    /// </summary>
    [System.NonSerialized()]
    private static Color[] textColor = {
	new Color(
		116, 184, 125,
		255), new Color(255, 207, 122, 210), new Color(188, 188, 188, 255),
	new Color(
		84, 182, 182, 255),
	new Color(255, 207, 122, 210), new Color(116, 184, 125, 255),
	new Color(
		188, 188, 188, 255),
	new Color(188, 188, 188, 255)
};

	public static bool IsNetPlayer(eParty p)
	{
		// Every value from netPlayer1 upward in the enum counts as a net player, not only the four
		// listed in netPlayers.
		return (((int) (p)) >= ((int) (eParty.netPlayer1)))? true : false;
	}

	/// <summary>
	/// Folds a net-player party into the base party as seen from the local player's side. The local
	/// party becomes player, a teammate becomes friend, and anyone else becomes enemy, including a
	/// party with no matching player. Non-net parties pass through unchanged.
	/// </summary>
	public static eParty GetNetPlayerPartyForUI(eParty p)
	{
		if (!IsNetPlayer(p))
		{
			return p;
		}
		if (!MultiplayerGame.instance || MultiplayerGame.instance.GetLocalPlayer() == null)
		{
			return eParty.player;	//this should never happen, but we use it to prevent hard-crash (I can't find the way to reproduce it when player is dead)
		}
		if (p == MultiplayerGame.instance.GetLocalPlayer().party)
		{
			return eParty.player;
		}
		MultiplayerPlayer player = MultiplayerGame.instance.FindPlayerByParty(p);
		return ((player != null && player.team == MultiplayerGame.instance.GetLocalPlayer().team))? eParty.friend : eParty.enemy;
	}

    //check if player is of type 'player'
    public static bool IsPlayerParty(eParty p)
    {
        // Single-player matches only eParty.player; multiplayer matches any net-player party,
        // remote ones included, so this is not a local-player test.
        return ((!MultiplayerGame.instance)
            ? ((p != eParty.player)
               ? false : true)
            : ((!IsNetPlayer(p))
               ? false : true));
    }
    public static bool IsPlayerParty(Unit u)
    {
        return (u != null) ? IsPlayerParty(u.party) : false;
    }

    //multiplayer specific		-- note: does not specifically check if player is multiplayer 'player'
    public static bool IsLocalPlayerParty(eParty p)
    {
        // Single-player matches only eParty.player; multiplayer matches exactly the local player's
        // party, whatever its value.
        return ((!MultiplayerGame.instance)
            ? ((p != eParty.player)
               ? false : true)
            : ((p !=
                (MultiplayerGame.instance.GetLocalPlayer()
                    ).
                party)
               ? false : true));
    }
    public static bool IsLocalPlayerParty(Unit u)
    {
        return (u != null) ? IsLocalPlayerParty(u.party) : false;
    }
    public static eParty GetLocalPlayerParty()
    {
        // Single-player always answers eParty.player; otherwise the answer is the local player's
        // net party.
        return ((!MultiplayerGame.instance)
            ? eParty.player
            : (MultiplayerGame.instance.GetLocalPlayer())
            .party);
    }

	//Helper method to convert local player party to eRace
	public static eRace GetLocalPlayerRace()
    {
		// In single-player, the race comes from Player.currentRace cast to eRace.
		return ((!MultiplayerGame.instance)
		    ? (eRace)Player.currentRace
		    : MultiplayerGame.instance.GetLocalPlayer().gameplayInfo.GetRace());
	}
	
	public static eRace GetPlayerRace(eParty party)
	{
		// Without a multiplayer game, every party gets the single-player race, so the party
		// argument only matters in multiplayer.
		return ((!MultiplayerGame.instance)
		    ? (eRace)Player.currentRace
		    : MultiplayerGame.instance.GetPlayerRace(party));
	}

    //multiplayer specific
    public static bool IsFriendOfLocalPlayerParty(Unit u)
    {
        return (u != null) ? IsFriendOfLocalPlayerParty(u.party) : false;
    }
    public static bool IsFriendOfLocalPlayerParty(eParty p)
    {
        // In multiplayer, the result is true only when p differs from the local party and
        // ArePartiesEnemies reports the two as not enemies, so the local party is never its own
        // friend here. Single-player matches only eParty.friend.
        return ((!MultiplayerGame.instance)
            ? ((p != eParty.friend)
               ? false : true)
            : ((!((p !=
                       MultiplayerGame.instance.GetLocalPlayer().party)
                  && !(MultiplayerGame.instance.ArePartiesEnemies(MultiplayerGame.instance.GetLocalPlayer().party,
                                      p)))) ? false : true));
    }

    /// <summary>
    /// Multiplayer collects the party of every non-null player that is not the local player and is
    /// not an enemy of the local party. The local player is matched by object, not by party. Order
    /// follows GetPlayers(). Single-player returns a new one-element array holding eParty.friend.
    /// </summary>
    public static eParty[] GetFriendsOfLocalPlayerParty()
    {
        if (MultiplayerGame.instance)
        {
            System.Collections.Generic.List<eParty> friends = new System.Collections.Generic.List<eParty>();
            eParty party =
                (MultiplayerGame.instance.GetLocalPlayer())
                    .party;
            for (int i = 0;
                 i < MultiplayerGame.instance.GetPlayers().Count;
                 i++)
            {
				if (MultiplayerGame.instance.GetPlayers()[i] == null)
				{
				    continue;
				}
				if (!(MultiplayerGame.instance.GetPlayers()[i] ==
                        MultiplayerGame.instance.
                        GetLocalPlayer()) &&
                    !(MultiplayerGame.instance.ArePartiesEnemies(party,
                                       MultiplayerGame.instance.GetPlayers()[
                                           i].party)))
                    friends.Add(MultiplayerGame.instance.GetPlayers()[i].party);
            }
            return friends.ToArray();
        }
        else
        {
            eParty[] parties = {eParty.friend};
            return parties;
        }
    }

    //multiplayer specific
    public static bool IsEnemyOfLocalPlayerParty(Unit u)
    {
        return (u != null) ? IsEnemyOfLocalPlayerParty(u.party) : false;
    }
    public static bool IsEnemyOfLocalPlayerParty(eParty p)
    {
        // Multiplayer delegates entirely to ArePartiesEnemies, with the local party passed first.
        return ((!MultiplayerGame.instance)
            ? ((p != eParty.enemy)
               ? false : true)
            : ((!(MultiplayerGame.instance.ArePartiesEnemies(MultiplayerGame.instance.GetLocalPlayer().
                                       party, p))) ? false : true));
    }

    /// <summary>
    /// Returns the first enemy in GetPlayers() order. It falls back to eParty.enemy when none is
    /// found or there is no multiplayer game, so callers always get a party value.
    /// </summary>
    public static eParty GetEnemyOfLocalPlayerParty()
    {
        if (MultiplayerGame.instance)
        {
            eParty party =
                (MultiplayerGame.instance.GetLocalPlayer())
                    .party;
            for (int i = 0;
                 i < MultiplayerGame.instance.GetPlayers().Count;
                 i++)
			{
				if (MultiplayerGame.instance.GetPlayers()[i] == null)
				{
				    continue;
				}
				if (MultiplayerGame.instance.ArePartiesEnemies(party, MultiplayerGame.instance.GetPlayers()[i].party))
				{
				    return MultiplayerGame.instance.GetPlayers()[i].party;
				}
			}
            return eParty.enemy;
        }
        else
        {
            return eParty.enemy;
        }
    }

    /// <summary>
    /// Multiplayer collects the party of every non-null player that ArePartiesEnemies marks as an
    /// enemy of the local party; unlike the friends list, the local player is not skipped
    /// explicitly. Single-player returns a one-element array holding eParty.enemy.
    /// </summary>
    public static eParty[] GetEnemiesOfLocalPlayerParty()
    {
        if (MultiplayerGame.instance)
        {
            System.Collections.Generic.List<eParty> enemies = new System.Collections.Generic.List<eParty>();
            eParty party =
                (MultiplayerGame.instance.GetLocalPlayer())
                    .party;
            for (int i = 0;
                 i < MultiplayerGame.instance.GetPlayers().Count;
                 i++)
            {
				if (MultiplayerGame.instance.GetPlayers()[i] == null)
				{
				    continue;
				}
				if (MultiplayerGame.instance.ArePartiesEnemies(party, MultiplayerGame.instance.GetPlayers()[i].party))
				{
				    enemies.Add(MultiplayerGame.instance.GetPlayers()[i].party);
				}
            }
            return enemies.ToArray();
        }
        else
        {
            eParty[] parties = {eParty.enemy};
            return parties;
        }
    }

    public static bool IsInParty(Unit u, eParty[] parties)
    {
        return (u != null) ? IsInParty(u.party, parties) : false;
    }
    //does not specifically test if party is one of current player's enemies
    public static bool IsInParty(eParty p, eParty[] parties)
    {
        // A null array and an empty array both give false.
        if (parties == null)
        {
            return false;
        }
        for (int i = 0; ((i) < parties.Length); ++i)
        {
            if ((int) p == (int) parties[i])
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Arguments are raw party values, so net-player and base parties can be compared through the
    /// same call.
    /// </summary>
    public static bool AreEnemies(int a, int b)
    {
        if (Party.IsNetPlayer((eParty) (a)) || Party.IsNetPlayer((eParty) (b)))
        {
            // If either side is a net player, a value is never its own enemy. Different values are
            // enemies only when a MultiplayerGame exists and reports them as such, so with no game
            // the answer is false.
            return ((a != b)
                ? (MultiplayerGame.instance &&
                   MultiplayerGame.instance.ArePartiesEnemies((eParty)a, (eParty)b))
                : false);
        }
        else
        {
            // Values from 6 up are shifted down by one to fit the 7-wide table, so 5 and 6 read
            // the same row and column. Example: a = 6, b = 2 becomes a = 5 and reads enemy[5 + 2 *
            // 7], which is enemy[19].
            if (a >= 6)
            {
                a--;
            }
            if (b >= 6)
            {
                b--;
            }
            return enemy[a + b * 7];
        }
    }

    public static Material GetMaterial(eParty p)
    {
        if (Party.mat == null)
        {
            // Only the five base parties get slots; a net-player party is mapped to one of them
            // below before indexing.
            Party.mat = new Material[5];
            Party.mat[(int)eParty.player] =
                Resources.Load("Party/hexPlayer") as Material;
            Party.mat[(int)eParty.enemy] =
                Resources.Load("Party/hexEnemy") as Material;
            Party.mat[(int)eParty.neutral] =
                Resources.Load("Party/hexNeutral") as Material;
            Party.mat[(int)eParty.friend] =
                Resources.Load("Party/hexFriend") as Material;
            Party.mat[(int)eParty.rage] =
                Resources.Load("Party/hexRage") as Material;
        }
        if ((Party.IsNetPlayer(p)))
        {
            p = Party.GetNetPlayerPartyForUI(p);
        }
        return (Party.mat[(((int) (p)))]);
    }

    /// <summary>
    /// Writes the three slot colors into _Color1 to _Color3 of the material and shifts _MainTex3
    /// horizontally by unit level. Level is clamped to 1 to 5, and the offset is 0.125 * (level -
    /// 1): level 3 gives 0.25, and level 9 clamps to 5 and gives 0.5.
    /// </summary>
    public static void SetIconColors(int p, Material m, bool hero, int level)
    {
        if ((Party.IsNetPlayer((eParty) (p))))
        {
            p = (int) Party.GetNetPlayerPartyForUI((eParty)p);
        }
        if (level < 1)
        {
            level = 1;
        }
        if (level > 5)
        {
            level = 5;
        }
        // Heroes of the player party use slot 5 instead of the player slot.
        if (hero && p == (int)eParty.player)
        {
            p = 5;
        }
        m.SetColor("_Color1", (Party.color[p * 3]) / (255));
        m.SetColor("_Color2", (Party.color[p * 3 + 1]) / (255));
        m.SetColor("_Color3", (Party.color[p * 3 + 2]) / (255));
        level--;
        m.SetTextureOffset("_MainTex3", Vector2.right * 0.125f * level);
    }

    public static Color GetIconColor(int p, bool hero)
    {
        if ((Party.IsNetPlayer((eParty) (p))))
        {
            p = (int) Party.GetNetPlayerPartyForUI((eParty)p);
        }
        if (hero && p == (int)eParty.player)
        {
            p = 5;
        }
        // The mapped party value, or 5 for a player hero, indexes iconColor directly.
        return (Party.iconColor[p] / 255f);
    }

    public static void SetUnitWindowColor(int p, Material m, bool hero)
    {
        if ((Party.IsNetPlayer((eParty) (p))))
        {
            p = (int) Party.GetNetPlayerPartyForUI((eParty)p);
        }
        if (hero && p == (int)eParty.player)
        {
            p = 5;
        }
        m.SetColor("_Color", (Party.unitWindowColor[p]) / (255));
    }

    public static Color GetTextColor(int p, bool hero)
    {
        if ((Party.IsNetPlayer((eParty) (p))))
        {
            p = (int) Party.GetNetPlayerPartyForUI((eParty)p);
        }
        if (hero && p == (int)eParty.player)
        {
            p = 5;
        }
        return Party.textColor[p] / 255;
    }
}
