/*
 * Hides a button and shows an info object while the player's army has fewer than amount units.
 * IsDisabled sums the unit counts of every owned unit upgrade in the current race's eUpgrade
 * range, first to last inclusive.
 */
using System;
using UnityEngine;


[Serializable]
public class DisableIfArmySmaller : MonoBehaviour
{
    public GameObject button;
    public GameObject info;
    [NonSerialized]
    public static int amount = 4;
    public virtual void OnEnable()
    {
        bool disabled = IsDisabled();
        button.SetActive(!disabled);
        info.SetActive(disabled);
    }
    public static bool IsDisabled()
    {
        int count = 0;
        eUpgrade first = default(eUpgrade);
        eUpgrade last = default(eUpgrade);
        if (Player.currentRace == (int)eRace.human)
        {
            first = eUpgrade.human_ShieldBearer;
            last = eUpgrade.human_BallistaP;
        }
        else
            if (Player.currentRace == (int)eRace.elf)
        {
            first = eUpgrade.elf_Ballista;
            last = eUpgrade.elf_Bear;
        }
        else
            if (Player.currentRace == (int)eRace.greenskin)
        {
            first = eUpgrade.greenskin_Mage;
            last = eUpgrade.greenskin_WyvernNew;
        }
        else
            if (Player.currentRace == (int)eRace.dwarf)
        {
            first = eUpgrade.dwarf_Hero1;
            last = eUpgrade.dwarf_BoarP;
        }
        else
            Debug.LogError("Wrong race " + Player.currentRace);
        // Relies on each race's units being contiguous in eUpgrade; an unknown race leaves both
        // bounds at the default value, so only that single value is checked.
        for (eUpgrade i = first; i <= last; i++)
        {
            UParam p = Upgrades.GetParam((int)i);
            if (p && p.unit && p.GetVal() > 0)
                count += p.GetUnitsCount();
        }
        return count < amount;
    }
}
