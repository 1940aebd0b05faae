/*
 * Drives the human base scene through TestKit's Start, Click, Text and Find helpers and checks
 * Player state after each click. The first test shows that the scene begins with one gem, since
 * paying the one-gem cost leaves zero, and later tests rely on that single gem being spent by the
 * first gem purchase.
 */
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The host's human base: upgrades for gems, houses and the army, the
/// jeweller and the scroll shop; each refused when gems or gold are short.
/// </summary>
public class BaseTests
{
	[Fact]
	public void UpgradeIsBoughtWithGemsAndRefusedWhenGemsAreShort()
	{
		Start("Base_human");
		Click("OpenUpgrades");
		Click("Upgrade_human_TeamSize");
		Assert.Equal("Cost: 1 gem", Text("Cost"));
		Click("UpgradeNow");
		Assert.Equal(1, Player.GetUpgrade(eUpgrade.human_TeamSize));
		Assert.Equal(7, Player.GetTeamSize(eParty.player));
		Assert.Equal(0, Player.GetGems());

		Click("Upgrade_human_ArmySize");
		// With no gems left, the army upgrade panel offers GetGems instead of UpgradeNow, and the
		// level stays at 1, so no purchase happened.
		Assert.Null(Find("UpgradeNow"));
		Assert.NotNull(Find("GetGems"));
		Assert.Equal(1, Player.GetUpgrade(eUpgrade.human_ArmySize));
	}

	[Fact]
	public void HouseRecruitsForGoldIsBuiltForGemsAndItsUnitsStandInTheBase()
	{
		Start("Base_human");
		// Ten frames let the base spawn its units before they are counted.
		EngineHost.Frames(10);
		Assert.Single(UnitManager.GetUnits(eParty.player));
		Assert.Equal("Militia\n6", Text("UI/Ingame/UnitsWindow/UnitIcon(Clone)/Text"));

		Click("House_human_Militia");
		// The price is read from the panel rather than fixed in the test, and the first Recruit
		// below succeeds with whatever gold Start gave.
		int price = int.Parse(Text("RecruitPrice"));
		Click("Recruit");
		Assert.Equal(1, Player.GetUnitsCount(eUpgrade.human_Militia));
		Click("CloseHouse");

		// Gold is set to the price plus 25, so a second recruit at the same price must leave
		// exactly 25.
		Player.SetGold(price + 25);
		Click("House_human_Militia");
		Click("Recruit");
		Assert.Equal(2, Player.GetUnitsCount(eUpgrade.human_Militia));
		Assert.Equal(25, Player.GetGold());
		EngineHost.Frames(10);
		Assert.Equal(2, UnitManager.GetUnits(eParty.player).Length);

		Click("House_human_Crossbow");
		Click("BuildHouse");
		Assert.Equal(1, Player.GetUpgrade(eUpgrade.human_Crossbow));
		Assert.Equal(0, Player.GetGems());
		// Building spent the only gem, so UpgradeHouse is refused and the level stays at 1.
		Click("House_human_Crossbow");
		Click("UpgradeHouse");
		Assert.Equal(1, Player.GetUpgrade(eUpgrade.human_Crossbow));
	}

	[Fact]
	public void JewellerTradesGemsAndShopSellsScrollsForGold()
	{
		Start("Base_human");
		Click("OpenJeweler");
		// The refusal text shows the buy did not go through, so the one gem counted here is the
		// starting one.
		Click("BuyGem");
		Assert.Equal(1, Player.GetGems());
		Assert.EndsWith("Not enough gold.", Text("BuyInfo"));
		// Selling that gem yields 200 gold, and a second sale at zero gems is refused.
		Click("SellGem");
		Assert.Equal(0, Player.GetGems());
		Assert.Equal(200, Player.GetGold());
		Click("SellGem");
		Assert.EndsWith("Not enough gems.", Text("SellInfo"));
		Click("CloseJeweler");

		Click("OpenShopScrolls");
		// Three buys land only two scrolls: the 200 gold covers exactly two, and the third opens
		// the message box.
		Click("Buy_fireRain");
		Click("Buy_fireRain");
		Click("Buy_fireRain");
		Assert.Equal(2, Player.GetScrolls().GetScrollAmount(eScroll.fireRain));
		Assert.Equal(0, Player.GetGold());
		Assert.Equal("Not enough gold.", Text("UI/MessageBox/Text"));
	}
}
