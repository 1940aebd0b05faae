/*
 * Builds each race's base scene from code. RegisterBase ties one scene name per race to BuildBase.
 * BuildBase first lays out the cameras, a ground collider, the in-game button bar and the UI_Base
 * node. It then builds the five base windows, stores them in UI_Base.uiWindows, and gives each
 * entry its own open button. The base windows start inactive, and their close buttons are handed
 * the in-game node to show again, so the bar and an open window take turns. The 3D part comes
 * last: a campfire, then the race's houses in a row with labels, spawn points, team, flag and,
 * after the first house, a build sign.
 */
using UnityEngine;

/// <summary>
/// A race's base (LoadingLevel.levelBasePrefix + race): two houses of the race's units on the
/// ground (BaseHouse: a click opens UI_House to build, upgrade or recruit; the recruited units
/// stand beside it; ConstructHouseButton marks one not built yet; a flag in the team colours),
/// their name labels (ShowBaseLabels), a campfire (HideOnLowQuality, AmbientSound),
/// the in-game buttons (UI_Ingame: the windows of UI_Base by ClickOpenBaseUIWindow, skirmish,
/// multiplayer, map, menu, settings, rewarded videos), the army's icons (UI_UnitsWindow), the unit
/// window (ClickUnitInBase), and the windows: upgrades (UI_Upgrades), jeweller (UI_Jeveler),
/// store (IAP_click_Purchase), scroll and potion shops (UI_ShopItem), hints (BaseTasks, Message),
/// settings and a message box.
/// </summary>
public static partial class Scenes
{
	static void RegisterBase()
	{
		// The lambda captures the foreach variable, which C# makes fresh on every pass, so each
		// registered builder keeps its own race rather than the last one.
		foreach (eRace race in new eRace[] { eRace.human, eRace.greenskin, eRace.elf, eRace.dwarf })
			EngineHost.RegisterScene(LoadingLevel.levelBasePrefix + race, () => BuildBase(race));
	}

	// the houses (first built at the start) and the upgrades window's entries of each race
	static eUpgrade[] BaseHouses(eRace race)
	{
		// Any race without its own case, human included, falls through to the human pair below.
		switch (race)
		{
			case eRace.greenskin: return new eUpgrade[] { eUpgrade.greenskin_Melee, eUpgrade.greenskin_Bow };
			case eRace.elf: return new eUpgrade[] { eUpgrade.elf_Sword, eUpgrade.elf_Archer };
			case eRace.dwarf: return new eUpgrade[] { eUpgrade.dwarf_Hammer, eUpgrade.dwarf_Rifle };
		}
		return new eUpgrade[] { eUpgrade.human_Militia, eUpgrade.human_Crossbow };
	}

	static eUpgrade[] BaseUpgrades(eRace race)
	{
		// Only elf has ids of its own. Human adds the team size, shield bearer and templar
		// entries. Every other race, greenskin and dwarf included, lists the human_ ids.
		if (race == eRace.elf)
			return new eUpgrade[] { eUpgrade.elf_ArmySize, eUpgrade.elf_ScrollCount, eUpgrade.elf_ScrollRange, eUpgrade.elf_ExtraMissionGold, eUpgrade.removeAds };
		if (race == eRace.human)
			return new eUpgrade[] { eUpgrade.human_ArmySize, eUpgrade.human_TeamSize, eUpgrade.human_ScrollCount, eUpgrade.human_ScrollRange,
				eUpgrade.human_ExtraMissionGold, eUpgrade.removeAds, eUpgrade.human_ShieldBearerP, eUpgrade.allTemplars };
		return new eUpgrade[] { eUpgrade.human_ArmySize, eUpgrade.human_ScrollCount, eUpgrade.human_ScrollRange, eUpgrade.human_ExtraMissionGold, eUpgrade.removeAds };
	}

	static void BuildBase(eRace race)
	{
		// The object MenuKit.Cameras returns is the parent of every UI node built below, and its x
		// is reused to place the unit icon template.
		GameObject ui = MenuKit.Cameras(new Vector3(0, 10, -30));
		MenuKit.Managers();
		GameObject ground = new GameObject("Ground");
		// The box is 1 thick and centred at y -0.5, so its top face is y 0; centred at z 20, its
		// depth of 200 spans z -80 to 120.
		ground.layer = LayerMask.NameToLayer("ground");
		((BoxCollider)ground.AddComponent(typeof(BoxCollider))).size = new Vector3(200, 1, 200);
		ground.transform.position = new Vector3(0, -0.5f, 20);

		GameObject ingame = MenuKit.Node("Ingame", ui, 0);
		ingame.AddComponent(typeof(UI_Ingame));
		// UI_Base is kept in ub so its uiWindows can be filled once the windows exist; the
		// skirmish and multiplayer buttons send their handlers to this same object.
		GameObject uiBase = MenuKit.Node("Base", ui, 0);
		UI_Base ub = (UI_Base)uiBase.AddComponent(typeof(UI_Base));
		uiBase.AddComponent(typeof(BaseTasks));
		uiBase.AddComponent(typeof(ClickUnitInBase));
		uiBase.AddComponent(typeof(AddRemoveLayer));
		MenuKit.GoldGems(ingame);
		// The jeweller is built first because Upgrades takes it for its get-gems button, and the
		// same object is then registered as the Jeweler window, so both routes open one window.
		GameObject jeweler = Jeweler(ui, ingame);
		ub.uiWindows = new BaseUIWindow[] {
			BaseWindow(eBaseUIWindow.Upgrades, Upgrades(ui, ingame, race, jeweler)),
			BaseWindow(eBaseUIWindow.Jeweler, jeweler),
			BaseWindow(eBaseUIWindow.PremiumMarket, Market(ui, ingame)),
			BaseWindow(eBaseUIWindow.ShopScrolls, Shop("ShopScrolls", ui, ingame, eScroll.fireRain, eScroll.rage, eScroll.freeze)),
			BaseWindow(eBaseUIWindow.ShopPotions, Shop("ShopPotions", ui, ingame, eScroll.healing_50, eScroll.healing_100, eScroll.haste_3)) };
		// One open button per registered window, named and labelled from its type: Upgrades gives
		// OpenUpgrades with the key tUpgrades, and ClickOpenBaseUIWindow on that button holds the
		// type.
		foreach (BaseUIWindow w in ub.uiWindows)
		{
			GameObject b = MenuKit.Button("Open" + w.type, ingame, "t" + w.type, null, "Click");
			((ClickOpenBaseUIWindow)b.AddComponent(typeof(ClickOpenBaseUIWindow))).windowType = w.type;
			// Only the two shops get a keyboard shortcut: scrolls answer MagesGuild, potions
			// AlchemistsGuild.
			if (w.type == eBaseUIWindow.ShopScrolls || w.type == eBaseUIWindow.ShopPotions)
				Key(b, w.type == eBaseUIWindow.ShopScrolls ? KbdShortcut.MagesGuild : KbdShortcut.AlchemistsGuild);
		}
		Key(MenuKit.Button("Skirmish", ingame, "tSkirmish", uiBase, "OnEnterSkirmish"), KbdShortcut.SkirmishMap);
		MenuKit.Button("Multiplayer", ingame, "tMultiplayer", uiBase, "OnEnterMultiplayer");
		// Key returns the object it was given, so SetupMapScene is added to the load button
		// itself, whose own level name is left empty.
		Key(MenuKit.LoadButton("Map", ingame, "tMap", "").gameObject, KbdShortcut.MissionsMap).AddComponent(typeof(SetupMapScene));
		MenuKit.LoadButton("MainMenu", ingame, "tMainMenu", LoadingLevel.levelMainMenu);
		MenuKit.Button("Settings", ingame, "tSettings", null, null, ingame, MenuKit.Settings(ui, ingame, ingame));
		// Four rewarded videos: 100 gold, 1 gem, 1 fireRain scroll and 1 healing_50 potion; the
		// two currency rewards carry eScroll.none.
		Video(ingame, eVideoRewardType.gold, 100, eScroll.none);
		Video(ingame, eVideoRewardType.gem, 1, eScroll.none);
		Video(ingame, eVideoRewardType.scroll, 1, eScroll.fireRain);
		Video(ingame, eVideoRewardType.potion, 1, eScroll.healing_50);

		// The icon is a template under the units window, placed 9.5 left of the UI root in world x
		// and at y -5, with a MeshRenderer and an empty text child.
		UI_UnitsWindow units = (UI_UnitsWindow)MenuKit.Node("UnitsWindow", ingame, 0).AddComponent(typeof(UI_UnitsWindow));
		units.iconPrefab = MenuKit.Node("UnitIcon", units.gameObject, 0);
		units.iconPrefab.transform.position = new Vector3(ui.transform.position.x - 9.5f, -5, 0);
		units.iconPrefab.AddComponent(typeof(MeshRenderer));
		((UI_UnitIcon)units.iconPrefab.AddComponent(typeof(UI_UnitIcon))).text = MenuKit.Text("Text", units.iconPrefab, "");

		House(ui, ingame);
		UnitWindowObject(ui);
		// Fold and unfold both send Clicked to the message object; only the unfold button is
		// stored on Message.
		GameObject msg = MenuKit.Node("Message", ui, -1);
		Message m = (Message)msg.AddComponent(typeof(Message));
		m.text = MenuKit.Text("MessageText", msg, "");
		m.bkg = MenuKit.Text("MessageBkg", msg, "").gameObject;
		m.buttonUnfold = MenuKit.Button("MessageUnfold", msg, "tUnfold", msg, "Clicked");
		MenuKit.Button("MessageFold", msg, "tFold", msg, "Clicked");
		MenuKit.MessageBox(ui);

		Campfire(new Vector3(6, 0, -6));
		GameObject labels = new GameObject("BuildingLabels");
		labels.AddComponent(typeof(ShowBaseLabels));
		eUpgrade[] houses = BaseHouses(race);
		// Houses stand 12 apart along x, the first at (0, 2, 0) and the second at (12, 2, 0), each
		// with its label 4 higher at y 6. The collider of 6 by 4 by 6 around y 2 reaches from the
		// ground's top at y 0 up to y 4. Each label's text comes from the key tUpgrade_ followed
		// by the upgrade's number and _H.
		for (int i = 0; i < houses.Length; i++)
		{
			GameObject h = new GameObject("House_" + houses[i]);
			h.transform.position = new Vector3(i * 12, 2, 0);
			GameObject label = new GameObject("Label_" + houses[i]);
			label.transform.parent = labels.transform;
			label.transform.position = h.transform.position + new Vector3(0, 4, 0);
			label.AddComponent(typeof(MeshRenderer));
			((TextMesh)label.AddComponent(typeof(TextMesh))).text = Trl.Get("tUpgrade_" + (int)houses[i] + "_H");
			((BoxCollider)h.AddComponent(typeof(BoxCollider))).size = new Vector3(6, 4, 6);
			BaseHouse bh = (BaseHouse)h.AddComponent(typeof(BaseHouse));
			bh.upgrade = houses[i];
			// The spawn point is local (0, -2, -10), so with the house at y 2 it sits at ground
			// height, 10 toward negative z from the house.
			bh.spawnUnitPos = new GameObject("Spawn").transform;
			bh.spawnUnitPos.parent = h.transform;
			bh.spawnUnitPos.localPosition = new Vector3(0, -2, -10);
			((Team)h.AddComponent(typeof(Team))).team = TeamColorManager.raceIndex[(int)race];
			GameObject flag = new GameObject("Flag");
			flag.transform.parent = h.transform;
			flag.AddComponent(typeof(MeshRenderer));
			flag.AddComponent(typeof(TeamColors));
			// Only houses after the first get a build sign, 3 above the house's centre and
			// carrying the house's upgrade.
			if (i > 0)
			{
				GameObject sign = new GameObject("BuildSign");
				sign.transform.parent = h.transform;
				sign.transform.localPosition = new Vector3(0, 3, 0);
				sign.AddComponent(typeof(MeshRenderer));
				((ConstructHouseButton)sign.AddComponent(typeof(ConstructHouseButton))).upgrade = houses[i];
			}
		}
	}

	/// <summary>
	/// Pairs a window type with its object for UI_Base.uiWindows.
	/// </summary>
	static BaseUIWindow BaseWindow(eBaseUIWindow type, GameObject window)
	{
		BaseUIWindow w = new BaseUIWindow();
		w.type = type;
		w.window = window;
		return w;
	}

	/// <summary>
	/// The shared shell of the jeweller, store and shops: an inactive node whose close button, also
	/// on the Back key, is given the window and the in-game node as its last two arguments.
	/// </summary>
	static GameObject BaseWindowNode(string name, GameObject ui, GameObject ingame)
	{
		GameObject win = MenuKit.Node(name, ui, -1);
		win.SetActive(false);
		Key(MenuKit.Button("Close" + name, win, "tClose", null, null, win, ingame), KbdShortcut.Back);
		return win;
	}

	// UI_Upgrades: the list of UpgradeButtons, the description with its upgrade (gems), buy (store)
	// and get gems (jeweller) buttons, and the restore purchases button
	static GameObject Upgrades(GameObject ui, GameObject ingame, eRace race, GameObject jeweler)
	{
		// Built by hand because its close button lives inside the button list, so it goes with the
		// list whenever the description replaces it.
		GameObject win = MenuKit.Node("Upgrades", ui, -1);
		win.SetActive(false);
		UI_Upgrades u = (UI_Upgrades)win.AddComponent(typeof(UI_Upgrades));
		u.ingameUI = ingame;
		u.buttons = MenuKit.Node("UpgradeButtons", win, 0);
		// One button per entry of BaseUpgrades, with an empty label, a Text and a Purchased child,
		// and an UpgradeButton holding the id.
		foreach (eUpgrade id in BaseUpgrades(race))
		{
			GameObject b = MenuKit.Button("Upgrade_" + id, u.buttons, "", null, "Click");
			((UpgradeButton)b.AddComponent(typeof(UpgradeButton))).id = id;
			MenuKit.Text("Text", b, "");
			MenuKit.Node("Purchased", b, 0);
		}
		Key(MenuKit.Button("CloseUpgrades", u.buttons, "tClose", null, null, win, ingame), KbdShortcut.Back);
		GameObject d = u.descriptionWindow = MenuKit.Node("Description", win, 0);
		u.icon = (Renderer)MenuKit.Node("Icon", d, 0).AddComponent(typeof(MeshRenderer));
		u.descriptionTitle = MenuKit.Text("Title", d, "");
		u.descriptionLevel = MenuKit.Text("Level", d, "");
		u.descriptionCost = MenuKit.Text("Cost", d, "");
		u.descriptionText = MenuKit.Text("Text", d, "");
		u.priceText = MenuKit.Text("Price", d, "");
		u.unitWindow = MenuKit.Node("UnitInfo", d, 0);
		u.unit1Text = MenuKit.Text("Unit1", u.unitWindow, "");
		u.unit2Text = MenuKit.Text("Unit2", u.unitWindow, "");
		// UpgradeNow sends the window's UpgradeNow handler and is given the description and the
		// list, as BackToUpgrades is without buying; GetGems is given this window and the
		// jeweller.
		u.upgradeButton = MenuKit.Button("UpgradeNow", d, "tUpgradeNow", win, "UpgradeNow", d, u.buttons);
		u.buyButton = MenuKit.Button("BuyPremium", d, "", null, "Click");
		u.buyButton.AddComponent(typeof(IAP_click_Purchase));
		u.getGemButton = MenuKit.Button("GetGems", d, "tGetGems", null, null, win, jeweler);
		Key(MenuKit.Button("BackToUpgrades", d, "tBack", null, null, d, u.buttons), KbdShortcut.Back);
		// Restore purchases sits on the window itself, outside both the list and the description.
		u.restorePurchasesButton = MenuKit.Button("RestorePurchases", win, "tRestorePurchases", win, "OnClickRestorePurchases");
		return win;
	}

	static GameObject Jeweler(GameObject ui, GameObject ingame)
	{
		GameObject win = BaseWindowNode("Jeweler", ui, ingame);
		UI_Jeveler j = (UI_Jeveler)win.AddComponent(typeof(UI_Jeveler));
		j.text = MenuKit.Text("BuyInfo", win, "");
		j.textSell = MenuKit.Text("SellInfo", win, "");
		MenuKit.Button("BuyGem", win, "tBuyGem", win, "Buy");
		MenuKit.Button("SellGem", win, "tSellGem", win, "Sell");
		return win;
	}

	// the store: a buy button (its label is the price) for every product of IAPSku
	static GameObject Market(GameObject ui, GameObject ingame)
	{
		GameObject win = BaseWindowNode("Market", ui, ingame);
		// Each name drops IAPSku.prefix from the sku, so the prefix followed by X gives Buy_X; a
		// sku shorter than the prefix makes Substring throw.
		foreach (IAPSkuItem item in IAPSku.GetAllItems())
		{
			GameObject b = MenuKit.Button("Buy_" + item.sku.Substring(IAPSku.prefix.Length), win, "", null, "Click");
			((IAP_click_Purchase)b.AddComponent(typeof(IAP_click_Purchase))).sku = item.sku;
		}
		return win;
	}

	static GameObject Shop(string name, GameObject ui, GameObject ingame, params eScroll[] ids)
	{
		GameObject win = BaseWindowNode(name, ui, ingame);
		foreach (eScroll id in ids)
		{
			// The label key is tScroll_ with the scroll's number; the price and count texts are
			// children for UI_ShopItem.
			GameObject b = MenuKit.Button("Buy_" + id, win, "tScroll_" + (int)id, null, "Buy");
			UI_ShopItem s = (UI_ShopItem)b.AddComponent(typeof(UI_ShopItem));
			s.id = id;
			s.priceText = MenuKit.Text("Price", b, "");
			s.countText = MenuKit.Text("Count", b, "");
		}
		return win;
	}

	static void Video(GameObject ingame, eVideoRewardType type, int amount, eScroll scroll)
	{
		// The node is named Video_ plus the type, and its Watch_ button sends Click back to that
		// node, where VideoReward holds type, amount and scroll.
		VideoReward v = (VideoReward)MenuKit.Node("Video_" + type, ingame, 0).AddComponent(typeof(VideoReward));
		v.type = type;
		v.amount = amount;
		v.scroll = scroll;
		v.button = MenuKit.Button("Watch_" + type, v.gameObject, "tWatchVideo_" + type, v.gameObject, "Click");
	}

	// UI_House (hides itself on Awake until a house is clicked)
	static void House(GameObject ui, GameObject ingame)
	{
		// Left active, unlike the base windows. Build and upgrade both send Upgrade to the window,
		// recruit sits in the soldier box, and progressMat starts empty.
		GameObject win = MenuKit.Node("House", ui, -1);
		UI_House h = (UI_House)win.AddComponent(typeof(UI_House));
		h.ingameUI = ingame;
		h.textName = MenuKit.Text("Name", win, "");
		h.textDescription = MenuKit.Text("Description", win, "");
		h.uPrice = MenuKit.Text("UpgradePrice", win, "");
		h.soldierBox = MenuKit.Node("Soldier", win, 0);
		h.textSName = MenuKit.Text("SoldierName", h.soldierBox, "");
		h.textSoldier = MenuKit.Text("SoldierInfo", h.soldierBox, "");
		h.rPrice = MenuKit.Text("RecruitPrice", h.soldierBox, "");
		h.portrait = (Renderer)MenuKit.Node("Portrait", h.soldierBox, 0).AddComponent(typeof(MeshRenderer));
		h.unit1Text = MenuKit.Text("Unit1", h.soldierBox, "");
		h.unit2Text = MenuKit.Text("Unit2", h.soldierBox, "");
		h.upgradeButton = MenuKit.Button("UpgradeHouse", win, "tUpgrade", win, "Upgrade");
		h.buildButton = MenuKit.Button("BuildHouse", win, "tBuild", win, "Upgrade");
		h.recruitButton = MenuKit.Button("Recruit", h.soldierBox, "tRecruit", win, "Recruit");
		h.progressMat = new Material[0];
		Key(MenuKit.Button("CloseHouse", win, "tClose", null, null, win, ingame), KbdShortcut.Back);
	}

	static void UnitWindowObject(GameObject ui)
	{
		// Every part UnitWindow refers to sits under the one UnitWindow node.
		GameObject go = MenuKit.Node("UnitWindow", ui, -1);
		UnitWindow w = (UnitWindow)go.AddComponent(typeof(UnitWindow));
		w.text = MenuKit.Text("UnitName", go, "");
		w.text2 = MenuKit.Text("UnitInfo", go, "");
		w.bkg = MenuKit.Text("UnitBkg", go, "").gameObject;
		w.portrait = (Renderer)MenuKit.Node("UnitPortrait", go, 0).AddComponent(typeof(MeshRenderer));
		w.progress = (Renderer)MenuKit.Node("UnitProgress", go, 0).AddComponent(typeof(MeshRenderer));
	}
}
