using System.Reflection;
using UnityEngine;
using Xunit;

public class MultiplayerMissionTests
{
	static MultiplayerGame StartMatch(eParty localParty, bool hiddenStart, eMultiGameType type = eMultiGameType.Battle)
	{
		TestKit.Fresh();
		MultiplayerGame game = (MultiplayerGame)new GameObject("MultiplayerGame").AddComponent(typeof(MultiplayerGame));
		game.SetGameConfig(0, 2, (int)type, true, false, eMultiTimeLimitType.normal, false, hiddenStart, eMultiUseScrolls.unlimited, false);
		game.GetLocalPlayer().party = localParty;
		return game;
	}

	static MultiplayerPlayer AddPlayer(MultiplayerGame game, int networkNum, eParty party, MultiplayerTeam team)
	{
		MultiplayerPlayer player = new MultiplayerPlayer();
		player.networkNum = networkNum;
		player.party = party;
		player.team = team;
		game.GetPlayers().Add(player);
		return player;
	}

	/// <summary>
	/// Turns go round in party order, skip a player who lost his units, can't be ended by a game
	/// whose turn it isn't, and wrap to a new turn after the last party.
	/// </summary>
	[Fact]
	public void TurnsGoRoundThePlayingPartiesInOrder()
	{
		MultiplayerGame game = StartMatch(eParty.netPlayer1, false);
		AddPlayer(game, 1, eParty.netPlayer2, MultiplayerTeam.TeamA).lostUnits = true;
		MultiplayerPlayer other = AddPlayer(game, 2, eParty.netPlayer4, MultiplayerTeam.TeamB);
		new GameObject("MultiplayerMission").AddComponent(typeof(MultiplayerMission));

		MultiplayerMission.OnStartTurn();
		Assert.True(MultiplayerMission.IsCurrentTurnOfLocalPlayer());
		Assert.Equal(0, MultiplayerMission.EndTurn());
		Assert.Equal(eParty.netPlayer4, MultiplayerMission.GetCurrentTurnPlayerParty());
		Assert.Equal(-1, MultiplayerMission.EndTurn());

		// the other game ends its turn, as FightManager.OnRemoteEndTurn passes it on
		MultiplayerMission.SetTurnOfPlayer(eParty.netPlayer1, Mission.turn + 1);
		MultiplayerMission.OnRemoteStartTurn(new int[4]);
		Assert.True(MultiplayerMission.IsCurrentTurnOfLocalPlayer());
		Assert.Equal(eParty.netPlayer1, Mission.turnOfParty);

		game.GetPlayers().Remove(other);
		MultiplayerMission.OnPlayerRemoved(eParty.netPlayer4);
		Assert.Equal(1, MultiplayerMission.EndTurn());
		Assert.Equal(eParty.netPlayer1, MultiplayerMission.GetCurrentTurnPlayerParty());
	}

	/// <summary>
	/// With a hidden start the enemy player's units are hidden in the first turn only.
	/// </summary>
	[Fact]
	public void HiddenStartHidesEnemyUnitsInTheFirstTurn()
	{
		MultiplayerGame game = StartMatch(eParty.netPlayer1, true);
		AddPlayer(game, 1, eParty.netPlayer4, MultiplayerTeam.TeamB);
		new GameObject("MultiplayerMission").AddComponent(typeof(MultiplayerMission));
		Unit own = (Unit)new GameObject("own").AddComponent(typeof(Unit));
		own.party = eParty.netPlayer1;
		Unit enemy = (Unit)new GameObject("enemy").AddComponent(typeof(Unit));
		enemy.party = eParty.netPlayer4;
		UnitManager.Register(own);
		UnitManager.Register(enemy);

		Mission.turn = 1;
		MultiplayerMission.UpdateUnitsHidden();
		Assert.True(enemy.IsHidden());
		Assert.False(own.IsHidden());

		Mission.turn = 2;
		MultiplayerMission.UpdateUnitsHidden();
		Assert.False(enemy.IsHidden());
	}

	/// <summary>
	/// A team is beaten when an enemy held its flag for a whole round (one end of turn for each
	/// playing party) or when its players lost their units; both teams beaten at once is a draw.
	/// </summary>
	[Fact]
	public void CapturedFlagsAndLostUnitsGiveVictoryDefeatOrDraw()
	{
		Assert.Equal("victory", Outcome(new int[] { 0, 0, 0, 2 }, true));
		Assert.Equal("defeat", Outcome(new int[] { 2, 0, 0, 0 }, true));
		Assert.Equal("draw", Outcome(new int[] { 2, 0, 0, 2 }, true));
		Assert.Equal("playing", Outcome(new int[] { 0, 0, 0, 1 }, true));
		Assert.Equal("victory", Outcome(new int[4], false));
	}

	/// <summary>
	/// A capture-the-flag match in its second turn, the local player against netPlayer4, after the
	/// other game ended its turn with these flag counts.
	/// </summary>
	static string Outcome(int[] capturedTurns, bool enemyHasUnits)
	{
		MultiplayerGame game = StartMatch(eParty.netPlayer1, false, eMultiGameType.CTF);
		AddPlayer(game, 2, eParty.netPlayer4, MultiplayerTeam.TeamB);
		typeof(MultiplayerGame).GetField("gameStarted", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, true);
		Unit own = (Unit)new GameObject("own").AddComponent(typeof(Unit));
		own.party = eParty.netPlayer1;
		UnitManager.Register(own);
		if (enemyHasUnits)
		{
			Unit enemy = (Unit)new GameObject("enemy").AddComponent(typeof(Unit));
			enemy.party = eParty.netPlayer4;
			UnitManager.Register(enemy);
		}
		new GameObject("MultiplayerMission").AddComponent(typeof(MultiplayerMission));
		Mission.turn = 2;
		MultiplayerMission.OnRemoteStartTurn(capturedTurns);
		EngineHost.Frame();
		return game.IsLocalPlayerVictory() ? "victory" : game.IsLocalPlayerDefeat() ? "defeat" : game.IsLocalPlayerDraw() ? "draw" : "playing";
	}
}
