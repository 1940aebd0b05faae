/*
 * Holds one upgrade's level and unit count. The level lives in an EncodedInt kept between startVal
 * and maxVal. Setters bump Player's change counter unless they are loading from a save.
 * Prerequisite checks look up the previous upgrade through Upgrades.GetParam and compare its level
 * with previousVal.
 */
using UnityEngine;

[System.Serializable]
public class UParam : MonoBehaviour
{
	public eUpgrade id;

	public int startVal;
	public int maxVal = 5;
	[HideInInspector]
	public eUpgrade previous = eUpgrade.none;
	public int previousVal = 1;

	public bool unit = true;
	public int unitsCount;

	public bool premium;

	public string sku = string.Empty;
	public string skuPrice = "0.99$/1.99$";

	/// <summary>
	/// Read and written only through getValue and setValue; Awake seeds it with startVal.
	/// </summary>
	EncodedInt currentVal;

	[System.NonSerialized]
	public static eUpgrade[] allTemplarsUpgrades = new eUpgrade[]{eUpgrade.human_CatapultP, eUpgrade.human_PikemanP, eUpgrade.human_CalvaryP, eUpgrade.human_CrossbowP, eUpgrade.human_ShieldBearerP};
	
	virtual public void Awake ()
	{
		currentVal.setValue(startVal);
	}

	virtual public void UpdateName ()
	{
		gameObject.name = "" + id;
	}

	virtual public int GetUnitsCount ()
	{
		int c = unitsCount;
		
		// In multiplayer without unlimited scrolls, mage counts are capped: human at 3, the others
		// at 5 with armySize2x or else 3; e.g. 6 elf mages with armySize2x become 5.
		if (MultiplayerGame.instance && MultiplayerGame.instance.GetGameConfig().useScrollsAndPotions != eMultiUseScrolls.unlimited)
			if (id == eUpgrade.human_Mage || id == eUpgrade.elf_Mage || id == eUpgrade.greenskin_Mage) {
				if (id == eUpgrade.human_Mage)
					c = Mathf.Min(c, 3);
				else
					c = Mathf.Min(c, MultiplayerGame.instance.GetGameConfig().armySize2x ? 5 : 3);
			}

		return c;
	}

	virtual public void SetUnitsCount (int count) {SetUnitsCount (count, false);}
	virtual public void SetUnitsCount (int count, bool fromSave)
	{
		unitsCount = Mathf.Clamp (count, 0, 6);
		if (!fromSave)
			Player.RaiseChangesCounter();
	}


	virtual public int GetVal () {return currentVal.getValue();}

	virtual public void SetVal (int value) {SetVal (value, false);}
	virtual public void SetVal (int value, bool fromSave) 
	{
		// With startVal 1 and maxVal 5, SetVal(9) stores 5 and SetVal(0) stores 1.
		currentVal.setValue(Mathf.Clamp (value, startVal, maxVal));
		if (!fromSave)
			Player.RaiseChangesCounter();
	}

	virtual public void AddVal (int amount) 
	{
		currentVal.setValue(Mathf.Clamp (currentVal.getValue() + amount, startVal, maxVal));
		Player.RaiseChangesCounter();
	}


	virtual public bool CanUpgrade () 
	{
		UParam prev = Upgrades.GetParam((int)previous);
		bool can = false;
		if (prev)
		{
			can = currentVal.getValue() < maxVal;
			if (can)
				can = prev.GetVal() >= previousVal;
		}
		else
		{
			can = currentVal.getValue() < maxVal;
		}
		return can;
	}

	/// <summary>
	/// Unlike CanUpgrade, having no prerequisite returns true even at maxVal.
	/// </summary>
	virtual public bool CanBuild () 
	{
		UParam prev = Upgrades.GetParam((int)previous);
		bool can;
		if (prev) 
		{
			can = currentVal.getValue() < maxVal;
			if (can)
				can = prev.GetVal() >= previousVal;
		} 
		else 
		{
			can = true;
		}
		return can;
	}

	virtual public bool IsPreviousAvailable() 
	{
		UParam prev = Upgrades.GetParam((int)previous);
		return prev ? prev.GetVal() >= previousVal : true;
	}


	virtual public void Reset ()
	{
		currentVal.setValue (startVal);
		// Premium upgrades and militia restart with one unit, all others with none.
		if (premium || id == eUpgrade.human_Militia)
			unitsCount = 1;
		else
			unitsCount = 0;

		Player.RaiseChangesCounter();
	}

	virtual public int UpgradePriceGem () 
	{
		// Integer division: levels 0 to 2 cost 1 gem, 3 to 5 cost 2.
		return 1 + currentVal.getValue()/3;
	}

}
