using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The mission save: made when each turn starts, continued from the campaign map after
/// leaving, the turn restarted from it, the earlier one put back when the turn starts in defeat;
/// and what the save keeps.
/// </summary>
public class MissionSaveTests
{
	static void LeaveAndContinue()
	{
		Do("click Exit");
		Do("click ExitYes");
		EngineHost.Wait(2);
		Assert.Equal("Base_human", Application.loadedLevelName);
		Do("load Map_human");
		Do("click Pin_" + Player.currentMission);
		Do("click Continue");
		EngineHost.Wait(2);
		Assert.Equal(Player.currentMission, Application.loadedLevelName);
		BattleTests.NewTurn();
	}

	/// <summary>
	/// The knights move, the player leaves and continues: the turn starts again from its save, the
	/// knights where the turn began; they move again and the turn is restarted: back again.
	/// </summary>
	[Fact]
	public void SavedEachTurnContinuedAfterLeavingAndTurnRestarted()
	{
		BattleTests.Start(eRace.human);
		Assert.True(SaveLoadManager.HasSave());
		Do("hex 7 2");
		BattleTests.Twice(7, 6);
		Assert.Equal(BattleTests.Hex(7, 6), BattleTests.U(6).GetPos());

		LeaveAndContinue();
		Assert.Equal(1, Mission.turn);
		Assert.Equal(BattleTests.Hex(7, 2), BattleTests.U(6).GetPos());
		Assert.Equal(6, UnitManager.CountUnits(eParty.player));

		Do("hex 7 2");
		BattleTests.Twice(7, 6);
		Do("click RestartTurn");
		EngineHost.Wait(1);
		BattleTests.NewTurn();
		Assert.Equal(BattleTests.Hex(7, 2), BattleTests.U(6).GetPos());
	}

	/// <summary>The turn that starts in defeat leaves the save of the turn before in place.</summary>
	[Fact]
	public void DefeatPutsTheEarlierSaveBack()
	{
		BattleTests.Start(eRace.human);
		string before = SaveLoadManager.GetCurrentSavedMissionSave();
		BattleTests.U(1).Die(false);
		BattleTests.EndTurn();
		Do("click StartTurn");
		Assert.True(UI_Victory.IsDefeatVisible());
		Assert.Equal(before, SaveLoadManager.GetCurrentSavedMissionSave());
	}

	/// <summary>
	/// The save keeps the turn, step, gold and script nodes, the opened chest, the captured and hit gate, the
	/// units' HP, men and parties and their scrolls' turns; continuing brings all of them back.
	/// </summary>
	[Fact]
	public void SaveKeepsTheMissionState()
	{
		BattleTests.Start(eRace.human);
		Unit hero = BattleTests.U(1);
		hero.AddScroll((int)eScroll.shield_50, 2);
		BattleTests.U(3).Hit(250, null, null, false);
		BattleTests.U(6).TeleportTo(BattleTests.Hex(5, 6));
		Gate gate = (Gate)Object.FindObjectOfType(typeof(Gate));
		gate.unit.Hit(100, null, null, false);
		hero.TeleportTo(BattleTests.Hex(8, 2));
		Do("hex 8 2");
		BattleTests.Twice(11, 3);
		Do("click ChestClose");
		int gold = Mission.gold;
		BattleTests.EndTurn();
		BattleTests.NewTurn();
		string[] save = SaveLoadManager.GetCurrentSavedMissionSave().Split('#');
		int gateHP = gate.unit.GetHP();
		Assert.Equal("b", save[0]);
		Assert.StartsWith("1@1@" + gold + "@", save[1]);
		Assert.Equal("0@" + gateHP + "@", save[3]);

		LeaveAndContinue();
		Assert.Equal(2, Mission.turn);
		Assert.Equal(1, Mission.step);
		Assert.Equal(gold, Mission.gold);
		Assert.False(GameObject.Find("Mission/Intro").GetComponent<MissionLogic>().isActive);
		Assert.True(GameObject.Find("Mission/Victory").GetComponent<MissionLogic>().isActive);
		Assert.Null(Object.FindObjectOfType(typeof(Chest)));
		gate = (Gate)Object.FindObjectOfType(typeof(Gate));
		Assert.Equal(eParty.player, gate.unit.party);
		Assert.Equal(gateHP, gate.unit.GetHP());
		Assert.Equal(350, BattleTests.U(3).GetHP());
		Assert.Equal(4, BattleTests.U(3).count);
		Assert.Equal(1, BattleTests.U(1).GetScroll(eScroll.shield_50).GetTurns());
		Assert.Equal(eParty.friend, BattleTests.U(20).party);
	}

	/// <summary>
	/// Every chest opened in a mission is kept by the save, beyond sixteen: the chest on the rock,
	/// opened first of seventeen, stays opened when the player continues.
	/// </summary>
	[Fact]
	public void SaveKeepsEveryOpenedChest()
	{
		BattleTests.Start(eRace.human);
		Chest rock = (Chest)Object.FindObjectOfType(typeof(Chest));
		Chest[] more = new Chest[16];
		for (int i = 0; i < more.Length; i++)
			more[i] = (Chest)Object.Instantiate(rock, rock.transform.position + Vector3.right * 10 * (i + 1), Quaternion.identity);
		BattleTests.U(1).TeleportTo(BattleTests.Hex(8, 2));
		Do("hex 8 2");
		BattleTests.Twice(11, 3);
		Do("click ChestClose");
		foreach (Chest c in more)
		{
			Chest.Check(c.transform.position, true);
			Do("click ChestClose");
			EngineHost.Frames(2);
		}
		BattleTests.EndTurn();
		BattleTests.NewTurn();

		LeaveAndContinue();
		Assert.Null(Object.FindObjectOfType(typeof(Chest)));
	}
}
