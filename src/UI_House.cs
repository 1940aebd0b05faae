/*
 * Building panel for one upgrade. Open stores the upgrade, hides the in-game UI and activates the
 * panel, and OnEnable then fills in the texts, buttons, soldier box and progress bars from that
 * upgrade's UParam. Recruit spends gold to add one unit to the building, and Upgrade spends gems
 * to raise its level. Both save to disk, close the panel and bring back the in-game UI. Awake
 * registers the single instance and hides it, so Open needs Awake to have run first.
 */
using UnityEngine;
using System;

[System.Serializable]
public class UI_House : MonoBehaviour
{
    public GameObject ingameUI;

    public TextMesh textName;
    public TextMesh textDescription;
    public TextMesh textSName;
    public TextMesh textSoldier;
    public TextMesh uPrice;
    public TextMesh rPrice;

    public GameObject soldierBox;
    public GameObject upgradeButton;
    public GameObject buildButton;
    public GameObject recruitButton;

    public Renderer portrait;
    public TextMesh unit1Text;
    public TextMesh unit2Text;

    public Renderer progressL;
    public Renderer progressU;

    public Material[] progressMat;

    /// <summary>
    /// Must be set before the panel is activated, because OnEnable reads it.
    /// </summary>
    private eUpgrade upgrade;

    [NonSerialized]
    public static UI_House instance;

    public virtual void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public static void Open(eUpgrade upgrade)
    {
        // The upgrade is stored before SetActive(true), because activation runs OnEnable, which
        // reads it.
        instance.upgrade = upgrade;
        instance.ingameUI.SetActive(false);
        instance.gameObject.SetActive(true);
    }

    private Unit unit;
    private UParam uPar;

    public virtual void PrintProgress()
    {
        if (!uPar) return;
        if(progressL)
        {
            // The material index is maxVal - 5, so progressMat[0] is for upgrades with 5 levels.
            // Level 2 of 5 fills 0.4.
            progressL.material = progressMat[uPar.maxVal - 5];
            progressL.material.SetFloat("_progress", uPar.GetVal() * 1.0f / uPar.maxVal);
        }
        // The unit bar divides by maxVal + 1, so 3 units with maxVal 5 fill 0.5.
        if (uPar.unit && progressU) progressU.material.SetFloat("_progress", uPar.GetUnitsCount() * 1.0f / (uPar.maxVal + 1));
    }

    public virtual void OnEnable()
    {
        uPar = Upgrades.GetParam((int)upgrade);
        int upg = (int)upgrade;
        int upgVal = uPar.GetVal();
        int price = uPar.UpgradePriceGem();

        textName.text = Trl.Get("tUpgrade_" + upg + "_H");
        textDescription.text = Trl.GetFormat("tUpgrade_" + upg + "_D", "" + uPar.GetVal());
        // Mid levels show upgrade cost text, level 0 shows build cost plus any missing
        // prerequisite, and max level shows no cost.
        if (uPar.unit && upgVal > 0 && upgVal < uPar.maxVal) textDescription.text += "\n" + Trl.Get("tUpgradeInfoB");
        if (upgVal > 0)
        {
            if (upgVal < uPar.maxVal)
                if (price == 1) textDescription.text += "\n\n" + Trl.Get("tUpgradeCost1");
                else textDescription.text += "\n\n" + Trl.GetFormat("tUpgradeCost", "" + price);
        }
        else
        {
            if (price == 1) textDescription.text += "\n\n" + Trl.Get("tBuildCost1");
            else
            textDescription.text += "\n\n" + Trl.GetFormat("tBuildCost", "" + price);

            if (!uPar.IsPreviousAvailable())
            {
                int previousUpgrade = (int)uPar.previous;
                textDescription.text += "\n" + Trl.Get("tRequiredBuilding") + " " + Trl.Get("tUpgrade_" + previousUpgrade + "_H");
            }
        }

        textName.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
        textDescription.gameObject.SendMessage("TextChanged");

        uPrice.text = "" + price;

        // Both buttons are hidden first, then at most one is shown: upgrade for mid levels, build
        // for level 0, none at max level.
        upgradeButton.SetActive(false);
        buildButton.SetActive(false);
        if (upgVal > 0)
        {
            if (upgVal < uPar.maxVal)
            {
                upgradeButton.SetActive(true);
                // The button stays visible but is disabled when gems are short; the build button
                // also needs the previous building.
                upgradeButton.SendMessage("SetEnabled", price <= Player.GetGems());
            }
            else upgradeButton.SetActive(false);
        }
        else
        {
            buildButton.SetActive(true);
            buildButton.SendMessage("SetEnabled", price <= Player.GetGems() && uPar.IsPreviousAvailable());
        }

        unit = null;

        if (uPar.unit)
        {
            // Loads the unit prefab for the current level; if none is found, the soldier box is
            // hidden.
            GameObject prefab = Resources.Load(UnitLoader.GetPathByUpgrade(upgrade, uPar.GetVal())) as GameObject;
            if (prefab) unit = prefab.GetComponent(typeof(Unit)) as Unit;
        }

        if (unit)
        {
            soldierBox.SetActive(true);
            // Recruiting is offered only while the building has fewer than 6 units.
            if (uPar.GetUnitsCount() < 6)
            {
                recruitButton.SetActive(true);
                rPrice.text = "" + RecruitPrice();
                recruitButton.SendMessage("SetEnabled", RecruitPrice() <= Player.GetGold());
            }
            else recruitButton.SetActive(false);

            textSName.text = Trl.Get("tUpgrade_" + upg);
            textSoldier.text = Trl.Get("tUpgrade_" + upg + "_U");
            textSoldier.gameObject.SendMessage("TextChanged");
            portrait.material = unit.portrait;

            Unit u1 = UnitLoader.FindUnitByUpgrade((eUpgrade)upg, upgVal);
            // The left text shows the current level's unit and the right text shows the next
            // level's, which stays empty at max level.
            if (u1) unit1Text.text = "" + upgVal + "\n" + u1.GetTextForUpgrades(); else unit1Text.text = "";
            unit2Text.text = "";
            if (upgVal < uPar.maxVal)
            {
                Unit u2 = UnitLoader.FindUnitByUpgrade((eUpgrade)upg, upgVal + 1);
                if (u2) unit2Text.text = "" + (upgVal + 1) + "\n" + u2.GetTextForUpgrades(); else unit2Text.text = "";
            }
        }
        else soldierBox.SetActive(false);

        PrintProgress();
    }
    public virtual int RecruitPrice() { return unit ? unit.RecruitPrice() : 0; }

    public virtual void Recruit()
    {
        if (!unit) return;
        // Gold is checked again here, so a call through a disabled button changes nothing.
        if (Player.GetGold() < RecruitPrice()) return;
        Player.AddGold(-RecruitPrice());
        uPar.SetUnitsCount(uPar.GetUnitsCount() + 1);
        Player.SaveToDisk();

        gameObject.SetActive(false);
        instance.ingameUI.SetActive(true);
    }

    public virtual void Upgrade()
    {
        // Rechecks the prerequisite for a first build and the gem price. Closing the panel means
        // the next Open runs OnEnable again with fresh values.
        if (uPar.GetVal() == 0 && !uPar.IsPreviousAvailable())
            return;

        int price = uPar.UpgradePriceGem();
        if (Player.GetGems() < price) return;
        Player.AddGems(-price);
        uPar.SetVal(uPar.GetVal() + 1);
        Player.SaveToDisk();
        gameObject.SetActive(false);
        instance.ingameUI.SetActive(true);
    }

    public virtual void Main()
    {}
}
