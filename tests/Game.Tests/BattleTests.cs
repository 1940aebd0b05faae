using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The player's turn in a battle (the host's mission scene, played with the host's commands:
/// `hex X Y` taps a hex, `click NAME` a button). The helpers here start a mission as the campaign
/// map does and are shared by the other battle tests.
/// </summary>
public class BattleTests
{
	/// <summary>
	/// A fresh engine and profile (tutorial done), a mission loaded as the race's map starts it
	/// (current race and mission set), its help and intro closed and its first turn started: for the
	/// humans the second mission (all of the enemy: the first is won), for the greenskins the first.
	/// </summary>
	internal static string Start(eRace race)
	{
		NewProfile();
		Player.SetTutorialFinished(true);
		Player.SetCurrentRace(race);
		string id = MissionManager.instance.greenskinFirstMission;
		if (race == eRace.human)
		{
			MissionManager.SetStars(MissionManager.instance.humanFirstMission, 1);
			foreach (MissionData md in MissionManager.data)
				if (md.Previous() == MissionManager.instance.humanFirstMission)
					id = md.scene_name;
		}
		Player.SetCurrentMission(id);
		Application.LoadLevel(id);
		NewTurn();
		return id;
	}

	/// <summary>
	/// Waits for the new turn window (closing the help on the way, if it opens) and starts the turn
	/// there; closes the script's dialogue, if any.
	/// </summary>
	internal static void NewTurn()
	{
		for (int i = 0; i < 40 && !Find("NewTurn"); i++)
		{
			EngineHost.Frames(1);
			while (Find("HelpNext")) Do("click HelpNext");
			if (Find("HelpClose")) Do("click HelpClose");
		}
		Do("click StartTurn");
		while (Find("DialogueNext")) Do("click DialogueNext");
		if (Find("DialogueClose")) Do("click DialogueClose");
	}

	/// <summary>Ends the turn and waits for the computer's turn to end.</summary>
	internal static void EndTurn()
	{
		Do("click EndTurn");
		for (int i = 0; i < 120 && !Find("NewTurn") && !UI_Victory.shown; i++)
			EngineHost.Wait(0.5f);
	}

	/// <summary>Taps a hex twice (select the target, then act) and waits for the action.</summary>
	internal static void Twice(int x, int y)
	{
		Do("hex " + x + " " + y);
		Do("hex " + x + " " + y);
		EngineHost.Wait(4);
	}

	internal static Unit U(int id)
	{
		return UnitManager.GetUnitByID(id);
	}

	internal static Vector3 Hex(int x, int y)
	{
		return new Vector3(x, y, -x - y);
	}

	/// <summary>
	/// Select, a move the rules refuse (a hex beyond the move range has no marker: the tap
	/// unselects), a move along the path and its undo, a charge (move and attack) with the fight
	/// preview, the flying damage number and the enemy count, a heal after a move, two squads
	/// joining, the next-unit camera move and the end of the turn.
	/// </summary>
	[Fact]
	public void PlayerSelectsMovesAttacksHealsJoinsAndEndsTheTurn()
	{
		Start(eRace.human);
		Unit knights = U(6), healer = U(7), militiaA = U(3), militiaB = U(4), goblins = U(10);

		// the camera moved so that the End turn button covers the knights: the tap still selects them
		Vector3 aboveKnights = Map.Cube2World(Hex(7, 2)) + Vector3.up * 1.1f;
		Ray buttonRay = MUI_Input.GetCamera().ScreenPointToRay(MUI_Input.GetUICamera().WorldToScreenPoint(Find("EndTurn").transform.position));
		CameraMove.LookAt(CameraMove.tp.position + aboveKnights - buttonRay.GetPoint((aboveKnights.y - buttonRay.origin.y) / buttonRay.direction.y));
		EngineHost.Wait(2);
		Do("hex 7 2");
		Assert.Equal(knights, FightManager.selected);
		Assert.Equal("Knights", Text("UI/UnitWindow/Name"));
		Do("hex 7 8");
		Assert.Null(FightManager.selected);
		Assert.Equal(Hex(7, 2), knights.GetPos());

		Do("hex 7 2");
		Twice(7, 6);
		Assert.Equal(Hex(7, 6), knights.GetPos());
		Do("click UndoMove");
		Assert.Equal(Hex(7, 2), knights.GetPos());
		Assert.True(knights.CanDoSomething());

		goblins.TeleportTo(Hex(7, 6));
		Do("hex 7 2");
		Do("hex 7 6");
		Assert.Contains("Charge: +", Text("UI/InfoWindow/Window/Text"));
		float hp = goblins.HP;
		Do("hex 7 6");
		EngineHost.Wait(4);
		Assert.Equal(1, Map.Distance(goblins.GetPos(), knights.GetPos()));
		Assert.True(goblins.HP < hp - 200);
		Assert.NotNull(FlyingNumber.last);
		Assert.False(knights.CanDoSomething());

		militiaA.Hit(350, null, null, false);
		militiaB.Hit(400, null, null, false);
		int men = militiaA.count + militiaB.count;
		Do("hex 3 2");
		Twice(5, 3);
		Assert.Equal(290, militiaA.GetHP());
		Assert.Equal(2, Map.Distance(healer.GetPos(), militiaA.GetPos()));

		Do("hex 6 2");
		Twice(5, 3);
		Assert.Equal(men, militiaA.count);
		Assert.False(militiaB.IsAlive());

		Do("hex 4 2");
		Assert.Equal("Enemies left: 4", Text("UI/Ingame/EnemyInfo/Pivot/Text"));
		Do("click CenterNext");
		Assert.Equal(U(1).transform.position.x, CameraMove.moveToPos.x);
		EndTurn();
		Assert.Equal("Turn: 2", Text("UI/NewTurn/TurnText"));
	}
}
