using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// Scrolls and potions in battle: the selected hero's window lists the player's stock, a
/// scroll is picked, aimed at its marked hexes and cast; the stock goes down and the effects run per
/// turn.
/// </summary>
public class ScrollTests
{
	// The count shown on the n-th icon of the scrolls window (the icons are sorted by scroll id).
	static string IconCount(int n)
	{
		return ((TextMesh)Program.Find("ScrollIcon(Clone)#" + n).GetComponentInChildren(typeof(TextMesh))).text;
	}

	/// <summary>
	/// A healing potion heals the wounded militia once a turn (a second cast is refused), a shield
	/// scroll protects the hero for its turns, fire rain takes two taps (the area, then the cast) and
	/// burns the goblins under it.
	/// </summary>
	[Fact]
	public void HeroCastsPotionShieldAndFireRain()
	{
		BattleTests.Start(eRace.human);
		Player.GetScrolls().AddScroll(eScroll.healing_100, 2);
		Player.GetScrolls().AddScroll(eScroll.shield_50, 1);
		Player.GetScrolls().AddScroll(eScroll.fireRain, 1);
		Unit hero = BattleTests.U(1), militia = BattleTests.U(3), goblins = BattleTests.U(10);
		militia.Hit(300, null, null, false);

		Do("hex 4 2");
		Do("click ScrollsOpen");
		Assert.Equal("2", IconCount(3));
		Do("click ScrollIcon(Clone)#3");
		Do("hex 5 3");
		Assert.Equal(400, militia.GetHP());
		Assert.Equal(-1, Mission.GetScrolls().GetScrollAmount(eScroll.healing_100));
		Do("hex 4 2");
		Do("click ScrollsOpen");
		Assert.Equal("1", IconCount(3));
		Do("click ScrollIcon(Clone)#3");
		Assert.Contains(Trl.Get("tCantCastInThisTurn"), Text("UI/UnitWindow/Name"));

		BattleTests.EndTurn();
		BattleTests.NewTurn();
		Do("hex 4 2");
		Do("click ScrollsOpen");
		Do("click ScrollIcon(Clone)#2");
		Do("hex 4 2");
		Assert.True(hero.HasScroll(eScroll.shield_50));
		Assert.Equal(1 - (30 + 50) / 100f, hero.GetArmorMul(goblins), 3);
		for (int turn = 0; turn < 3; turn++)
		{
			BattleTests.EndTurn();
			BattleTests.NewTurn();
		}
		Assert.False(hero.HasScroll(eScroll.shield_50));

		goblins.TeleportTo(BattleTests.Hex(5, 5));
		float hp = goblins.HP;
		Do("hex 4 2");
		Do("click ScrollsOpen");
		Do("click ScrollIcon(Clone)#1");
		Do("hex 5 5");
		Assert.Equal(hp, goblins.HP);
		Do("hex 5 5");
		EngineHost.Wait(5);
		Assert.Equal(hp - 100, goblins.HP);
		Assert.Equal(-1, Mission.GetScrolls().GetScrollAmount(eScroll.fireRain));
	}
}
