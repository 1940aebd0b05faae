/*
 * Holds the settings for each scroll as a component, with int and float containers that keep
 * separate singleplayer and multiplayer values. The castRange, damage and turns properties pick
 * the multiplayer value whenever a MultiplayerGame instance exists. Descr builds a localisation
 * key from the id and passes it to GetScrollDescription, which fills the format arguments from
 * these properties, the static per-id tables below and, for unit-spawning scrolls, stats read from
 * the prefab's Unit.
 */
using UnityEngine;

/// <summary>
/// The one-argument constructor gives both modes the same value, so new SingleMulti_Val_int(4)
/// means 4 in singleplayer and in multiplayer.
/// </summary>
[System.Serializable]
public class SingleMulti_Val_int
{		
	public int singleplayer;
	public int multiplayer;
	public SingleMulti_Val_int(){
		singleplayer = 0;
		multiplayer = 0;		
	}
	public SingleMulti_Val_int(int val){
		singleplayer = multiplayer = val;
	}
	public SingleMulti_Val_int(int s, int m){
		singleplayer = s;
		multiplayer = m;
	}
}

[System.Serializable]
public class SingleMulti_Val_float
{		
	public float singleplayer;
	public float multiplayer;
	public SingleMulti_Val_float(){
		singleplayer = 0;
		multiplayer = 0;		
	}
	public SingleMulti_Val_float(float val){
		singleplayer = multiplayer = val;
	}
	public SingleMulti_Val_float(float s, float m){
		singleplayer = s;
		multiplayer = m;
	}
}

[System.Serializable]
public class ScrollParam : MonoBehaviour
{	
	public eScroll id;
    public eRace race = eRace.all;
    public eCastPlace castOn;

    // icon material
    public Material icon;

    // prefab for bonuses that spawn gameobjects
    public GameObject prefab;

    // cast radius
    public SingleMulti_Val_int castRange_value = new SingleMulti_Val_int(4);

    // damage value
    public SingleMulti_Val_int damage_value = new SingleMulti_Val_int(0);

    // 0 - without range, value 1,2,3 - effect range
    public int range;

    // effect duration
    public SingleMulti_Val_int turns_value = new SingleMulti_Val_int(3);

    // gold price
    public int cost_gold = 100;	

    // hex that we'll put under each cell we cast on
    public GameObject castHex;

    // effect that will play on each hex
    public GameObject castEffect;

    // sound
    public eSoundFX castSound;
	
	// target type
	public eBuffType type = eBuffType.none;

    /// <summary>
    /// The multiplayer value is used whenever MultiplayerGame.instance is non-null, otherwise the
    /// singleplayer one; damage and turns follow the same rule.
    /// </summary>
    public virtual int castRange
    {
        get
        {
            return MultiplayerGame.instance == null ? castRange_value.singleplayer : castRange_value.multiplayer;
        }
    }

    public virtual int damage
    {
        get
        {
            return MultiplayerGame.instance == null ? damage_value.singleplayer : damage_value.multiplayer;
        }
    }

    public virtual int turns
    {
        get
        {
            return MultiplayerGame.instance == null ? turns_value.singleplayer : turns_value.multiplayer;
        }
    }

    public virtual bool IsAvailable()
    {
        // eRace.all makes the scroll available to every race; otherwise the race's int value must
        // equal Player.currentRace.
        return race == eRace.all || (int)race == Player.currentRace;
    }

    public virtual string Name()
	{
		return Trl.Get("tScroll_" + (int)id);
	}
	
	// descr
	public virtual string Descr()
	{
		string trl = "tScrollD_" + (int)id;
		
		// In multiplayer GetArmour gives shield_100 only 85, so the key gets an "m" suffix and
		// selects a different text for the lower value.
		if( id == eScroll.shield_100 && GetArmour(id) < 100)
			trl += "m";
		
		return GetScrollDescription(trl);
	}

	// descr
	public virtual string GetScrollDescription(string trl)
	{
		int healthTotal = 0;
		int damageTotal = 0;
		int attackRange = 0;

		// Health, damage and range totals are computed only for unit-spawning scrolls that have a
		// prefab; for every other scroll they stay 0 in the formatted text.
		if (Scroll.IsSpawnUnitScroll(id) && prefab != null)
		{
			var pref = prefab;
			var needDestroy = false;
			// In multiplayer, a prefab carrying UnitMultiplayerParamsOverwrite is read through an
			// inactive temporary copy instead of the asset, and that copy is destroyed once the
			// stats are taken.
			if (MultiplayerGame.instance && prefab.GetComponent(typeof(UnitMultiplayerParamsOverwrite)))
			{
				pref = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
				pref.SetActive(false);
				needDestroy = true;				
			}

			Unit unit = (Unit)pref.GetComponent(typeof(Unit));
			var premium = false;
			var up = Upgrades.GetParam((int)unit.upgrade);
			if (up)
				premium = up.premium;
			var unitMaxCount = unit.count;
			// Without a premium upgrade the count is capped at the local party's team size, e.g.
			// count 5 with team size 3 gives 3.
			if (!premium)
				unitMaxCount = Mathf.Min(unitMaxCount, Player.GetTeamSize(Party.GetLocalPlayerParty()));

			var units = unitMaxCount;
			// Units with attackRange 1 count at most 3 toward damage but all of them toward
			// health: count 5, HP 100, attack 20 gives healthTotal 500 and damageTotal 60.
			if(unit.attackRange == 1)
			{
				units = Mathf.Min(unitMaxCount, 3);
			}
			healthTotal = (int)(unit.HP * unitMaxCount);
			damageTotal = (int)(units * Mathf.Max(0, unit.attack));
			attackRange = unit.attackRange;

			if (needDestroy)
				Destroy(pref);
		}

		// Format arguments in order: damage, turns, armour, healing, regeneration, damage percent,
		// healthTotal, damageTotal, attackRange; regeneration and damage percent pass through
		// Mathf.Abs, so dot_20's -20 is shown as 20.
		return Trl.GetFormat(trl, string.Empty + this.damage, string.Empty + this.turns, string.Empty + GetArmour(id), string.Empty + GetHealing(id), string.Empty + Mathf.Abs(GetRegeneration(id)), string.Empty + Mathf.Abs(GetDamagePercent(id)), string.Empty + healthTotal, string.Empty + damageTotal, string.Empty + attackRange);
	}
	
	// actual type if neutral
	public virtual bool IsPositiveOrNeutral()
	{
		return type == eBuffType.positive || type == eBuffType.neutral;
	}
	
	// actual type if neutral
	public virtual bool isNegativeOrNeutral()
	{
		return type == eBuffType.negative || type == eBuffType.neutral;
	}
	
	// real type
	public virtual bool IsPositive()
	{
		return type == eBuffType.positive;
	}
	
	// real type
	public virtual bool IsNegative()
	{
		return type == eBuffType.negative;
	}
	
	public virtual GameObject Prefab()
	{
		return prefab;
	}
	
	//_______________________________________________
	// static functions
	public static int GetArmour( eScroll s)
	{
		int armour = 0;
		switch (s)
		{
			case eScroll.shield_50:
				armour = 50;
				break;
			case eScroll.shield_75:
				armour = 75;
				break;
            case eScroll.shield_100:
                // shield_100 gives 85 armour in multiplayer and 100 in singleplayer; ids not
                // listed return 0.
                if (MultiplayerGame.instance)
                    armour = 85;
                else
				    armour = 100;
				break;
			case eScroll.invulnerable:
				armour = 100;
				break;
		}		
		return armour;
	}
	
	public static int GetHealing( eScroll s)
	{
		int healing = 0;
		switch (s)
		{
			case eScroll.healing_50:
				healing = 50;
				break;
			case eScroll.healing_100:
				healing = 100;
				break;
			case eScroll.healing_200:
				healing = 200;
				break;
		}		
		return healing;
	}
	
	public static int GetRegeneration( eScroll s)
	{
		int regeneration = 0;
		switch (s)
		{
			case eScroll.reg_5:
				regeneration = 5;
				break;
			case eScroll.reg_10:
				regeneration = 10;
				break;
			case eScroll.reg_20:
				regeneration = 20;
				break;
			// Damage-over-time scrolls return negative regeneration, which GetScrollDescription
			// shows without its sign.
			case eScroll.dot_20:
				regeneration = -20;
				break;
			case eScroll.dot_40:
				regeneration = -40;
				break;
		}		
		return regeneration;
	}
	
	public static int GetDamagePercent( eScroll s)
	{
		int damage = 0;
		switch (s)
		{
			case eScroll.poison_cloud:
				damage = -50;
				break;
			case eScroll.weakening_50:
				damage = -50;
				break;
			case eScroll.weaponDamage50:
				damage = 50;
				break;
			case eScroll.weaponDamage75:
				damage = 75;
				break;
			case eScroll.weaponDamage100:
				damage = 100;
				break;
			case eScroll.poison_30:
				damage = 30;
				break;
			case eScroll.poison_60:
				damage = 60;
				break;
			case eScroll.poison_90:
				damage = 90;
				break;
			case eScroll.disabled:
				damage = -1000;
				break;

		}		
		return damage;
	}	
	
	/// <summary>
	/// Only arandur_dispel returns true.
	/// </summary>
	public static bool GetDebuffImmunity( eScroll s)
	{
		bool bImmunity = false;
		switch (s)
		{
			case eScroll.arandur_dispel:
				bImmunity = true;
				break;
		}		
		return bImmunity;
	}
}
