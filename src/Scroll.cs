/*
 * A Scroll is a timed effect attached to a unit. SetData fills in its target, id, turn count,
 * parameter and the party whose round created it. BeforeApply decides whether a new scroll should
 * be added at all, given the scrolls the defender already has. Each StepScrollTurn call either
 * applies the scroll's per-turn health change or counts down a turn, depending on the healStep
 * flag. The remaining methods turn the id into modifiers for movement, damage, armour, absorption
 * and display text.
 */
using UnityEngine;

[System.Serializable]
public class Scroll : MonoBehaviour
{
	private Unit unit;
	private eScroll id;
	private int turns = 1;
	private int param1;
	private eParty createdAtRoundOfParty = eParty.player;
	
	// it needs healing, because it is in the decrease phase and not added yet
	private bool healStep;
	
	/// <summary>
	/// Tiers of the same effect; AreScrollsFromOneGroup treats ids in one row as the same kind.
	/// </summary>
	[System.NonSerialized]
	public static eScroll[][] scrollGroups = new eScroll[][]{
		new eScroll[]{eScroll.weaponDamage50,eScroll.weaponDamage75,eScroll.weaponDamage100},
		new eScroll[]{eScroll.shield_50,eScroll.shield_75,eScroll.shield_100},
		new eScroll[]{eScroll.healing_50,eScroll.healing_100,eScroll.healing_200},
		new eScroll[]{eScroll.poison_30,eScroll.poison_60,eScroll.poison_90},
		new eScroll[]{eScroll.haste_3,eScroll.haste_5,eScroll.haste_x},
		new eScroll[]{eScroll.reg_5,eScroll.reg_10,eScroll.reg_20}
	};
	
	[System.NonSerialized]
	public static eScroll[] spawnUnitScrolls = new eScroll[]{eScroll.golem_stone,eScroll.golem_lava,eScroll.spawn_Skeletons,eScroll.spawn_SkeletonsArchers};
	
	[System.NonSerialized]
	public static eScroll[] shieldScrolls = new eScroll[]{eScroll.shield_50,eScroll.shield_75,eScroll.shield_100};
	
	/// <summary>
	/// Scrolls with at least this many turns never count down in StepScrollTurn.
	/// </summary>
	[System.NonSerialized]
	public static int PERMANENT_SCROLL_TURN_COUNT = 1000;

	/// <summary>
	/// A fresh scroll starts with healStep true, so its first StepScrollTurn is a heal step; when
	/// restoring from a save the flag keeps its current value.
	/// </summary>
	public virtual  void  SetData ( Unit u, eScroll scrollID, int turnCount, int p1, eParty currTurnOfParty, bool fromSave  ){
		unit = u;
		id = scrollID;
		turns = turnCount;
		param1 = p1;
		createdAtRoundOfParty = currTurnOfParty;
		if(!fromSave)healStep = true;
	}
	
	public virtual  Unit  GetUnit (){
		return unit;
	}
	
	public virtual  eScroll  GetID (){
		return id;
	}
	
	public virtual  int  GetIDInt (){
		return (int)id;
	}
	
	public virtual  int  GetTurns (){
		return turns;
	}
	
	public virtual  void  SetTurns ( int turns  ){
		this.turns=turns;
	}
	
	public virtual  int  GetParam1 (){
		return param1;
	}
	
	public virtual  void  SetParam1 ( int p1  ){
		param1=p1;
	}
	
	public virtual  eParty  GetCreatedAtRoundOfParty (){
		return createdAtRoundOfParty;
	}
	
	/// <summary>
	/// Returns true when this scroll should be added to the defender; false means its effect was
	/// merged into existing scrolls or it must not be added.
	/// </summary>
	public virtual  bool  BeforeApply ( Unit defender  ){
		if(id==eScroll.arandur_dispel)
		{
			// Dispel on the player's or a friendly unit removes negative buffs and is added; on
			// anyone else it removes positive buffs and is not added.
			if(Party.IsPlayerParty(defender.party) || Party.IsFriendOfLocalPlayerParty(defender.party))
			{
				defender.RemoveScrollsByType(eBuffType.negative);
				return true;
			}
			else
			{
				defender.RemoveScrollsByType(eBuffType.positive);
				return false;
			}
		}
		// strengthens the existing burn instead of adding new scroll
		else if(id==eScroll.burn)
		{
			Scroll old = defender.GetScroll(eScroll.burn);
			if(!old) return true;
			// Stacks onto the existing burn, e.g. param1 10 becomes 20 and turns reset to 4.
			old.SetParam1(old.GetParam1() + 10);
			old.SetTurns(4);
			return false;
		}
		// changes only to bigger acid
		else if(id==eScroll.wyvernNewAcid)
		{
			Scroll old = defender.GetScroll(eScroll.wyvernNewAcid);
			// A weaker acid is rejected, e.g. old 20, new 15 gives false; an equal or stronger one
			// is added.
			return !old ? true : param1<old.param1 ? false : true;
		}
		else if(id==eScroll.transferHealth) return false;
		else if(id==eScroll.spiritTeleport) return false;
		
		return true;
	}
	
	public virtual  bool  HasEnded (){
		return turns<=0;
	}
	
	public virtual  void  End ( bool dispelled  ){
		UnityEngine.Object.Destroy(gameObject);
	}
	
	/// <summary>
	/// Each call flips healStep, so heal steps and countdown steps alternate; a countdown only
	/// happens on the round of the party that created the scroll.
	/// </summary>
	public virtual  void  StepScrollTurn (){
		
		// it is healstep for previous turn
		if(healStep)
		{
			healStep = false;
		
			// healing
			int reg = RegenerateHealth();
			// Negative values from burn or acid deal damage through Heal; in multiplayer only the
			// local player's party applies it.
			if(reg != 0 && unit)
				if(!MultiplayerGame.instance || Party.IsLocalPlayerParty(unit))
					unit.Heal(reg, false, false);
		
		}
		// decrease
		else if(Mission.turnOfParty == createdAtRoundOfParty)
		{
			healStep = true;
		
			if(turns< PERMANENT_SCROLL_TURN_COUNT)
			{
				turns -= 1;
				if(turns<1)
					End(false);
			}
		}
	}

	public virtual  bool  IsFreeze (){
		return id==eScroll.freeze || id==eScroll.petrify;
	}

	public virtual  int  AddMoveRange (){
		// Haste gives +3, chasing +6, maim -1, greater maim -4; freeze, petrify and root give
		// -100, which in effect stops movement.
		return  id==eScroll.haste_3 || id==eScroll.haste_5 || id==eScroll.haste_x ? 3 : id==eScroll.freeze || id==eScroll.petrify || id==eScroll.root ? -100 : id==eScroll.maim ? -1 : id==eScroll.greaterMaim ? -4 : id==eScroll.chasing ? 6 : 0;
	}
	
	public virtual  int  RegenerateHealth (){
		if(id==eScroll.burn) return -param1;
		else if(id==eScroll.wyvernNewAcid) return -param1;
		return ScrollParam.GetRegeneration(id);
	}
	
	public virtual  int  AddDamage ( int d  ){
		// Integer percent, truncated: 50 percent of 15 is 750/100 = 7.
		return ScrollParam.GetDamagePercent(id) * d / 100;
	}
	
	public virtual  int  AddArmor (){
		return ScrollParam.GetArmour(id);
	}
	
	public virtual  bool  CanAbsorb (){
		return id==eScroll.absorb;
	}
	
	// absorbs damage and returns what left to receive
	public virtual  int  AbsorbDamage ( int damage  ){
		// damage is healing
		if(damage<=0) return damage;
		
		// enough to absorb
		if(param1>=damage)
		{
			param1 -= damage;
			return 0;
		}
		
		// Example: param1 30 and damage 50 return 20, empty the shield and set turns to 0, so
		// HasEnded becomes true.
		damage-=param1;
		param1=0;
		turns=0;
		return damage;
	}
	
	public virtual  string  GetDisplayText (){
		// Burn, absorb and acid show their current param1; dot texts use fixed values; other ids
		// use the key built from their numeric id.
		return id==eScroll.dot_20 ? Trl.GetFormat("tScroll_201","20") : id==eScroll.dot_40 ? Trl.GetFormat("tScroll_201","40") : id==eScroll.burn ? Trl.GetFormat("tScroll_209", string.Empty +  param1 ) : id==eScroll.absorb ? Trl.GetFormat("tScroll_210", string.Empty + param1) : id==eScroll.wyvernNewAcid ? Trl.GetFormat("tScroll_201", string.Empty + param1) : Trl.Get("tScroll_" + GetIDInt());
	}
	
	/// <summary>
	/// Finds the first group that contains s1 and returns true only if s2 is in that same group; an
	/// id outside every group matches only itself.
	/// </summary>
	public static  bool  AreScrollsFromOneGroup ( eScroll s1, eScroll s2  ){
		if(s1 == s2) return true;
		for(int groupIndex=0; groupIndex<scrollGroups.Length;groupIndex++)
		{
			for(int idIndex=0; idIndex<scrollGroups[groupIndex].Length;idIndex++)
			{
				if(s1 == scrollGroups[groupIndex][idIndex])
				{
					for(int i=0; i<scrollGroups[groupIndex].Length; i++)
					{
						if(s2 == scrollGroups[groupIndex][i]) return true;
					}
					return false;
				}
			}
		}
		return false;
	}
	
	public static  bool  IsSpawnUnitScroll ( eScroll s  ){
		for(int i=0; i<spawnUnitScrolls.Length; i++)
		{
			if(s==spawnUnitScrolls[i]) return true;
		}
		return false;
	}
	
	public static  bool  IsShieldScroll ( eScroll s  ){
		for(int i=0; i<shieldScrolls.Length; i++)
		{
			if(s==shieldScrolls[i]) return true;
		}
		return false;
	}
	
	public virtual  void  Main (){}
}
