/*
 * Builds the key from the mission name, for example "tM1_Goal" for mission M1. If that key is
 * missing, humans get tGoalHuman and other races get "tGoal_" plus the race enum name.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

/*
    Update text in window, that shows goal of current mission
 */

[Serializable]
public class UI_Goal : MonoBehaviour
{
    public TextMesh text;

    virtual public void OnEnable()
    {
        string key = "t" + Player.currentMission + "_Goal";
        if (Trl.Has(key))
        {
            text.text = Trl.Get(key);
        }
        else
        {
            if (Player.currentRace == (int)eRace.human)
                text.text = Trl.Get("tGoalHuman");
            else
            {
                eRace race = (eRace)Player.currentRace;
                text.text = Trl.Get("tGoal_" + race.ToString());
            }
        }
    }

    virtual public void Main(){}
}
