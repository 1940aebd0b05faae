using UnityEngine;
using Xunit;
using static TestKit;

public class StoreTests
{
	/// <summary>
	/// The base's store lists the products with their prices; a click on a buy button buys through
	/// IAPManager: the billing stand-in answers unpaid and no gems come; after its test pay call the
	/// same click grants the gems.
	/// </summary>
	[Fact]
	public void BuyIsRefusedUnpaidThenGrantsGemsWhenPaid()
	{
		Start("Base_human");
		Click("OpenPremiumMarket");
		Assert.Equal("$0.99", Text("Buy_gems_2"));
		Assert.Equal("$1.99", Text("Buy_remove_ads"));
		int gems = Player.GetGems();

		Click("Buy_gems_3");
		EngineHost.Frames(3);
		Assert.Equal(gems, Player.GetGems());

		Reign.InAppPurchaseManager.TestPayNextBuy();
		Click("Buy_gems_3");
		EngineHost.Frames(3);
		Assert.Equal(gems + 3, Player.GetGems());
	}
}
