/*
 * Every three seconds hides the info window and, for the human race only, shows the first matching
 * hint in priority order: buy army size with gems, recruit militia, then raise army size to 3 with
 * or without gems.
 */
using System;
using UnityEngine;


[Serializable]
public class BaseTasks : MonoBehaviour
{
    float time;
    public virtual void Start() => time = 0;
    public virtual void Update()
    {
        if (time < Time.time)
        {
            time = Time.time + 3.0f;
            UpdateTasks();
        }
    }
    public virtual void UpdateTasks()
    {
        InfoWindow.Hide();
        if (Player.currentRace == (int)eRace.human)
        {
            if (!Player.HasUpgrade(eUpgrade.human_ArmySize) && Player.GetGems() > 0)
            {
                Message.Show(Trl.Get("tBaseTask1"));
            }
            else if (Upgrades.GetParam((int)eUpgrade.human_Militia).GetUnitsCount() < 2 && Player.GetGold() > 29)
            {
                Message.Show(Trl.Get("tBaseTask2"));
            }
            else if (Player.GetUpgrade(eUpgrade.human_ArmySize) < 3 && Player.GetGems() > 0)
            {
                Message.Show(Trl.Get("tBaseTask3"));
            }
            else if (Player.GetUpgrade(eUpgrade.human_ArmySize) < 3 && Player.GetGems() < 1)
            {
                Message.Show(Trl.Get("tBaseTask4"));
            }
        }
    }
}
