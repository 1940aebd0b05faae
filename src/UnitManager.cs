/*
 * Keeps one shared registry of every Unit in a static array and offers group queries and bulk
 * changes over it. Units enter through Register, which reuses the first empty slot or grows the
 * array. Nothing here clears a slot, so every loop skips null or destroyed entries through Unity's
 * bool test on the object. Awake resets the registry to null, so units registered before this
 * component wakes are dropped. Query methods mostly filter on IsAlive, IsObstacle, party or
 * missionID, and return null rather than an empty array when nothing matches. Update watches the
 * ShowBodies option and pushes each change to all registered units.
 */
using UnityEngine;

[System.Serializable]
public class UnitManager : MonoBehaviour
{
	[System.NonSerialized]
	public static Unit[]	units;

	/// <summary>
	/// Last ShowBodies value pushed to the units. Starting at true means the first Update only
	/// pushes when the option is false.
	/// </summary>
	bool	lastBodies;

	public UnitManager ()
	{
		lastBodies = true;
	}

	public void Awake ()
	{
		units = null;
	}

	/// <summary>
	/// Returns true only if at least one living unit of the group actually had its flag flipped.
	/// Units already at the requested value leave the result false.
	/// </summary>
	public static bool SetImmuneToMagicOfGroupId (int missionId, bool immuneToMagic)
	{
		var	changed = false;
		
		foreach (Unit u in units) {
			if (u && u.IsAlive() && u.missionID == missionId && u.immuneToMagic != immuneToMagic) {
				changed = true;
				u.immuneToMagic = immuneToMagic;
			}
		}
		
		return changed;
	}

	/// <summary>
	/// Goes through SetAIsetting rather than the field, and reports whether any living group member
	/// changed.
	/// </summary>
	public static bool SetAIsettingToGroupId (int missionId, eAIType type)
	{
		var	changed = false;
		
		foreach (Unit u in units) {
			if (u && u.IsAlive() && u.missionID == missionId && u.AIsetting != type) {
				changed = true;
				u.SetAIsetting (type);
			}
		}
		
		return changed;
	}

	/// <summary>
	/// Reuses the first null slot. With all slots full it allocates eight more. For example, a full
	/// array of 8 becomes 16; the copy loop ends with i = 8, so the new unit lands at index 8.
	/// Registering the same unit twice takes two slots.
	/// </summary>
	public static void Register (Unit u)
	{
		int	i;

		if (units == null) {
			units = new Unit[8];
		}

		for (i = 0; i < units.Length; i++) {
			if (units[i] == null) {
				units[i] = u;
				return;
			}
		}

		var	old = units;
		
		units = new Unit[old.Length + 8];

		for (i = 0; i < old.Length; i++) {
			units[i] = old[i];		
		}

		units[i] = u;
	}

	public static Unit[] GetAllUnits ()
	{
		return units;
	}

	public static Unit GetUnitAt (Vector3 pos)
	{
		if (units == null) {
			return null;
		}

		// Overwrites z with -x - y, so any incoming z is ignored. For example, (2, -1, 5) becomes
		// (2, -1, -1).
		pos.z = -pos.x - pos.y;
		
		for (var i = 0; i < units.Length; i++) {
			var ui = units[i];

			if (!ui) {
				continue;
			}

			// A squared distance under 1 means the unit stands on this exact point.
			if (Vector3.SqrMagnitude (ui.pos - pos) >= 1) {
				continue;
			}
			
			if (!ui.IsObstacle()) {
				continue;
			}

			return ui;
		}
		
		return null;
	}

	/// <summary>
	/// Matches on GetMultiUID and returns the first hit in registry order. Dead units are not
	/// excluded.
	/// </summary>
	public static Unit GetUnitByMultiUID (int uid)
	{
		if (units == null) {
			return null;
		}
		
		for (var i = 0; i < units.Length; i++) {
			var	unit = units[i];
			
			if (!unit) {
				continue;
			}
			
			if (unit.GetMultiUID() != uid) {
				continue;
			}
			
			return unit;
		}
		
		return null;
	}

	/// <summary>
	/// Player-party, friend and rage units are always shown. An enemy is hidden unless some living
	/// player-party or friend unit is within Map.Distance 8. Units of other parties are left as
	/// they are. The nested loop costs registry length squared.
	/// </summary>
	public static void UpdateVisibility ()
	{
		for (var i = 0; i < units.Length; i++) {
			var	ui = units[i];

			if (!ui) {
				continue;
			}
			
			if (!ui.IsAlive()) {
				continue;
			}

			// This check and the enemy branch below test different parties, so at most one of them
			// applies to a unit.
			if (Party.IsPlayerParty (ui) || ui.party == eParty.friend || ui.party == eParty.rage) {
				ui.SetVisible (true);
			}

			if (ui.party == eParty.enemy) {
				ui.SetVisible (false);

				for (var j = 0; j < units.Length; j++) {
					var	uj = units[j];
					
					if (!uj) {
						continue;
					}
					
					if (!uj.IsAlive()) {
						continue;
					}

					if (Party.IsPlayerParty (uj) || uj.party == eParty.friend) {
						if (Map.Distance (ui.pos, uj.pos) < 8) {
							ui.SetVisible (true);
							break;
						}
					}
				}
			}
		}
	}

	public static void AddScrollToGroupId (eScroll scrollId, int duration, int missionId)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.missionID == missionId) {
				unit.AddScroll ((int)scrollId, duration);
			}
		}
	}

	public static void AddScrollToParty (eScroll scrollId, int duration, eParty party)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.party == party) {
				unit.AddScroll ((int)scrollId, duration);
			}
		}
	}

	public static void GroupSetViewRange (int missionId, int viewRange)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.missionID == missionId) {
				unit.SetViewRange (viewRange);
			}
		}
	}

	/// <summary>
	/// Uses 99 as the widened view range, the same value as the two methods below.
	/// </summary>
	public static void GroupExtendViewRange (eParty p, int missionId)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.party == p && unit.missionID == missionId) {
				unit.SetViewRange (99);
			}
		}
	}

	public static void ExtendViewRange (eParty p)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.party == p) {
				unit.SetViewRange (99);
			}
		}
	}

	/// <summary>
	/// Widens every living unit of the party except those whose missionID equals ignoreID.
	/// </summary>
	public static void ExtendViewRangeExceptID (eParty p, int ignoreID)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.party == p && unit.missionID != ignoreID) {
				unit.SetViewRange (99);
			}
		}
	}

	/// <summary>
	/// Only living enemy-party units keep a group alive. A group made only of friends or creatures,
	/// or an unknown id, reports true.
	/// </summary>
	public static bool IsGroupIdEliminated (int missionId)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.missionID == missionId && unit.party == eParty.enemy) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The id is compared with missionID, so this returns the first living member of that mission
	/// group.
	/// </summary>
	public static Unit GetUnitByID (int id)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.missionID == id) {
				return unit;
			}
		}
		
		return null;
	}

	public static Unit GetUnitByUpgrade (eUpgrade u)
	{
		foreach (Unit unit in units) {
			if (unit && unit.IsAlive() && unit.upgrade == u) {
				return unit;
			}
		}
		
		return null;
	}

	public static void ProvokeCreatureGroup (int missionId)
	{
		// Only ids below -1 are handled. For example, -2 is provoked, while -1 and 0 do nothing
		// and skip the boundary update.
		if (missionId < -1) {
			foreach (Unit unit in units) {
				if (unit && unit.IsAlive() && unit.party == eParty.creatureUnprovoked && unit.missionID == missionId) {
					unit.SetParty (eParty.creatureAggressive);
				}
			}

			CameraMove.UpdateBoundaries();
		}
	}

	public static void HealParty (eParty party)
	{
		foreach (Unit u in units) {
			if (u && u.IsAlive() && u.party == party) {
				// Heals by GetMaxHeal, the unit's own figure, which brings it back to full.
				u.Heal (u.GetMaxHeal(), false);
			}
		}
	}

	public static void ChangePartyOfGroup (int missionId, eParty pTo)
	{
		foreach (Unit u in units) {
			if (u && u.IsAlive() && u.missionID == missionId) {
				u.SetParty (pTo);
			}
		}

		CameraMove.UpdateBoundaries();
	}

	public static void ChangeParty (eParty pFrom, eParty pTo)
	{
		foreach (Unit u in units) {
			// Simple units keep their party.
			if (u && u.IsAlive() && u.simple == false && u.party == pFrom) {
				u.SetParty (pTo);
			}
		}

		CameraMove.UpdateBoundaries();
	}

	public static bool IsEnemyArmedUnitAround (Unit movingUnit, Vector3 pos, eParty party)
	{
		// Returns false when the ShowHiddenEnemies option is off, in any multiplayer game, or for
		// the WyvernBoss mover.
		if (!MUI_data.Get (eCheck.ShowHiddenEnemies) || MultiplayerGame.instance) {
			return false;
		}

		if(movingUnit.uIdentifier == eUnitIdentifier.WyvernBoss)
		{
			return false;
		}

		pos.z = -pos.x - pos.y;
		
		foreach (Unit u in units) {
			if (u && u.IsObstacle() && u.gameObject.activeSelf) {
				if(u.ControlFieldsAround() && 
					Party.AreEnemies((int)party, (int)u.party) &&	u.party != eParty.creatureUnprovoked && party != eParty.creatureAggressive) {
					var	d = Map.Distance (pos, u.pos);
					// Distances are integers, so only units at distance 0 or 1 count.
					if (d < 2) {
						return true;
					}
				}
			}
		}
		
		return false;
	}

	//--- Unit queries --------------------------------------------------------

	public static Unit[] GetUnitsInRange (Vector3 pos, int rangeMin, int range, eParty party, bool visibleOnly, bool enemy, Unit attacker)
	{
		pos.z = -pos.x - pos.y;
		var	units = new Unit[UnitManager.units.Length];
		var	count = 0;

		foreach (Unit u in UnitManager.units) {
			if (u == null || !u.IsObstacle() || !u.gameObject.activeSelf) {
				continue;
			}

			if (!(enemy && Party.AreEnemies ((int)party, (int)u.party)) &&
				!(!enemy && u.party == party)) {
				continue;
			}

			var	d = Map.Distance (pos, u.pos);
			if (d < rangeMin || d > range) {
				continue;
			}

			if (visibleOnly) {
				if (!Map.IsVisible (pos, u.pos, true)) {
					continue;
				}
			}

			// The attacker is optional. When it is given, its own target filter has the last word.
			if (attacker) {
				if (!attacker.CanAttackTargetFilter(u)) {
					continue;
				}
			}

			units[count] = u;
			count++;
		}
		
		if (count < 1) {
			return null;
		}

		var	returnUnits = new Unit[count];
		for (var i = 0; i < count; i++) {
			returnUnits[i] = units[i];
		}
		
		return returnUnits;
	}
	
	/// <summary>
	/// Uses the same filters as GetUnitsInRange but stops at the first match, so it costs no
	/// allocation.
	/// </summary>
	public static bool IsAnyUnitInRange (Vector3 pos, int rangeMin, int range, eParty party, bool visibleOnly, bool enemy)
	{
		pos.z = -pos.x - pos.y;
	
		foreach (Unit u in UnitManager.units) {
			if (u == null || !u.IsObstacle() || !u.gameObject.activeSelf) {
				continue;
			}

			if (!(enemy && Party.AreEnemies ((int)party, (int)u.party)) &&
				!(!enemy && u.party == party)) {
				continue;
			}

			var	d = Map.Distance (pos, u.pos);
			if (d < rangeMin || d > range) {
				continue;
			}

			if (visibleOnly) {
				if (!Map.IsVisible (pos, u.pos)) {
					continue;
				}
			}

			return true;
		}
	
		return false;
	}

	/// <summary>
	/// Measures straight-line distance between transforms, not tile distance. The threshold is 5 *
	/// (range + 1), so range 2 accepts distances under 15.
	/// </summary>
	public static bool IsAnyFriendlyUnitAtObjectRange (GameObject go, int range)
	{
		var pos = go.transform.position;
		
		foreach (Unit u in UnitManager.units) {
			if (u == null || !u.IsObstacle() || !u.gameObject.activeSelf) {
				continue;
			}
		
			if (Party.IsLocalPlayerParty (u) || Party.IsFriendOfLocalPlayerParty (u.party)) {
				var d = (u.transform.position - pos).magnitude;
			
				if (d < 5 * (range + 1)) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the same world-space threshold as above, but the unit must belong to exactly this
	/// party.
	/// </summary>
	public static bool IsAnyUnitAtObjectRange (GameObject go, int range, eParty party)
	{
		var	pos = go.transform.position;
		
		foreach (Unit u in UnitManager.units) {
			if (u == null || !u.IsObstacle() || !u.gameObject.activeSelf) {
				continue;
			}
		
			if (u.party != party) {
				continue;
			}
			
			var	d = (u.transform.position - pos).magnitude;
			
			if (d >= 5 * (range + 1)) {
				continue;
			}
	
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// The healer is read before any null test, so it must not be null. A unit qualifies if it
	/// shares the healer's party. It also qualifies when MissionRules allows healing allies and the
	/// unit is not hostile and not flagged preventHealingWhenNeutral. In that second case
	/// &amp;&amp; binds before ||.
	/// </summary>
	public static Unit[] GetUnitsForHealing (Vector3 pos, int range, Unit healer)
	{
		pos.z = -pos.x - pos.y;
		var	units = new Unit[UnitManager.units.Length];
		var	count = 0;
		
		foreach (Unit u in UnitManager.units) {
			if (u == null || !u.IsObstacle() || !u.gameObject.activeSelf) {
				continue;
			}

			if(healer.party == u.party || MissionRules.CanHealAllies () && !Party.AreEnemies((int)healer.party, (int)u.party) && !u.preventHealingWhenNeutral)
			{
				// A unit needs missing health, unless the healer's scroll is positive or neutral,
				// or is the dispel scroll.
				if (u.GetMaxHeal() > 0 || healer.GetAttackScrollParam() != null && healer.GetAttackScrollParam().IsPositiveOrNeutral() || healer.attackScroll == eScroll.arandur_dispel) {
					var d = Map.Distance (pos, u.pos);
					// The spiritTeleport scroll ignores range.
					if (d <= range || healer.attackScroll == eScroll.spiritTeleport) {
						if(healer != null && !healer.CanAttackTargetFilter(u))
						{
							continue;
						}

						units [count] = u;
						count++;
					}
				}
			}
		}
		
		if (count < 1) {
			return null;
		}

		var	returnUnits = new Unit[count];
		for (var i = 0; i < count; i++) {
			returnUnits[i] = units[i];
		}
		
		return returnUnits;
	}

	/// <summary>
	/// Returns positions, not units. The filters run in this order: simple units; party match as in
	/// GetUnitsInRange; heroes unless hero is set; magic-immune units when targeting enemies;
	/// unwounded units when woundedOnly is set; units with no attack when armed is set; units
	/// already holding scrollID. Unlike the other queries it has no active-object check.
	/// </summary>
	public static Vector3[] GetUnitsPos (eParty party, bool enemy, Vector3 pos, int range, bool hero, bool woundedOnly, bool armed, eScroll scrollID)
	{
		var	positions = new Vector3[UnitManager.units.Length];
		var	count = 0;
		
		foreach (Unit u in UnitManager.units) {
			if (u == null || !u.IsObstacle() || u.simple) {
				continue;
			}

			if (!(enemy && Party.AreEnemies ((int)party, (int)u.party)) &&
				!(!enemy && u.party == party)) {
				continue;
			}

			if (u.hero && !hero) {
				continue;
			}

			if (u.immuneToMagic && enemy) {
				continue;
			}

			if (woundedOnly && u.GetMaxHeal() <= 0) {
				continue;
			}

			if (armed && u.attack <= 0) {
				continue;
			}

			if (u.HasScroll(scrollID)) {
				continue;
			}
			
			// In multiplayer games it also skips friendly units summoned by a scroll and units
			// holding a scroll from the same group.
			if (MultiplayerGame.instance) {
				if (u.GetCreatedBy() == eUnitCreateType.scroll && enemy == false) {
					continue;
				}

				if (u.HasScrollFromGroup(scrollID)) {
					continue;
				}
			}

			var	d = Map.Distance (u.pos, pos);
			if (d > range) {
				continue;
			}

			positions[count] = u.pos;
			count++;
		}
		
		if (count < 1) {
			return null;
		}

		var	returnPos = new Vector3[count];
		for (var i = 0; i < count; i++) {
			returnPos[i] = positions[i];
		}	
		
		return returnPos;
	}

	public static Unit FindNearestUnitForCivil (Vector3 pos, eParty party)
	{
		Unit	nearest = null;
		var	nearestDist = -1;
		
		foreach (Unit u in UnitManager.units) {
			// Takes the nearest hostile unit by tile distance. nearestDist = -1 marks that none has been
			// found yet.
			if (u == null || !u.IsObstacle() || !Party.AreEnemies ((int)party, (int)u.party)) {
				continue;
			}
				
			// Ties keep the earlier registry entry, because replacing needs a strictly smaller
			// distance.
			var	dist = Map.Distance (pos, u.GetPos());
			if (nearestDist == -1 || nearestDist > dist) {
				nearest = u;
				nearestDist = dist;
			}
		}

		return nearest;
	}

	public static Unit FindNearestUnit (Vector3 pos, eUnitType type, eParty party, bool enemy, bool flying)
	{
		// Fills the map labels from pos, and GetLabel below reads them, so this call must come
		// first.
		Map.FillLabelsNoUnits (pos, type, flying);
		
		Unit	bestUnit = null;
		var	bestLabel = 32000;
		
		foreach (Unit u in UnitManager.units) {
			if (u == null || !u.IsObstacle()) {
				continue;
			}
			
			// Keeps the unit with the smallest positive label. Starting at 32000 means labels of
			// 32000 or more are never chosen.
			if (Map.GetLabel (u.pos) >= bestLabel) {
				continue;
			}
			
			// Labels of 0 or below are never chosen.
			if (Map.GetLabel (u.pos) <= 0) {
				continue;
			}

			if (!(enemy && Party.AreEnemies ((int)party, (int)u.party)) &&
				!(!enemy && u.party == party)) {
				continue;
			}
			
			bestUnit = u;
			bestLabel = Map.GetLabel (u.pos);
		}
		
		return bestUnit;
	}

	/// <summary>
	/// Matches uName exactly, among living units only.
	/// </summary>
	public static Unit[] GetUnitsByUnitName (string unitName)
	{
		if (UnitManager.units == null) {
			return null;
		}
		
		var	units = new Unit[UnitManager.units.Length];
		var	count = 0;
		
		foreach (Unit u in UnitManager.units) {
			if (u && u.IsAlive() && u.uName == unitName) {
				units[count] = u;
				count++;
			}
		}
		
		if (count < 1) {
			return null;
		}

		var	returnUnits = new Unit[count];
		for (var i = 0; i < count; i++) {
			returnUnits[i] = units[i];
		}
		
		return returnUnits;
	}

	public static Unit[] GetUnits (eParty party)
	{
		if (UnitManager.units == null) {
			return null;
		}
		
		var	units = new Unit[UnitManager.units.Length];
		var	count = 0;
		
		foreach (Unit u in UnitManager.units) {
			if (u && u.party == party && u.IsAlive()) {
				units[count] = u;
				count++;
			}
		}
		
		if (count < 1) {
			return null;
		}

		var	returnUnits = new Unit[count];
		for (var i = 0; i < count; i++) {
			returnUnits[i] = units[i];
		}
		
		return returnUnits;
	}
	
	/// <summary>
	/// Same as the single-party overload, with membership decided by Party.IsInParty.
	/// </summary>
	public static Unit[] GetUnits (eParty[] parties)
	{
		if (UnitManager.units == null) {
			return null;
		}
		
		var	units = new Unit[UnitManager.units.Length];
		var	count = 0;
		
		foreach (Unit u in UnitManager.units) {
			if (u && Party.IsInParty(u, parties) && u.IsAlive ()) {
				units[count] = u;
				count++;
			}
		}
		
		if (count < 1) {
			return null;
		}

		var	returnUnits = new Unit[count];
		for (var i = 0; i < count; i++) {
			returnUnits[i] = units[i];
		}
		
		return returnUnits;
	}

	/// <summary>
	/// Returns the first match in registry order, which is the order of registration unless slots
	/// were reused.
	/// </summary>
	public static Unit GetFirstAliveUnit (eParty party)
	{
		if (units == null) {
			return null;
		}
		
		foreach (Unit u in UnitManager.units) {
			if (u && u.party == party && u.IsAlive()) {
				return u;
			}
		}
		
		return null;
	}

	public static Unit GetFirstAliveUnit (eParty[] parties)
	{
		if (units == null) {
			return null;
		}

		for (var i = 0; i < units.Length; i++) {
			var	u = units[i];

			if (!u) {
				continue;
			}
			
			if (!u.IsAlive()) {
				continue;
			}

			if(!Party.IsInParty(u, parties))
			{
				continue;			
			}

			return u;
		}
		
		return null;
	}

	/// <summary>
	/// Simple and inanimate units are not counted.
	/// </summary>
	public static int CountUnits (eParty party)
	{
		if (units == null) {
			return 0;
		}
		
		var	count = 0;
	
		foreach (Unit u in UnitManager.units) {
			if (u && u.party == party && u.IsAlive() && !u.simple && !u.inanimate) {
				count++;
			}
		}
		
		return count;
	}
	
	public static int CountUnits (eParty[] parties)
	{
		if (units == null) {
			return 0;
		}
		
		var	count = 0;
	
		foreach (Unit u in UnitManager.units) {
			if (u && u.IsAlive() && !u.simple && !u.inanimate && Party.IsInParty(u, parties)) {
				count++;
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Counts every living non-simple unit of any party, inanimate ones included.
	/// </summary>
	public static int CountAllUnits ()
	{
		if (units == null) {
			return 0;
		}
		
		var	count = 0;
	
		foreach (Unit u in UnitManager.units) {
			if (u && u.IsAlive() && !u.simple) {
				count++;
			}
		}
		
		return count;
	}

	public static int CountUnits (string unitName, eParty party)
	{
		if (units == null) {
			return 0;
		}
		
		var	count = 0;
	
		foreach (Unit u in UnitManager.units) {
			if (u && u.IsAlive() && u.party == party && u.uName == unitName) {
				count++;
			}
		}
		
		return count;
	}

	/// <summary>
	/// Does not test IsAlive. It relies on IsObstacle and CanDoSomething to pick units that can
	/// still act.
	/// </summary>
	public static Unit[] GetActiveUnits (eParty party)
	{
		var	units = new Unit[UnitManager.units.Length];
		var	count = 0;
	
		foreach (Unit u in UnitManager.units) {
			if (u && u.party == party && u.IsObstacle () && u.CanDoSomething ()) {
				units[count] = u;
				count++;
			}
		}
		
		if (count < 1) {
			return null;
		}

		var	returnUnits = new Unit[count];
		for (var i = 0; i < count; i++) {
			returnUnits[i] = units[i];
		}
		
		return returnUnits;
	}

	//-------------------------------------------------------------------------

	public static void EndTurn (bool newTurn)
	{
		StepScrollsTurn ();

		if (units == null) {
			return;
		}
	
		foreach (Unit u in UnitManager.units) {
			if (u && u.IsAlive ()) {
				u.NewTurn (newTurn);
			}
		}
	}

	public static void StepScrollsTurn ()
	{
		if (units == null) {
			return;
		}
	
		foreach (Unit u in UnitManager.units) {
			if (u && u.IsAlive ()) {
				u.StepScrollsTurn ();
			}
		}
	}
	
	public void Update ()
	{
		// Pushes bodies only when the option changes, not every frame. Destroyed units still get
		// the call, because this loop tests != null rather than Unity's bool check.
		if (lastBodies != MUI_data.Get (eCheck.ShowBodies)) {
			lastBodies = MUI_data.Get (eCheck.ShowBodies);
		
			if (units != null) {
				foreach (Unit u in UnitManager.units) {
					if (u != null) {
						u.ShowBodies (lastBodies);
					}
				}
			}
		}
	}
	
	public static void RemoveUnitsOfRemovedMultiplayerParty (eParty party)
	{
        // GetUnits returns a fresh array, so removals inside the loop do not disturb the
        // iteration. Simple units are kept.
        var	units = GetUnits (party);
        if (units == null) {
            return;
         }

        foreach (Unit unit in units) {
            if (!unit.simple) {
                unit.Remove();
            }
        }
	}

	/// <summary>
	/// Scans in registry order and requires all three: matching party, alive, and the given
	/// upgrade.
	/// </summary>
	public static Unit GetFirstUnitWithUpgrade (eUpgrade upgrade, eParty party)
	{
		if (units == null) {
			return null;
		}

		for (var i = 0; i < units.Length; i++) {
			var	u = units[i];

			if (!u) {
				continue;
			}

			if (u.party != party) {
				continue;
			}

			if (!u.IsAlive()) {
				continue;
			}

			if (u.upgrade != upgrade) {
				continue;
			}

			return u;
		}

		return null;
	}
}
