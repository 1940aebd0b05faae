/*
 * Carries a player's race, upgrade levels and team colours, and turns them into text and back.
 * Init takes the race and colours of the local player and the current upgrade values. Store writes
 * race;upgrades;colours, and Load resets the upgrades to their start values before applying such a
 * string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class RecentPlayer
{
    public uint uid;
    public DateTime time;
}

[Serializable]
public class PlayerGameplayInfo
{

    protected eRace race;
    protected Dictionary<int, int> upgrades;
    protected FlagSetup teamColors;

    public PlayerGameplayInfo()
    {
        upgrades = new Dictionary<int, int>();
        teamColors = new FlagSetup();
    }

    public virtual void Init()
    {
        race = (eRace)Player.currentRace;
        teamColors.Copy(TeamColorManager.GetColors((int)race));
        InitFromParams(false);
    }

    /// <summary>
    /// Rebuilds the table from every non-null upgrade parameter, using current values for Init and
    /// start values for Load.
    /// </summary>
    protected virtual void InitFromParams(bool setStartVal)
    {
        upgrades.Clear();
        int i = 0;
        UParam[] allparams = Upgrades.GetParams();
        for (int j = allparams.Length; i < j; ++i)
        {
            UParam up = allparams[i];
            if (up != null)
                upgrades.Add((int)up.id, (!setStartVal ? up.GetVal() : up.startVal));
        }
    }

    /// <summary>
    /// Writes only upgrades above their start value, as id=value items joined by '|'. For example,
    /// race 2 with upgrade 7 at level 3 gives 2;7=3;team|c1|c2|c3|texture. An empty middle section
    /// means no upgrade was raised.
    /// </summary>
    public virtual String Store()
    {
        String upgradeList = String.Empty;
        foreach (KeyValuePair<int, int> current in upgrades)
        {
            if (current.Value > Upgrades.GetStartVal(current.Key))
            {
                if (upgradeList.Length > 0)
                    upgradeList += "|";
                upgradeList = ((upgradeList + current.Key) + "=" + current.Value);
            }
        }
        String colors = (((((((((int)teamColors.team + "|") + TeamColorManager.Color2String(teamColors.color1)) + "|") + TeamColorManager.Color2String(teamColors.color2)) + "|") + TeamColorManager.Color2String(teamColors.color3)) + "|") + teamColors.textureNum);
        return ((((((int)race + ";") + upgradeList) + ";") + colors));
    }


    public virtual void Load(String save)
    {
        // Start values are applied first, so any upgrade absent from the string keeps its start
        // value; a string with fewer than three sections stops after this reset.
        InitFromParams(true);
        String[] sections = save.Split(";"[0]);
        if (sections.Length < 3)
            return;
        int raceNum = default(int);
        int fieldValue;
        // A race that fails to parse leaves the previous race in place.
        if (int.TryParse(sections[0], out raceNum))
            race = (eRace)raceNum;
        String[] upg = sections[1].Split("|"[0]);
        int i, separator;
        int upgradeID;
        int upgradeVal;
        for (i = 0; i < upg.Length; i++)
        {
            separator = upg[i].IndexOf("="[0]);
            // An empty upgrade list splits to one empty item with no '='; it is skipped.
            if (separator < 0)
                continue;
            if (int.TryParse(upg[i].Substring(0, separator), out upgradeID) && int.TryParse(upg[i].Substring(separator + 1), out upgradeVal))
            {
                upgrades[upgradeID] = upgradeVal;
            }
        }
        String[] col = sections[2].Split("|"[0]);
        // Colours are applied only when exactly five items are present; otherwise the previous
        // colours stay.
        if (col.Length == 5)
        {
            if (int.TryParse(col[0], out fieldValue))
                teamColors.team = (eTeam)fieldValue;
            teamColors.color1 = TeamColorManager.String2Color(col[1]);
            teamColors.color2 = TeamColorManager.String2Color(col[2]);
            teamColors.color3 = TeamColorManager.String2Color(col[3]);
            if (int.TryParse(col[4], out fieldValue))
                teamColors.textureNum = fieldValue;
        }
    }


    public virtual eRace GetRace()
    {
        return race;
    }

    /// <summary>
    /// Returns 0 for an upgrade that is not in the table.
    /// </summary>
    public virtual int GetUpgrade(eUpgrade u)
    {
        if (!upgrades.ContainsKey((int)u))
            return 0;
        return upgrades[(int)u];
    }

    public virtual FlagSetup GetTeamColors()
    {
        return teamColors;
    }

}
