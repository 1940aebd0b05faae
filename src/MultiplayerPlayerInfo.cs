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
    /// When setStartVal is true every upgrade is reset to its starting value, otherwise the
    /// player's current values are used.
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
    /// Format is "race;id=val|id=val;team|c1|c2|c3|texture"; only upgrades above their start value
    /// are written, for example "1;3=2|7=1;0|...".
    /// </summary>
    public virtual String Store()
    {
        String tmp = String.Empty;
        KeyValuePair<int, int> current;
        IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(upgrades);
        while (enumerator.MoveNext())
        {
            current = ((KeyValuePair<int, int>)enumerator.Current);
            if (current.Value > Upgrades.GetStartVal(current.Key))
            {
                if (tmp.Length > 0)
                    tmp += "|";
                tmp = ((tmp + current.Key) + "=" + current.Value);
                UnityRuntimeServices.Update(enumerator, current);
            }
        }
        String colors = String.Empty;
        colors = ((((((((UnityScript.Lang.UnityBuiltins.parseInt((int)teamColors.team) + "|") + TeamColorManager.Color2String(teamColors.color1)) + "|") + TeamColorManager.Color2String(teamColors.color2)) + "|") + TeamColorManager.Color2String(teamColors.color3)) + "|") + teamColors.textureNum);
        return (((((UnityScript.Lang.UnityBuiltins.parseInt((int)race) + ";") + tmp) + ";") + colors));
    }


    /// <summary>
    /// Starts from the start values, so any upgrade not listed in the saved string stays at its
    /// start value.
    /// </summary>
    public virtual void Load(String save)
    {
        InitFromParams(true);
        String[] buf = save.Split(";"[0]);
        // Fewer than three sections leaves everything at the start values, including the current
        // race.
        if (buf.Length < 3)
            return;
        int tmp2 = default(int);
        int tmp3;
        if (int.TryParse(buf[0], out tmp2))
            race = (eRace)tmp2;
        String[] upg = buf[1].Split("|"[0]);
        int i, j;
        int upgradeID;
        int upgradeVal;
        for (i = 0; i < upg.Length; i++)
        {
            j = upg[i].IndexOf("="[0]);
            // An empty upgrade list splits to one empty item with no '='; it is skipped.
            if (j < 0)
                continue;
            if (int.TryParse(upg[i].Substring(0, j), out upgradeID) && int.TryParse(upg[i].Substring(j + 1), out upgradeVal))
            {
                upgrades[upgradeID] = upgradeVal;
            }
        }
        String[] col = buf[2].Split("|"[0]);
        // Colors are applied only when all five fields are present.
        if (col.Length == 5)
        {
            if (int.TryParse(col[0], out tmp3))
                teamColors.team = (eTeam)tmp3;
            teamColors.color1 = TeamColorManager.String2Color(col[1]);
            teamColors.color2 = TeamColorManager.String2Color(col[2]);
            teamColors.color3 = TeamColorManager.String2Color(col[3]);
            if (int.TryParse(col[4], out tmp3))
                teamColors.textureNum = tmp3;
        }
    }


    public virtual eRace GetRace()
    {
        return race;
    }

    /// <summary>
    /// An unknown upgrade id returns 0.
    /// </summary>
    public virtual int GetUpgrade(eUpgrade u)
    {
        if (!upgrades.ContainsKey((int)u))
            return 0;
        return (int)upgrades[(int)u];
    }

    public virtual FlagSetup GetTeamColors()
    {
        return teamColors;
    }

}
