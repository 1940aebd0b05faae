using UnityEngine;
using Xunit;

/// <summary>
/// The computer's turn after the player ends his: enemy, friend, rage and creature parties
/// act by their AI settings, view ranges and the waypoints.
/// </summary>
public class AITests
{
	/// <summary>
	/// The goblins attack the militia that came into their view; the pikemen charmed into the rage
	/// party fight their own side; the friend walks the waypoints north; the unprovoked wolves let
	/// the knights stand out of their view until they are hit, then hunt.
	/// </summary>
	[Fact]
	public void ComputerPartiesActByTheirAISettings()
	{
		BattleTests.Start(eRace.human);
		Unit goblins = BattleTests.U(10), archers = BattleTests.U(12), raging = BattleTests.U(13);
		Unit friend = BattleTests.U(20), wolves = BattleTests.U(-2), militia = BattleTests.U(3), knights = BattleTests.U(6);
		BattleTests.U(11).Die(false);
		militia.TeleportTo(BattleTests.Hex(6, 6));
		raging.SetPartyByScroll(eParty.rage);
		Vector3 wolvesAt = wolves.GetPos();
		float archersHP = archers.HP;

		BattleTests.EndTurn();
		Assert.True(militia.HP < militia.GetMaxHP());
		Assert.Equal(1, Map.Distance(goblins.GetPos(), militia.GetPos()));
		Assert.True(archers.HP < archersHP);
		Assert.True(friend.GetPos().y > 1);
		Assert.Equal(wolvesAt, wolves.GetPos());

		BattleTests.NewTurn();
		knights.TeleportTo(BattleTests.Hex(13, 5));
		BattleTests.EndTurn();
		Assert.Equal(wolvesAt, wolves.GetPos());
		BattleTests.NewTurn();
		wolves.Hit(50, null, null, false);
		Assert.Equal(eParty.creatureAggressive, wolves.party);
		BattleTests.EndTurn();
		Assert.NotEqual(wolvesAt, wolves.GetPos());
		Assert.Equal(eParty.creatureAggressive, wolves.party);
	}
}
