using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The map objects of a battle: the chest on the high rock reached by the lift, the gate, the
/// teleport, the hero's regeneration and the goblin hero's spirit.
/// </summary>
public class MapObjectTests
{
	/// <summary>
	/// The hero rides the lift up to the chest, whose window shows the loot given to the mission; a
	/// squad in front of the enemy's gate captures it for the player, and it opens; the teleport
	/// brings a militia squad of the army into the battle for its cost in gold; the wounded hero
	/// regenerates when the turn ends.
	/// The teleport offers only the army of the race played (the new profile has units of each race).
	/// </summary>
	[Fact]
	public void ChestLiftGateAndTeleport()
	{
		BattleTests.Start(eRace.human);
		Unit hero = BattleTests.U(1);
		Gate gate = (Gate)Object.FindObjectOfType(typeof(Gate));
		Lift lift = (Lift)Object.FindObjectOfType(typeof(Lift));
		Assert.True(gate.unit.IsObstacle());

		hero.Hit(100, null, null, false);
		hero.TeleportTo(BattleTests.Hex(8, 2));
		Do("hex 8 2");
		BattleTests.Twice(11, 3);
		Assert.Equal(BattleTests.Hex(11, 3), hero.GetPos());
		Assert.True(lift.platform.position.y > 12);
		Assert.True(Find("ChestWindow"));
		Assert.Equal(1, Mission.GetScrolls().GetScrollAmount(eScroll.fireRain));
		Assert.Equal(2, Mission.GetScrolls().GetScrollAmount(eScroll.healing_100));
		Assert.InRange(Mission.gold, 50, 99);
		Do("click ChestClose");
		EngineHost.Frames(3);
		Assert.Null(Object.FindObjectOfType(typeof(Chest)));

		int gold = Mission.gold;
		Do("hex 2 1");
		foreach (UI_UnitSlot slot in Object.FindObjectsOfType(typeof(UI_UnitSlot)))
			Assert.Equal("Militia", slot.uName.text);
		Do("click UnitSlot(Clone)#1");
		Do("click TeleportYes");
		EngineHost.Wait(1);
		Unit brought = UnitManager.GetUnitAt(BattleTests.Hex(2, 1));
		Assert.Equal(eUpgrade.human_Militia, brought.upgrade);
		Assert.Equal(eParty.player, brought.party);
		Assert.Equal(gold - brought.teleportCost, Mission.gold);

		BattleTests.U(6).TeleportTo(BattleTests.Hex(5, 6));
		BattleTests.EndTurn();
		Assert.Equal(300 + 5, hero.GetHP());
		Assert.Equal(eParty.player, gate.unit.party);
		Assert.Equal(Trl.Get("tGateCaptured"), Text("UI/Message/Text"));
		BattleTests.NewTurn();
		Assert.False(gate.unit.IsObstacle());
	}

	/// <summary>
	/// The goblin hero leaves a spirit on the hex it starts its move from; the spirit goes away when
	/// the turn ends.
	/// </summary>
	[Fact]
	public void GoblinHeroLeavesASpiritForTheTurn()
	{
		BattleTests.Start(eRace.greenskin);
		Do("hex 4 2");
		BattleTests.Twice(4, 4);
		Unit spirit = UnitManager.GetUnitAt(BattleTests.Hex(4, 2));
		Assert.Equal(eUnitIdentifier.GoblinSpirit, spirit.uIdentifier);
		Assert.Equal(eParty.player, spirit.party);
		BattleTests.EndTurn();
		Assert.False(spirit.IsAlive());
	}
}
