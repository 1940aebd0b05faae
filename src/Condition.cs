using UnityEngine;

/*! Class containing integral logical condition used in MissionLogic class. */
[System.Serializable]
public class Condition
{
	/*! Enum containing all conditions used in mission logic system. */
	[System.Serializable]
	public enum eCondition
	{
		turnEqual = 0, //!<Is equal to currently set turn amount.
		stepEqual = 1, //!<Is equal to currently set step amount.
		unitID_destroyed = 2, //!<Is destroyed or is not on board.
		enemyPartyDestroyed = 3, //!<All enemy party is destroyed.
		unitID_at_object = 4, //!<Unit is at given object's position.
		always_true = 5, //!<Always true.
		objectRemoved = 6, //!<Object no longer exist.
		unitID_at_object_range = 7, //!<Unit is no more than <paramref name="range"/> away from given object's position.
		hp_below = 8, //!<Unit has HP below <paramref name="range"/>.
		enemyPartyCountLowerThan = 9, //!<Enemy party has less units left than <paramref name="param"/>.
		unitID_isAlive = 10, //!<Unit is alive.
		isAnyPlayerUnitNearUnitID = 11, //!<Any player unit is closer to given unit than <paramref name="range"/>.
		isAnyPlayerUnitNearGameObject = 12, //!<Any player unit is closer to given object than <paramref name="range"/>.
		isEnemyUnitIdEliminated = 13, //!<Enemy unit is eliminated.
		UnitIdCanReachObject = 14, //!<Unit can reach object.
		turnModuloIsEqualTo = 15, //!<Mission.Turn %(modulo) <paramref name="param"/>.
		ePartyCountLowerThan = 16, //!<Party has less units left than <paramref name="range"/>.
		isAnyEnemyUnitNearGameObject = 17, //!<Any enemy in range of <paramref name="range"/> of <paramref name="go"/>.
		isGroupIdEliminated = 18, //!<All units of given groupID are eliminated.
		unitID_not_at_object_range = 19, //!<Unit is more than <paramref name="range"/> away from given object's position.
		isAnyUnitEliminated = 20, //!<Ally or enemy unit (specified by exact party in <paramref name="parties"/> and another units in <paramref name="integers"/>) is dead.
		isDifficultyHigherThan = 21, //!<Game difficulty level is higher than <paramref name="param"/>.
		isDifficultyEqualTo = 22, //!<Game difficulty level is equal to <paramref name="param"/>.
		isAnyPlayerOrFriendUnitNearGameObject = 23, //!<Any player unit is closer to given object than <paramref name="range"/>.
		isUnitIdInParty = 24, //!<Unit is specified by exact party in <paramref name="parties"/> and UnitID in <paramref name="integers"/>.
		isAnyUnitInAttackRangeOfUnitId = 25, //!<Any unit in attack range of given unit.
		unitIdHasScrollBonus = 26, //!<Unit has given scroll bonus.
		unitIdDoesNotHaveScrollBonus = 27, //!<Unit does not have given scroll bonus.
		IsUnitIdCloserToFirstObject = 28, //!<Unit is closer to the first given object than to any other.
		WomenCountLowerThan = 29, //!<Fewer than <paramref name="param"/> villagers are left.
		IsAnyUnitAlive = 30, //!<Any unit from given list is alive.
	}

	public eCondition condition;
	public int param;
	public GameObject go;
	public int range;

	/// <summary>
	/// Evaluates this condition against the current mission state; any case not handled, or whose
	/// unit or object is missing, yields false.
	/// </summary>
	public virtual bool Check()
	{
		bool res = false;

		switch(condition)
		{
		case eCondition.stepEqual:
			if(Mission.step == param) res = true;
			break;
		case eCondition.turnEqual:
			if(Mission.turn == param) res = true;
			break;
		case eCondition.enemyPartyDestroyed:
			res = UnitManager.CountUnits(eParty.enemy) < 1;
			break;
		case eCondition.unitID_destroyed:
			// A unit that cannot be found counts as destroyed.
			if(!UnitManager.GetUnitByID(param))
				res = true;
			break;
		case eCondition.unitID_at_object:
			{
				Unit un = UnitManager.GetUnitByID(param);
				if(un)
				if((un.transform.position - go.transform.position).magnitude < 5)
					res = true;
			}
			break;
		case eCondition.unitID_at_object_range:
			{
				Unit un = UnitManager.GetUnitByID(param);
				if(un)
				if((un.transform.position - go.transform.position).magnitude < 5 * (range + 1))
					res = true;
			}
			break;
		case eCondition.unitID_not_at_object_range:
			{
				Unit un = UnitManager.GetUnitByID(param);
				// This is the exact complement of unitID_at_object_range, except that a missing
				// unit gives false for both.
				if(un)
				if((un.transform.position - go.transform.position).magnitude >= 5 * (range + 1))
					res = true;
			}
			break;
			
		case eCondition.objectRemoved:
			if(!go)
				res = true;
			break;
		case eCondition.always_true:
			res = true;
			break;
		case eCondition.hp_below:
		{
			Unit un2 = UnitManager.GetUnitByID(param);
			if(un2 && un2.GetHP() < range)
				res = true;
		}
		break;
		case eCondition.enemyPartyCountLowerThan:
			res = UnitManager.CountUnits(eParty.enemy) < param;
			break;
		case eCondition.unitID_isAlive:
		{
			Unit un3 = UnitManager.GetUnitByID(param);
			if(un3 && un3.GetHP() > 0)
				res = true;
		}
			break;
		case eCondition.isAnyPlayerUnitNearUnitID:
		{
			Unit un = UnitManager.GetUnitByID(param);
			if(un)
				res = UnitManager.IsAnyUnitInRange(un.pos, 1, range, eParty.player, false, false);
		}
			break;
		case eCondition.isAnyPlayerUnitNearGameObject:
			res = UnitManager.IsAnyUnitAtObjectRange(go, range, eParty.player);
			break;
		case eCondition.isEnemyUnitIdEliminated:
		{
			Unit un4 = UnitManager.GetUnitByID(param);
			// A unit still present but no longer in the enemy party also counts as eliminated.
			if(!un4 || un4.GetHP() <= 0.1f)
				res = true;
			else
			if(un4.GetParty() != eParty.enemy)
				res = true;
		}
		break;
		case eCondition.UnitIdCanReachObject:
		{
			Unit un5 = UnitManager.GetUnitByID(param);
			if(un5)
			if(Map.GetPath(un5.GetPos(), Map.World2Cube(go.transform.position), un5.type, un5.GetParty(), un5) != null)
				res = true;
		}
			break;
		case eCondition.turnModuloIsEqualTo:
			// Param is the divisor and range the expected remainder, so param 3 with range 1 is
			// true on turns 1, 4, 7.
			res = Mission.turn % param == range;
			break;
		case eCondition.ePartyCountLowerThan:
			// Param holds the party cast to eParty and range holds the limit.
			res = UnitManager.CountUnits((eParty)param) < range;
			
			break;
		case eCondition.isAnyEnemyUnitNearGameObject:
			res = UnitManager.IsAnyUnitAtObjectRange(go, range, eParty.enemy);
			
			break;
		case eCondition.isGroupIdEliminated:
			res = UnitManager.IsGroupIdEliminated(param);
			break;
		case eCondition.isAnyUnitEliminated:
		{
			LogicComplexData lcd = (LogicComplexData)go.GetComponent(typeof(LogicComplexData));
			if(lcd && lcd.integers != null)
			{
				eParty party = eParty.enemy;
				
				if(lcd.parties != null && lcd.parties.Length >= 1)
					party = lcd.parties[0];
				
				// True as soon as any listed unit is missing, at or below 0.1 HP, or outside the
				// expected party.
				foreach(int u in lcd.integers)
				{
					Unit un6 = UnitManager.GetUnitByID(u);
					
					if(!un6 || un6.GetHP() <= 0.1f)
					{ res = true; break; }
					if(un6.GetParty() != party)
					{ res = true; break; }
				}
			}
		}
			break;
		case eCondition.isDifficultyHigherThan:
			res = Player.GetDifficulty() > param;
			break;
		case eCondition.isDifficultyEqualTo:
			res = Player.GetDifficulty() == param;
			break;
		case eCondition.isAnyPlayerOrFriendUnitNearGameObject:
			res = UnitManager.IsAnyFriendlyUnitAtObjectRange(go, range);
			break;
		case eCondition.isUnitIdInParty:
		{
			LogicComplexData lcd = (LogicComplexData)go.GetComponent(typeof(LogicComplexData));
			
			// Only the first unit ID and first party are used; CheckData reports when either array
			// is empty.
			Unit un = UnitManager.GetUnitByID(lcd.integers[0]);
			if(!un || !un.IsAlive()) break;
			
			res = un.GetParty() == lcd.parties[0];
		}
			break;
		case eCondition.isAnyUnitInAttackRangeOfUnitId:
		{
			Unit un = UnitManager.GetUnitByID(param);
			if(!un || !un.IsAlive()) break;
			
			// True when at least one unit can be hit from this unit's position, using its minimum
			// and maximum attack range.
			res = UnitManager.GetUnitsInRange(un.GetPos(), un.attackRangeMin, un.attackRange, un.GetParty(), !un.mortar, true, un) != null;
		}
			break;
		case eCondition.unitIdHasScrollBonus:
		{
			LogicComplexData lcd = (LogicComplexData)go.GetComponent(typeof(LogicComplexData));
			
			Unit un = UnitManager.GetUnitByID(lcd.integers[0]);
			if(!un) break;
			
			res = un.HasScroll(lcd.scrolls[0]);
		}
			break;
		case eCondition.unitIdDoesNotHaveScrollBonus:
		{
			LogicComplexData lcd = (LogicComplexData)go.GetComponent(typeof(LogicComplexData));
			
			Unit un = UnitManager.GetUnitByID(lcd.integers[0]);
			if(!un) break;
			
			res = !un.HasScroll(lcd.scrolls[0]);
		}
			break;
		case eCondition.IsUnitIdCloserToFirstObject:
		{
			LogicComplexData lcd = ((LogicComplexData)go.GetComponent(typeof(LogicComplexData)));
			
			Unit un = UnitManager.GetUnitByID(lcd.integers[0]);
			if(!un) break;
			
			// True unless some other listed object is strictly nearer, so a tie with the first
			// object still counts as true.
			res = true;
			float dist = (un.transform.position - lcd.objects[0].transform.position).sqrMagnitude;
			for(int i=1;i<lcd.objects.Length;i++)
			if((un.transform.position - lcd.objects[i].transform.position).sqrMagnitude < dist)
			{ res = false; break;}
		}
			break;
		case eCondition.WomenCountLowerThan:
			// Villagers are counted by their translated name, across both player and friend
			// parties.
			res = UnitManager.CountUnits(Trl.Get("tVillagers"), eParty.player) +
				  UnitManager.CountUnits(Trl.Get("tVillagers"), eParty.friend) < param;
			break;
		case eCondition.IsAnyUnitAlive:
		{
			res = false;
			LogicComplexData lcd = ((LogicComplexData)go.GetComponent(typeof(LogicComplexData)));
			if(!lcd || lcd.integers == null) break;
			
			foreach(int i in lcd.integers)
			{
				Unit un = UnitManager.GetUnitByID(i);
				// A unit counts as alive here only above 0.1 HP.
				if(un && un.GetHP() > 0.1f)
				{ res = true; break;}
			}
		}
			break;
		}

		return res;
	}
	
	/// <summary>
	/// Logs setup problems so a misconfigured condition shows up before Check runs.
	/// </summary>
	public virtual void CheckData()
	{
		switch(condition)
		{
		case eCondition.unitID_destroyed:
		case eCondition.hp_below:
			if(!UnitManager.GetUnitByID(param))
				Debug.LogError("brak unita o ID:" + param);
			break;
		case eCondition.turnModuloIsEqualTo:
			if(param == 0) Debug.LogError("Division by 0.");
			break;
		case eCondition.isGroupIdEliminated:
			// Group IDs used by conditions must be -2 or lower.
			if(param >= -1) Debug.LogError("GroupId must be lower or equal to -2.");
			break;

		case eCondition.isUnitIdInParty:
		if(!go)Debug.LogError(MissionLogic.NO_GAME_OBJECT);
		else
		{
			LogicComplexData lcd = (LogicComplexData)go.GetComponent(typeof(LogicComplexData));
			if(!lcd) Debug.LogError(MissionLogic.NO_LOGIC_COMPLEX_DATA);
			else
			if(lcd.integers == null || lcd.integers.Length == 0) Debug.LogError(MissionLogic.INCOMPLETE_LOGIC_DATA);
			else
			if(lcd.parties == null || lcd.parties.Length == 0) Debug.LogError(MissionLogic.INCOMPLETE_LOGIC_DATA);
		}
		break;

		case eCondition.unitIdHasScrollBonus:
		if(!go)Debug.LogError(MissionLogic.NO_GAME_OBJECT);
		else
		{
			LogicComplexData lcd = (LogicComplexData)go.GetComponent(typeof(LogicComplexData));
			if(!lcd) Debug.LogError(MissionLogic.NO_LOGIC_COMPLEX_DATA);
			else
			if(lcd.integers == null || lcd.integers.Length == 0) Debug.LogError(MissionLogic.INCOMPLETE_LOGIC_DATA);
			else
			if(lcd.scrolls == null || lcd.scrolls.Length == 0) Debug.LogError(MissionLogic.INCOMPLETE_LOGIC_DATA);
		}
		break;

		case eCondition.unitIdDoesNotHaveScrollBonus:
		if(!go)Debug.LogError(MissionLogic.NO_GAME_OBJECT);
		else
		{
			LogicComplexData lcd = (LogicComplexData)go.GetComponent(typeof(LogicComplexData));
			if(!lcd) Debug.LogError(MissionLogic.NO_LOGIC_COMPLEX_DATA);
			else
			if(lcd.integers == null || lcd.integers.Length == 0) Debug.LogError(MissionLogic.INCOMPLETE_LOGIC_DATA);
			else
			if(lcd.scrolls == null || lcd.scrolls.Length == 0) Debug.LogError(MissionLogic.INCOMPLETE_LOGIC_DATA);
		}
		break;

		case eCondition.IsUnitIdCloserToFirstObject:
		if(!go)Debug.LogError(MissionLogic.NO_GAME_OBJECT);
		else
		{
			LogicComplexData lcd = (LogicComplexData)go.GetComponent(typeof(LogicComplexData));
			if(!lcd) Debug.LogError(MissionLogic.NO_LOGIC_COMPLEX_DATA);
			else
			if(lcd.integers == null || lcd.integers.Length == 0) Debug.LogError(MissionLogic.INCOMPLETE_LOGIC_DATA);
			else
			if(lcd.objects == null || lcd.objects.Length == 0) Debug.LogError(MissionLogic.INCOMPLETE_LOGIC_DATA);
		}
		break;
		}
	}
}
