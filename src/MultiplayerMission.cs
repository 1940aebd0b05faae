using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rules of a multiplayer match, added by MultiplayerGame when the level is loaded: whose turn
/// it is and its time limit, hidden start, capture the flag, the scroll and vehicle limits, chest
/// loot, unit ids, and the local player's victory, defeat or draw.
/// Turns go round the playing parties in party order (netPlayer1 first); a player who lost his
/// units, finished or left is skipped. Each game decides the result of its own local player, from
/// the same units every game sees, and MultiplayerGame sends it to the others.
/// </summary>
[System.Serializable]
public class MultiplayerMission : MonoBehaviour
{
	[System.NonSerialized]
	public static MultiplayerMission instance;

	// Scrolls and potions a player may use in one match when they are limited
	[System.NonSerialized]
	public static int scrollsCountLimit_normal = 3;
	[System.NonSerialized]
	public static int scrollsCountLimit_armySize2x = 5;

	[System.NonSerialized] static eParty currentParty = eParty.netPlayer1;	// whose turn it is
	[System.NonSerialized] static int currentTurn;				// Mission.turn of that turn
	[System.NonSerialized] static bool started;				// the first turn has started
	[System.NonSerialized] static float turnTime;				// seconds played of this turn (stopped while its player is paused)
	[System.NonSerialized] static float turnTimeLimit;
	[System.NonSerialized] static float endTurnRequestTime;
	[System.NonSerialized] static bool checkPlayers;			// units changed: look at victory and defeat when nothing is busy
	[System.NonSerialized] static int[] ctfCapturedTurns = new int[4];	// per net party: ends of turn its flag was held by an enemy
	[System.NonSerialized] static Dictionary<int, int> chestRewards = new Dictionary<int, int>();	// scroll id (gold: -1) -> amount
	[System.NonSerialized] static List<eParty> partiesThatHadUnits = new List<eParty>();
	[System.NonSerialized] static int usedScrollsCount;
	[System.NonSerialized] static int createdVehiclesCount;
	[System.NonSerialized] static int lastUnitUID;
	[System.NonSerialized] static bool unitUIDsReady;

	public virtual void Awake()
	{
		instance = this;
		started = false;
		turnTime = 0;
		turnTimeLimit = 0;
		endTurnRequestTime = -10;
		checkPlayers = false;
		ctfCapturedTurns = new int[Party.netPlayers.Length];
		chestRewards = new Dictionary<int, int>();
		partiesThatHadUnits = new List<eParty>();
		usedScrollsCount = 0;
		createdVehiclesCount = 0;
		lastUnitUID = 0;
		unitUIDsReady = false;
		List<eParty> order = GetTurnOrder();
		currentParty = order.Count > 0 ? order[0] : eParty.netPlayer1;
		currentTurn = 1;
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	static MultiplayerGameConfig Config()
	{
		return MultiplayerGame.instance ? MultiplayerGame.instance.GetGameConfig() : null;
	}

	// ---- turns ----

	public static eParty GetCurrentTurnPlayerParty()
	{
		return currentParty;
	}

	public static bool IsCurrentTurnOfLocalPlayer()
	{
		MultiplayerGame game = MultiplayerGame.instance;
		return game && started && game.GetLocalPlayer() != null && currentParty == game.GetLocalPlayer().party
			&& !game.IsLocalPlayerVictoryDefeatOrDraw();
	}

	/// <summary>
	/// The parties that still play, in party order.
	/// </summary>
	static List<eParty> GetTurnOrder()
	{
		List<eParty> order = new List<eParty>();
		MultiplayerGame game = MultiplayerGame.instance;
		if (!game)
			return order;
		foreach (eParty p in Party.netPlayers)
		{
			MultiplayerPlayer player = game.FindPlayerByParty(p);
			if (player != null && !player.lostUnits && !player.defeat && !player.victory && !player.draw)
				order.Add(p);
		}
		if (order.Count == 0)
			foreach (eParty p in Party.netPlayers)
				if (game.FindPlayerByParty(p) != null)
					order.Add(p);
		return order;
	}

	public static void SetTurnOfPlayer(eParty party, int turn)
	{
		currentParty = party;
		currentTurn = turn;
	}

	/// <summary>
	/// Ends the current turn: the local player's own, or, on the server, the turn of a player who
	/// left or is paused too long. Returns 1 when the round wraps to a new turn, 0 when the next
	/// player plays in the same turn, -1 when the turn can't be ended here.
	/// </summary>
	public static int EndTurn()
	{
		MultiplayerGame game = MultiplayerGame.instance;
		if (!game || !started)
			return -1;
		if (!IsCurrentTurnOfLocalPlayer() && !(game.IsServer() && IsCurrentPlayerAway()))
			return -1;

		UpdateCTFCapturedTurns();

		List<eParty> order = GetTurnOrder();
		if (order.Count == 0)
			return -1;
		eParty next = order[0];
		int newTurn = 1;
		for (int i = 0; i < order.Count; i++)
			if ((int)order[i] > (int)currentParty)
			{
				next = order[i];
				newTurn = 0;
				break;
			}
		SetTurnOfPlayer(next, newTurn > 0 ? Mission.turn + 1 : Mission.turn);
		return newTurn;
	}

	/// <summary>
	/// The first turn of the match (called once the game has started), and every turn that starts
	/// after the local player ended one.
	/// </summary>
	public static void OnStartTurn()
	{
		if (!started)
			StartMatch();
		StartPlayerTurn();
	}

	public static void OnRemoteStartTurn(int[] capturedTurns)
	{
		if (capturedTurns != null)
			for (int i = 0; i < capturedTurns.Length && i < ctfCapturedTurns.Length; i++)
				ctfCapturedTurns[i] = capturedTurns[i];
		if (!started)
			StartMatch();
		StartPlayerTurn();
	}

	static void StartMatch()
	{
		MultiplayerGame game = MultiplayerGame.instance;
		started = true;
		if (!unitUIDsReady)
			InitSceneUnitUIDs();
		// The units of parties nobody plays leave the map.
		foreach (eParty p in Party.netPlayers)
			if (game.FindPlayerByParty(p) == null)
				UnitManager.RemoveUnitsOfRemovedMultiplayerParty(p);
		if (game.FindPlayerByParty(currentParty) == null && GetTurnOrder().Count > 0)
			currentParty = GetTurnOrder()[0];
		currentTurn = Mission.turn;
		UpdateUnitsHidden();
	}

	static void StartPlayerTurn()
	{
		turnTime = 0;
		endTurnRequestTime = -10;
		turnTimeLimit = GetTurnTimeLimit();
		Mission.SetTurnOfNetParty(currentParty);
		checkPlayers = true;

		MultiplayerGame game = MultiplayerGame.instance;
		FightManager fm = FightManager.instance;
		bool local = IsCurrentTurnOfLocalPlayer();
		if (fm)
		{
			fm.endTurnButton.SetActive(local);
			fm.enemyTurnText.gameObject.SetActive(!local);
			MultiplayerPlayer player = game.FindPlayerByParty(currentParty);
			if (!local && player != null)
				fm.enemyTurnText.text = Trl.Get(Party.IsEnemyOfLocalPlayerParty(currentParty) ? "tEnemyTurn" : "tFriendTurn") + "\n" + MultiplayerGame.GetNameWithClan(player);
		}
		if (local)
			Message.Show(Trl.GetFormat("tYourTurn", currentTurn.ToString()), 3f);
	}

	/// <summary>
	/// Seconds of the current turn: the first round is for deployment; later turns get a base time
	/// and more for each unit of the player.
	/// </summary>
	static float GetTurnTimeLimit()
	{
		MultiplayerGameConfig config = Config();
		if (config == null)
			return 0;
		int timeLimitIndex = Mathf.Clamp((int)config.timeLimitType, 0, MultiplayerConfig.timeLimitRoundTime.Length - 1);
		if (Mission.turn <= 1)
			return config.armySize2x ? MultiplayerConfig.timeLimitFirstRoundTime_armySize2x[timeLimitIndex] : MultiplayerConfig.timeLimitFirstRoundTime[timeLimitIndex];
		return (config.armySize2x ? MultiplayerConfig.timeLimitRoundTime_armySize2x[timeLimitIndex] : MultiplayerConfig.timeLimitRoundTime[timeLimitIndex])
			+ MultiplayerConfig.timeLimitRoundTimePerUnit[timeLimitIndex] * UnitManager.CountUnits(currentParty);
	}

	public static float GetRemainingTurnTime()
	{
		return started ? Mathf.Max(0, turnTimeLimit - turnTime) : 0;
	}

	/// <summary>
	/// The player of the current turn left, or his game has been paused too long.
	/// </summary>
	static bool IsCurrentPlayerAway()
	{
		MultiplayerPlayer player = MultiplayerGame.instance.FindPlayerByParty(currentParty);
		return player == null || (player.isPaused && Time.unscaledTime - player.setPausedTimeUnscaled > MultiplayerConfig.timeLimitPlayerPaused);
	}

	public virtual void Update()
	{
		MultiplayerGame game = MultiplayerGame.instance;
		if (!game || !game.IsGameStarted())
			return;
		if (!unitUIDsReady)
			InitSceneUnitUIDs();
		if (!started)
			return;

		if (checkPlayers && !FightManager.Busy())
		{
			checkPlayers = false;
			CheckPlayers();
		}
		if (game.IsLocalPlayerVictoryDefeatOrDraw())
			return;

		MultiplayerPlayer player = game.FindPlayerByParty(currentParty);
		if (player != null && !player.isPaused)
			turnTime += Time.deltaTime;

		// The local player's time runs out (or he has no units left to play); the server ends the
		// turn of a player who is away.
		bool local = IsCurrentTurnOfLocalPlayer();
		if ((local ? player.lostUnits || turnTimeLimit > 0 && turnTime > turnTimeLimit : game.IsServer() && IsCurrentPlayerAway())
			&& Time.time - endTurnRequestTime > 1f)
		{
			endTurnRequestTime = Time.time;
			if (local)
				FightManager.EndTimeOutTurn();
			else if (player == null)
				FightManager.EndDisconnectedPlayerTurn();
			else
				FightManager.EndPausedPlayerTurn();
		}
	}

	// ---- capture the flag ----

	static bool IsCTF()
	{
		MultiplayerGameConfig config = Config();
		return config != null && config.gameType == eMultiGameType.CTF;
	}

	public static int[] GetCTFCapturedTurns()
	{
		return ctfCapturedTurns;
	}

	/// <summary>
	/// At the end of a turn each flag with an enemy unit on its hex counts one more turn held; a
	/// flag left free counts from zero again.
	/// </summary>
	static void UpdateCTFCapturedTurns()
	{
		if (!IsCTF())
			return;
		for (int i = 0; i < ctfCapturedTurns.Length; i++)
			ctfCapturedTurns[i] = IsFlagHeldByEnemy(Party.netPlayers[i]) ? ctfCapturedTurns[i] + 1 : 0;
	}

	static bool IsFlagHeldByEnemy(eParty owner)
	{
		foreach (Object o in FindObjectsOfType(typeof(MultiplayerFlag)))
		{
			MultiplayerFlag flag = o as MultiplayerFlag;
			if (!flag || flag.party != owner)
				continue;
			Unit u = UnitManager.GetUnitAt(Map.World2Cube(flag.transform.position));
			if (u && u.IsAlive() && Party.AreEnemies((int)u.party, (int)owner))
				return true;
		}
		return false;
	}

	// ---- victory, defeat, draw ----

	static bool HasLostUnits(eParty party)
	{
		if (UnitManager.CountUnits(party) > 0)
		{
			if (!partiesThatHadUnits.Contains(party))
				partiesThatHadUnits.Add(party);
			return false;
		}
		// A party that hasn't brought its army in yet is still playing in the first turn.
		return partiesThatHadUnits.Contains(party) || Mission.turn > 1;
	}

	static MultiplayerTeam GetTeamOfParty(eParty party, out bool found)
	{
		MultiplayerGame game = MultiplayerGame.instance;
		MultiplayerPlayer player = game.FindPlayerByParty(party);
		MultiplayerPlayer[] onStart = game.GetAllPlayersOnStart();
		if (player == null && onStart != null)
			for (int i = 0; i < onStart.Length; i++)
				if (onStart[i].party == party)
					player = onStart[i];
		found = player != null;
		return found ? player.team : MultiplayerTeam.TeamA;
	}

	static int CountPlayersOnStart(MultiplayerTeam team, bool inTeam)
	{
		MultiplayerPlayer[] onStart = MultiplayerGame.instance.GetAllPlayersOnStart();
		int count = 0;
		if (onStart != null)
			for (int i = 0; i < onStart.Length; i++)
				if ((onStart[i].team == team) == inTeam)
					count++;
		return count;
	}

	/// <summary>
	/// A team whose players have all lost their units (or left) is beaten; so is a team whose flag
	/// an enemy held for a whole round (one end of turn for each playing party). Both at once is a
	/// draw.
	/// </summary>
	static void CheckPlayers()
	{
		MultiplayerGame game = MultiplayerGame.instance;
		MultiplayerPlayer local = game.GetLocalPlayer();
		if (local == null || !game.IsGameStarted() || game.IsLocalPlayerVictoryDefeatOrDraw())
			return;

		bool ourTeamOut = true;
		bool otherTeamOut = true;
		foreach (MultiplayerPlayer p in game.GetPlayers())
		{
			bool lost = HasLostUnits(p.party);
			if (p.team == local.team)
				ourTeamOut &= lost;
			else
				otherTeamOut &= lost;
		}

		if (IsCTF())
		{
			int roundEnds = Mathf.Max(1, GetTurnOrder().Count);
			for (int i = 0; i < ctfCapturedTurns.Length; i++)
			{
				bool found;
				MultiplayerTeam team = GetTeamOfParty(Party.netPlayers[i], out found);
				if (!found || ctfCapturedTurns[i] < roundEnds)
					continue;
				if (team == local.team)
					ourTeamOut = true;
				else
					otherTeamOut = true;
			}
		}

		if (ourTeamOut && otherTeamOut)
			game.OnPlayerDraw(local.networkNum);
		else if (ourTeamOut)
			game.OnPlayerDefeat(local.networkNum, CountPlayersOnStart(local.team, false), CountPlayersOnStart(local.team, true));
		else if (otherTeamOut)
			game.OnPlayerVictory(local.networkNum, CountPlayersOnStart(local.team, true), CountPlayersOnStart(local.team, false));
		else if (!local.lostUnits && HasLostUnits(local.party))
			game.OnPlayerLostUnits(local.networkNum);
	}

	public static void OnPlayerRemoved(eParty party)
	{
		UnitManager.RemoveUnitsOfRemovedMultiplayerParty(party);
		checkPlayers = true;
	}

	// ---- units ----

	/// <summary>
	/// Units of the level get the same ids in every game: numbered in order of their position.
	/// </summary>
	static void InitSceneUnitUIDs()
	{
		unitUIDsReady = true;
		Unit[] units = UnitManager.GetAllUnits();
		if (units == null)
			return;
		List<Unit> list = new List<Unit>();
		foreach (Unit u in units)
			if (u && u.GetMultiUID() == 0)
				list.Add(u);
		list.Sort((a, b) => {
			Vector3 pa = a.transform.position, pb = b.transform.position;
			return pa.x != pb.x ? pa.x.CompareTo(pb.x) : pa.z != pb.z ? pa.z.CompareTo(pb.z) : pa.y.CompareTo(pb.y);
		});
		for (int i = 0; i < list.Count; i++)
			list[i].InitMultiUID(i + 1);
	}

	/// <summary>
	/// A unit made by this game (teleport, summon) gets an id no other game gives.
	/// </summary>
	public static void InitUnitUID(Unit u)
	{
		if (!u)
			return;
		lastUnitUID++;
		u.InitMultiUID((MultiplayerGame.instance.LocalPlayerNum() + 1) * 100000 + lastUnitUID);
	}

	public static bool IsHiddenStartTurn()
	{
		MultiplayerGameConfig config = Config();
		return config != null && config.hiddenStart && Mission.turn <= 1;
	}

	/// <summary>
	/// In the hidden start turn the units of enemy players are hidden.
	/// </summary>
	public static void UpdateUnitHidden(Unit u)
	{
		if (!u)
			return;
		u.SetHidden(IsHiddenStartTurn() && Party.IsNetPlayer(u.party) && Party.IsEnemyOfLocalPlayerParty(u.party));
	}

	public static void UpdateUnitsHidden()
	{
		Unit[] units = UnitManager.GetAllUnits();
		if (units != null)
			foreach (Unit u in units)
				UpdateUnitHidden(u);
	}

	static void OnUnitChanged(Unit u)
	{
		UpdateUnitHidden(u);
		checkPlayers = true;
	}

	public static void OnUnitMoved(Unit u) { OnUnitChanged(u); }
	public static void OnUnitKilled(Unit u) { OnUnitChanged(u); }
	public static void OnUnitChangedParty(Unit u) { OnUnitChanged(u); }

	public static void OnTeleportCreateUnit(Unit u)
	{
		if (u && u.type == eUnitType.vehicle)
			createdVehiclesCount++;
		OnUnitChanged(u);
	}

	/// <summary>
	/// Vehicles the local player may still bring in through the teleport; -1 outside a match.
	/// </summary>
	public static int GetRemainingCreateVehicleLimit()
	{
		MultiplayerGameConfig config = Config();
		if (config == null)
			return -1;
		int limit = config.armySize2x ? MultiplayerConfig.vehiclesLimit_armySize2x : MultiplayerConfig.vehiclesLimit_normal;
		return Mathf.Max(0, limit - createdVehiclesCount);
	}

	// ---- what the other players do: the camera follows it, as it follows the computer's turn ----

	static void LookAtRemote(Unit u, Vector3 pos)
	{
		if (u && !u.IsHidden() && CameraMove.tp)
			CameraMove.LookAt(pos);
	}

	public static void OnRemoteCommandMove(Unit u, Vector3[] path)
	{
		if (u && path != null && path.Length > 0)
			LookAtRemote(u, u.transform.position * 0.3f + 0.7f * Map.Cube2World(path[path.Length - 1]));
		OnUnitChanged(u);
	}

	public static void OnRemoteCommandUndoMove(Unit u, Vector3 pos)
	{
		LookAtRemote(u, Map.Cube2World(pos));
	}

	public static void OnRemoteCommandAttack(Unit attacker, Unit defender)
	{
		if (attacker && defender)
			LookAtRemote(attacker, (attacker.transform.position + defender.transform.position) / 2);
	}

	public static void OnRemoteCommandHeal(Unit healer, Unit target)
	{
		OnRemoteCommandAttack(healer, target);
	}

	public static void OnRemoteCastScroll(Unit caster, Vector3 pos)
	{
		LookAtRemote(caster, Map.Cube2World(pos));
		checkPlayers = true;
	}

	public static void OnRemoteTeleportCreateUnit(Unit u)
	{
		if (u)
			LookAtRemote(u, u.transform.position);
		OnUnitChanged(u);
	}

	// ---- scrolls and chests ----

	public static bool IsUsingScrollsCountLimit()
	{
		MultiplayerGameConfig config = Config();
		return config != null && config.useScrollsAndPotions == eMultiUseScrolls.limited;
	}

	public static int GetScrollsCountLimit()
	{
		MultiplayerGameConfig config = Config();
		return config != null && config.armySize2x ? scrollsCountLimit_armySize2x : scrollsCountLimit_normal;
	}

	public static bool IsReachedScrollsCountLimit()
	{
		return usedScrollsCount >= GetScrollsCountLimit();
	}

	public static void IncreaseUsedScrollsCount()
	{
		usedScrollsCount++;
	}

	/// <summary>
	/// Loot of every chest opened in the match; the winners take it (MultiplayerGame).
	/// </summary>
	public static void AddChestScroll(int scroll, int count)
	{
		if (count <= 0)
			return;
		int had;
		chestRewards.TryGetValue(scroll, out had);
		chestRewards[scroll] = had + count;
	}

	public static void AddChestGold(int gold)
	{
		AddChestScroll(-1, gold);
	}

	public static IEnumerable<KeyValuePair<int, int>> GetChestRewards()
	{
		return chestRewards;
	}
}
