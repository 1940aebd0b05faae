using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The mission script and the outcome: the conditions of the mission's MissionLogic nodes are
/// checked when a turn starts and trigger their actions; the victory window pays stars and gold and
/// the star is saved; losing the hero shows the defeat.
/// </summary>
public class MissionScriptTests
{
	/// <summary>
	/// Turn 2 shows the hint message; a player unit at the friend's waypoint makes the friend join the
	/// player, one at the last waypoint calls goblins out of the forest; with no enemy left the closing dialogue
	/// leads to the victory window with the reward, the mission's first star and the gold kept in the profile.
	/// </summary>
	[Fact]
	public void ScriptTriggersMessagesPartyChangeSpawnAndVictory()
	{
		string id = BattleTests.Start(eRace.human);
		Unit friend = BattleTests.U(20);
		BattleTests.U(6).TeleportTo(BattleTests.Hex(12, 2));
		BattleTests.U(5).TeleportTo(BattleTests.Hex(9, 9));
		BattleTests.EndTurn();
		BattleTests.NewTurn();
		Assert.Equal(2, Mission.turn);
		Assert.Equal(eParty.player, friend.party);
		Assert.Equal(Trl.Get("tM_Ambush"), Text("UI/Message/Text"));
		Assert.Equal(5, UnitManager.CountUnits(eParty.enemy));

		foreach (Unit u in UnitManager.GetUnits(eParty.enemy))
			u.Die(false);
		BattleTests.EndTurn();
		Player.AddGold(-Player.GetGold());
		Do("click StartTurn");
		Assert.Equal("Captain", Text("UI/Dialogue/Name"));
		Assert.False(UI_Victory.shown);
		Do("click DialogueClose");
		Assert.True(Find("VictoryWindow"));
		Assert.Contains("100 gold", Text("UI/VictoryUI/VictoryWindow/Text"));
		Assert.Equal(100 + 7 * 10, Player.GetGold());
		Assert.Equal(1, MissionManager.GetStars(id));
		Player.ClearAllMembers();
		Player.LoadFromDisk();
		Assert.Equal(1, MissionManager.GetStars(id));
		Assert.Equal(100 + 7 * 10, Player.GetGold());
	}

	/// <summary>The hero falls: the next turn starts with the defeat window and no star.</summary>
	[Fact]
	public void LosingTheHeroIsTheDefeat()
	{
		string id = BattleTests.Start(eRace.human);
		BattleTests.U(1).Die(false);
		BattleTests.EndTurn();
		Do("click StartTurn");
		Assert.True(Find("DefeatWindow"));
		Assert.False(Find("Ingame"));
		Assert.Equal(Trl.Get("tDefeatMsg"), Text("UI/VictoryUI/DefeatWindow/Text"));
		Assert.Equal(0, MissionManager.GetStars(id));
	}
}
