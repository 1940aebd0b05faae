using UnityEngine;
using Xunit;

/// <summary>
/// The rules the battles rest on, on the units of a mission: damage with armour, shields,
/// terrain, height, charge and pikes; move costs; scroll effects over the turns.
/// </summary>
public class RulesTests
{
	static Vector3 H(int x, int y) { return BattleTests.Hex(x, y); }

	/// <summary>
	/// Melee meets armour (and a forest's cover), arrows meet shields and gain or lose 5% a height
	/// unit; knights running straight at the goblins charge at 2.6 times their attack and ignore
	/// armour; pikes cut a charge to 0.3 and pikemen hit riders twice as hard.
	/// </summary>
	[Fact]
	public void DamageWithArmourShieldsHeightChargeAndPikes()
	{
		BattleTests.Start(eRace.human);
		Unit militia = BattleTests.U(3), crossbow = BattleTests.U(5), knights = BattleTests.U(6);
		Unit goblins = BattleTests.U(10), archers = BattleTests.U(12), pikemen = BattleTests.U(13);

		Assert.Equal(90, militia.GetTakenDamage(100, goblins), 3);
		militia.TeleportTo(H(4, 4));
		Assert.Equal(100 * 0.9f * 0.7f, militia.GetTakenDamage(100, goblins), 3);
		militia.TeleportTo(H(7, 8));
		Assert.Equal(100 * 0.9f * 1.1f, militia.GetTakenDamage(100, archers), 3);
		crossbow.TeleportTo(H(8, 8));
		Assert.Equal(100 * 0.9f, archers.GetTakenDamage(100, crossbow), 3);

		goblins.TeleportTo(H(7, 6));
		knights.StartCoroutine(knights.Move(new Vector3[] { H(7, 3), H(7, 4), H(7, 5) }));
		EngineHost.Wait(3);
		Assert.Equal(2.6f, knights.GetChargeMul(goblins), 3);
		Assert.Equal(0.3f, knights.GetChargeMul(pikemen), 3);
		Assert.Equal(2, pikemen.GetPikemanMul(knights));
		Assert.Equal(1, goblins.GetPikemanMul(knights));
		knights.StartCoroutine(knights.Attack(goblins, false));
		EngineHost.Wait(3);
		Assert.Equal(540 - 3 * 40 * 2.6f, goblins.HP, 2);
		Assert.Equal(1, pikemen.GetArmorMul(knights), 3);
		Assert.Equal(0.8f, pikemen.GetArmorMul(militia), 3);
	}

	/// <summary>
	/// A squad moves 4 hexes of plain (3 points a hex of its 12), 6 along the road (2 a hex); forest
	/// costs infantry 4 and bars riders; the high rock's cliff can't be climbed, only ridden up on the
	/// lift; a squad that has moved has only its remaining points.
	/// </summary>
	[Fact]
	public void MoveCostsTerrainAndHeights()
	{
		BattleTests.Start(eRace.human);
		Unit militia = BattleTests.U(3), knights = BattleTests.U(6);

		militia.TeleportTo(H(2, 11));
		Assert.Contains(H(6, 11), Reach(militia));
		Assert.DoesNotContain(H(7, 11), Reach(militia));
		militia.TeleportTo(H(11, 10));
		Assert.Contains(H(11, 4), Reach(militia));
		militia.TeleportTo(H(9, 12));
		Assert.Contains(H(10, 12), Reach(militia));
		knights.TeleportTo(H(9, 12));
		Assert.DoesNotContain(H(10, 12), Reach(knights));
		Assert.Contains(H(12, 12), Reach(knights));
		militia.TeleportTo(H(12, 3));
		Assert.DoesNotContain(H(11, 3), Reach(militia));
		militia.TeleportTo(H(8, 2));
		Assert.Contains(H(11, 3), Reach(militia));
		Assert.DoesNotContain(H(12, 3), Reach(militia));

		militia.TeleportTo(H(2, 11));
		militia.StartCoroutine(militia.Move(new Vector3[] { H(3, 11), H(4, 11) }));
		EngineHost.Wait(2);
		Assert.Contains(H(6, 11), Reach(militia));
		Assert.DoesNotContain(H(7, 11), Reach(militia));
	}

	static Vector3[] Reach(Unit u)
	{
		return Map.HexesToMove(u.GetPos(), u.type, u.MoveRange(), u.party, u);
	}

	/// <summary>
	/// Scrolls last their turns, counted on the turns of the party that cast them: regeneration
	/// heals 10 each turn (with the hero's own 5), haste gives a hex more, sharp weapons half more attack, freeze stops the
	/// squad; then each ends.
	/// </summary>
	[Fact]
	public void ScrollEffectsOverTurns()
	{
		BattleTests.Start(eRace.human);
		Unit hero = BattleTests.U(1), knights = BattleTests.U(6), militia = BattleTests.U(3);
		hero.Hit(200, null, null, false);
		hero.AddScroll((int)eScroll.reg_10);
		knights.AddScroll((int)eScroll.haste_3);
		knights.AddScroll((int)eScroll.weaponDamage50);
		militia.AddScroll((int)eScroll.freeze, 2);
		Assert.Equal(18 + 3, knights.MoveRange());
		Assert.Equal(40 * 1.5f, knights.GetAttack());
		Assert.False(militia.CanDoSomething());

		int[] heroHP = { 200 + 10 + 5, 200 + 20 + 10, 200 + 30 + 15, 200 + 30 + 20 };
		for (int turn = 0; turn < 4; turn++)
		{
			BattleTests.EndTurn();
			BattleTests.NewTurn();
			Assert.Equal(heroHP[turn], hero.GetHP());
			Assert.Equal(turn < 2, knights.HasScroll(eScroll.haste_3));
			Assert.Equal(turn < 1, !militia.CanDoSomething());
		}
		Assert.Equal(18, knights.MoveRange());
		Assert.Equal(40, knights.GetAttack());
		Assert.False(hero.HasScroll(eScroll.reg_10));
	}
}
