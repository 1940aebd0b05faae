/*
 * Catalogues every in-app purchase SKU and applies each purchase to the player's state.
 * GetAllItems builds the catalogue once and caches it: fixed gem, gold, scroll and pack entries,
 * plus one non-consumable entry for each upgrade that has a SKU. OnPurchasedItem is the entry
 * point after a store reports a purchase: it runs the item's callback (PurchaseGems, PurchaseGold,
 * PurchaseScroll, PurchaseUpgrade or PurchasePack) and then saves the player. Ownership of
 * non-consumables is not stored here; it is read back from upgrade levels through
 * IsNonConsumablePurchased.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class USkuPair
{
	public eUpgrade upgrade;
	public string sku;
}

[System.Serializable]
public class IAPSku
{
	[System.NonSerialized] public static string system_prefix = "";

	/// <summary>
	/// Static initializers run in text order, so prefix and every SKU below take system_prefix's
	/// value at type initialization; assigning system_prefix later leaves them unchanged.
	/// </summary>
	[System.NonSerialized] public static string prefix = system_prefix+"sku_hexheroes_";
	 
	[System.NonSerialized] public static string sku_hexheroes_remove_ads			= prefix+"remove_ads";
	[System.NonSerialized] public static string sku_hexheroes_gems_2				= prefix+"gems_2";
	[System.NonSerialized] public static string sku_hexheroes_gems_3				= prefix+"gems_3";
	[System.NonSerialized] public static string sku_hexheroes_gems_5				= prefix+"gems_5";
	[System.NonSerialized] public static string sku_hexheroes_gems_10				= prefix+"gems_10";
	[System.NonSerialized] public static string sku_hexheroes_gems_20				= prefix+"gems_20";
	
	[System.NonSerialized] public static string sku_hexheroes_gold_100				= prefix+"gold_100";
	[System.NonSerialized] public static string sku_hexheroes_gold_150				= prefix+"gold_150";
	[System.NonSerialized] public static string sku_hexheroes_gold_500				= prefix+"gold_500";
	[System.NonSerialized] public static string sku_hexheroes_gold_1000 			= prefix+"gold_1000";
	[System.NonSerialized] public static string sku_hexheroes_gold_2500 			= prefix+"gold_2500";
	
	[System.NonSerialized] public static string sku_hexheroes_scroll_fire_rain		= prefix+"scroll_fire_rain";
	[System.NonSerialized] public static string sku_hexheroes_scroll_rage			= prefix+"scroll_rage";
	[System.NonSerialized] public static string sku_hexheroes_potion_heal			= prefix+"potion_heal";
	[System.NonSerialized] public static string sku_hexheroes_golem_stone			= prefix+"golem_stone";
	[System.NonSerialized] public static string sku_hexheroes_golem_lava			= prefix+"golem_lava";
	
	[System.NonSerialized] public static string sku_hexheroes_epic_troops_pack		= prefix+"epic_troops_pack";
	[System.NonSerialized] public static string sku_hexheroes_starter_chest			= prefix+"starter_chest";
	[System.NonSerialized] public static string sku_hexheroes_adventurers_chest		= prefix+"adventurers_chest";
	
	
	/// <summary>
	/// Filled on the first GetAllItems call and never rebuilt, so upgrade SKUs changed after that
	/// call are not picked up.
	/// </summary>
	[System.NonSerialized] protected static IAPSkuItem[] allItemsCached = null;
	
	/// <summary>
	/// Owning the epic troops pack means owning all five of these; PurchasePack grants them and
	/// IsNonConsumablePurchased checks them.
	/// </summary>
	[System.NonSerialized] static eUpgrade[] epic_troops_pack_upgrades = new eUpgrade[] {eUpgrade.elf_SniperP, eUpgrade.allTemplars, eUpgrade.dwarf_BoarP, eUpgrade.human_HealerP, eUpgrade.dwarf_MulticannonP };
	
	/// <summary>
	/// customValInt1 (the last argument) carries the amount for gems and gold, the eScroll id for
	/// scrolls, and the upgrade index for upgrades; packs use 0 and are told apart by SKU instead.
	/// </summary>
	protected static void FillAllItems(List<IAPSkuItem> items)
	{
		items.Clear();
		items.AddRange(new IAPSkuItem[]{
			new IAPSkuItem(sku_hexheroes_gems_2,true,"0.99$", PurchaseGems,2),
			new IAPSkuItem(sku_hexheroes_gems_3,true,"0.99$", PurchaseGems,3),
			new IAPSkuItem(sku_hexheroes_gems_5,true,"1.49$/1.99$", PurchaseGems,5),
			new IAPSkuItem(sku_hexheroes_gems_10,true,"2.49$/2.99$", PurchaseGems,10),
			new IAPSkuItem(sku_hexheroes_gems_20,true,"4.49$/4.99$", PurchaseGems,20),
		
			new IAPSkuItem(sku_hexheroes_gold_100,true,"0.99$", PurchaseGold,100),
			new IAPSkuItem(sku_hexheroes_gold_150,true,"0.99$",PurchaseGold, 150),
			new IAPSkuItem(sku_hexheroes_gold_500,true,"2.99$",PurchaseGold, 500),
			new IAPSkuItem(sku_hexheroes_gold_1000,true,"4.99$",PurchaseGold, 1000),
			new IAPSkuItem(sku_hexheroes_gold_2500,true,"8.49$/8.99$", PurchaseGold, 2500),
			
			new IAPSkuItem(sku_hexheroes_scroll_fire_rain,true,"3.99$", PurchaseScroll,(int)eScroll.fireRain),
			new IAPSkuItem(sku_hexheroes_scroll_rage,true,"3.99$", PurchaseScroll, (int)eScroll.rage),	
			new IAPSkuItem(sku_hexheroes_potion_heal,true,"2.99$",PurchaseScroll, (int)eScroll.healing_200),	
			new IAPSkuItem(sku_hexheroes_golem_stone,true,"2.99$",PurchaseScroll, (int)eScroll.golem_stone),	
			new IAPSkuItem(sku_hexheroes_golem_lava,true,"2.99$",PurchaseScroll, (int)eScroll.golem_lava	),	
		
			new IAPSkuItem(sku_hexheroes_epic_troops_pack,false,"8.99$",PurchasePack,0),	
			new IAPSkuItem(sku_hexheroes_starter_chest,true,"4.99$",PurchasePack,0),	
			new IAPSkuItem(sku_hexheroes_adventurers_chest,true,"8.99$",PurchasePack,0),	
			
		});
		
	
		// Index 0 is skipped; upgrades with no param or an empty sku get no store entry.
		for (int i =1;i<(int)eUpgrade.num;i++)
		{
			UParam up = Upgrades.GetParam(i); 
		    if (!up || up.sku==string.Empty) 
			continue;
			items.Add(new IAPSkuItem(prefix+up.sku,false,up.skuPrice,PurchaseUpgrade,i));
		}
	}
	
	/// <summary>
	/// The first upgrade whose prefixed sku equals the argument decides the result: owned means its
	/// level is above 0.
	/// </summary>
	public static bool IsNonConsumablePurchased(string sku)
	{		
		for (int i=1;i<(int)eUpgrade.num;i++)
		{
			UParam up = Upgrades.GetParam(i); 
		    if (up && prefix+up.sku==sku) 
			return Player.GetUpgrade((eUpgrade)i)>0;
		}
		
		// The pack counts as owned only when every upgrade in epic_troops_pack_upgrades is above
		// 0; one missing upgrade returns false.
		if (sku==sku_hexheroes_epic_troops_pack)
		{
			for (int n=0;n<epic_troops_pack_upgrades.Length;n++)
				if (Player.GetUpgrade(epic_troops_pack_upgrades[n])==0)
					return false;
			
			return true;
		}	
		
		Debug.LogError("IAPSku.IsNonConsumablePurchased - unknown/or consumable sku "+sku);
		return false;
	}
	
	public static IAPSkuItem[] GetAllItems()
	{
		// Lazily builds the catalogue and reuses the same array afterwards, so callers share one
		// instance.
		if (allItemsCached==null)
		{
			List<IAPSkuItem> skuItemsList = new List<IAPSkuItem>();
			FillAllItems(skuItemsList);
			allItemsCached = skuItemsList.ToArray();
		}
		return allItemsCached;
	}
	
	public static IAPSkuItem FindItem(string sku)
	{
		IAPSkuItem[] items = GetAllItems();
		// Matching ignores case. When system_prefix is non-empty, an item also matches a sku equal
		// to its own sku with system_prefix cut off the front.
		for (int i=0;i<items.Length;i++)
			if (string.Equals(items[i].sku, sku,System.StringComparison.InvariantCultureIgnoreCase) ||
			(system_prefix.Length>0 && string.Equals(items[i].sku.Substring(system_prefix.Length), sku, System.StringComparison.InvariantCultureIgnoreCase)) )
				return items[i];
		
		
		return null;
	}
	
	public static bool IsConsumable(string sku)
	{
		IAPSkuItem item = FindItem(sku);
		// A SKU that is not in the catalogue counts as not consumable.
		return item!=null && item.consumable;		
	}
	
	public static void OnPurchasedItem(IAPSkuItem skuItem)
	{
		Debug.Log("OnPurchasedItem "+ skuItem.sku);
		
		// Consumables always grant their reward. A non-consumable grants only if its upgrades are
		// not yet owned, so a repeated report does not grant it twice. The save below runs in
		// every case.
		if (skuItem.consumable || !IsNonConsumablePurchased(skuItem.sku))
			if (skuItem.purchaseItemCallback!=null )
				skuItem.purchaseItemCallback(skuItem);
			
	
		Player.SaveImmediatelyAfterImportantChange();
	}
	
	
	
	
	public static void PurchaseGems(IAPSkuItem item)
	{
		int gems = (int)item.customValInt1;
		Player.AddGems(gems);
	}

	public static void PurchaseGold(IAPSkuItem item)
	{
		int gold = (int)item.customValInt1;	
		Player.AddGold(gold);
	}
	
	public static void PurchaseScroll(IAPSkuItem item)
	{
		int scrollId = (int)item.customValInt1;	
		// Each scroll purchase adds 11 of the scroll named by customValInt1, then refreshes the
		// scrolls window buttons.
		Player.GetScrolls().AddScroll( (eScroll)item.customValInt1, 11);
		UI_ScrollsWindow.UpdateButtons();
	}
	
	public static void PurchaseUpgrade(IAPSkuItem item) { PurchaseUpgrade2((int)item.customValInt1); }
	
	/// <summary>
	/// Sets the upgrade to its maximum value and handles two follow-ups: removeAds refreshes the
	/// ads state, and allTemplars keeps its members in step.
	/// </summary>
	public static void PurchaseUpgrade2(int uprg)
	{
		UParam up = Upgrades.GetParam(uprg);
		Debug.Log(uprg+" "+up.maxVal);
		if (up) up.SetVal( up.maxVal ); else Debug.LogError("Error purchasing upgrade id: "+ uprg);
		if (uprg == (int)eUpgrade.removeAds ) AdsManager.UpdateRemovedAds();
		
		// Buying allTemplars maxes every member upgrade, then refreshes store prices if an
		// IAPManager exists.
		if (uprg==(int)eUpgrade.allTemplars)
		{
			foreach(eUpgrade u in UParam.allTemplarsUpgrades)
			{
				up=Upgrades.GetParam((int)u);
				up.SetVal( up.maxVal );
			}
			
			if (IAPManager.Instance() ) IAPManager.Instance().UpdateIAPItemsPrices();
		}
		else
		{
			//update allTemplars if bought all
			bool all = true;
			
			// Otherwise, if this purchase completes the templar set (every member at max),
			// allTemplars is marked maxed too, so buying the members one by one ends in the same
			// state as buying the bundle.
			foreach(eUpgrade u in UParam.allTemplarsUpgrades)
			{
				up=Upgrades.GetParam((int)u);
				if (up.GetVal()<up.maxVal)
				{
					all = false;
					break;
				}						
			}
			
			if (all)
			{
				up=Upgrades.GetParam((int)eUpgrade.allTemplars);
				up.SetVal( up.maxVal );
			}
			
		}
	}
	
	
	/// <summary>
	/// Chests are distinguished by SKU equality. A SKU that matches none of the three grants
	/// nothing.
	/// </summary>
	public static void PurchasePack(IAPSkuItem item)
	{
		if (item.sku == sku_hexheroes_epic_troops_pack)
		{
			// Because allTemplars is in the list, this loop also maxes every templar upgrade
			// through PurchaseUpgrade2.
			for (int i=0;i<epic_troops_pack_upgrades.Length;i++)
				 PurchaseUpgrade2( (int)epic_troops_pack_upgrades[i] );
			
			if (IAPManager.Instance() ) IAPManager.Instance().UpdateIAPItemsPrices();
		}
		else		
		if (item.sku == sku_hexheroes_starter_chest)
		{
	      		// Starter chest: 5 gems, 500 gold and 3 each of four scrolls (fire rain, healing,
	      		// stone golem, lava golem).
	      		Player.AddGems(5);
				Player.AddGold(500);			
				Player.GetScrolls().AddScroll(eScroll.fireRain, 3);
				Player.GetScrolls().AddScroll(eScroll.healing_200, 3);
				Player.GetScrolls().AddScroll(eScroll.golem_stone, 3);				
				Player.GetScrolls().AddScroll(eScroll.golem_lava, 3);
				UI_ScrollsWindow.UpdateButtons();
		}
		else
		if (item.sku == sku_hexheroes_adventurers_chest)
		{
			// Adventurer's chest gives the same scrolls as the starter chest at larger amounts: 10
			// gems, 1000 gold and 5 of each scroll.
			Player.AddGems(10);
			Player.AddGold(1000);
			Player.GetScrolls().AddScroll(eScroll.fireRain, 5);
				Player.GetScrolls().AddScroll(eScroll.healing_200, 5);
				Player.GetScrolls().AddScroll(eScroll.golem_stone, 5);				
				Player.GetScrolls().AddScroll(eScroll.golem_lava, 5);
				UI_ScrollsWindow.UpdateButtons();
		}
	}
	

}
