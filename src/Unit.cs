/*
 * A hex-grid battle unit built from up to nine animated soldier objects, tracking party, HP, move
 * points, charge bonus and timed scroll effects. Start sets the unit up over several frames: it
 * may swap itself for a higher-upgrade prefab, scales stats by difficulty and soldier count,
 * applies any values restored by LoadFromString, and spawns the soldiers around its hex. Each
 * turn, NewTurn refills move points and flags, Move walks a path hex by hex, and Attack or
 * HealOther drive the soldiers' own coroutines and then close the unit's turn through EndTurn.
 * Damage flows through Hit, which applies attacker scrolls, absorb scrolls and armor, shield and
 * height multipliers; ResolveDeath then trims the soldier count to match the remaining HP. In
 * multiplayer the local side computes each result and sends it, while the OnRemote methods only
 * apply the values they receive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// One unit on the map. HP, maxHP and attack are totals for the whole group; individualHP is the HP
/// of one soldier before it is multiplied by count.
/// </summary>
[System.Serializable]
public class Unit : MonoBehaviour
{
	//General
	[HeaderAttribute("==== Mission Settings ====")]
	public int missionID=-1;				//unique identifier
	/// <summary>
	/// Raised in Start to at least attackRange, and set to 8 or 99 by Hit once the unit is
	/// attacked.
	/// </summary>
	public int viewRange=20;
	public eParty party; 

	public bool usePlayerUpgrade=false;

	[HeaderAttribute("==== General Settings ====")]
	public eAIType 		AIsetting=eAIType.standard;		
	public eRace 		race;
	public eUpgrade		upgrade;
	public int			upgradeVal=100;
	public string 		uName="Infantry";
	public string		info=string.Empty;
	public int 			iconIndex;
	public Material 	portrait;
	public eUnitType 	type;
	//General Stats
	public float 		HP = 100;
	public float[]   	difficultyHP; //HP for normal, hard, elite
	public float 		attack = 30;
	public float[] 		difficultyAttack; //Attack for normal, hard, elite
	/// <summary>
	/// Number of living soldiers. Start caps it at 9 to match the fixed-size soldier array, and
	/// ResolveDeath lowers it as HP drops.
	/// </summary>
	public int 			count=9;
	/// <summary>
	/// Move points. Start triples the inspector value. Move spends them per hex, and Attack and
	/// HealOther set them to -100 so that nothing is left for the turn.
	/// </summary>
	public int 			moveRange=4;
	private int 		maxMoveRange=4;
	public int 			attackRange=1;
	public int 			attackRangeMin=1;
	/// <summary>
	/// Damage multiplier built up by straight-line moves of a charging unit; reset to 1 on each new
	/// turn, on each new move and after an attack.
	/// </summary>
	private float 		chargeMul=1;
	/// <summary>
	/// Flat direction of the last step taken while charging; the charge bonus applies only while
	/// the unit or its target lines up with it.
	/// </summary>
	private Vector3		chargeDir=Vector3.zero;
	public float 		armor;
	public int 			shield;
	//Unit Condition
	public Vector3   	pos;
	public	GameObject 	prefab;				//prefab for single soldier prefab
	private bool 		initialized=false;

	/// <summary>
	/// Full-strength HP of the whole group (per-soldier HP times count), used for condition ratios
	/// and heal caps.
	/// </summary>
	private float 		maxHP=100;
	private float 		individualHP;
	/// <summary>
	/// Soldier count at full strength, used with GetCondition to work out how many soldiers survive
	/// at a given HP.
	/// </summary>
	private int 		maxCount;			//orginial unit count

	private AnimatedCharacter[] 	soldier;	//soldier visuals
	private GameObject				floatingIcon;

	private bool 	didAttackThisTurn=false;		// true if this unit attacked this turn at least once
	private bool	didHealThisTurn=false;
	private bool 	endTurn=false;				//if true no move, no attack given (end unit's turn)

	/// <summary>
	/// -1 means nothing was loaded. LoadFromString fills these values and Start applies them after
	/// the stats are computed.
	/// </summary>
	private float		HPfromLoad=-1;		
	private float 		countFromLoad=-1;

	private bool		ready=false;			//ready if initialized and properly instantiated
	private int			multiUID;
	private eUnitCreateType	createType=eUnitCreateType.other;

	private bool		visible=true;
	private GoblinSpirit	goblinSpirit;
	private bool		ignoreArmorFromCharge=false;

	private bool moving=false;					//set to true while running Move Co
	private bool breakMoving=false;			//break Move Co

	private bool attacking=false;				//set to true while attacking
	private bool breakAttacking=false;			//break attacking corutine

	private bool healingOther=false;				//set to true while healing other unit
	private bool breakHealingOther=false;			//break healOther corutine

	/// <summary>
	/// Refilled from ScrollManager.GetMaxCastCount in Start and NewTurn, except for simple units.
	/// </summary>
	[HideInInspector]	public int		castCount=1;            //number of allowed casting
	[HideInInspector]	public bool		hideGate=false;         //if true hide this gate instead of destroy
	/// <summary>
	/// Stays -1 until SetPartyByScroll first changes the party. It is saved as field 12 and checked
	/// by Start before upgrading a unit to the player's level.
	/// </summary>
	private 			int			partyBeforeScroll=-1;	//in Mission3 player gives party to enemies to join battle (scroll)
	[HideInInspector][NonSerialized]
	public 				int lastAttackScrollTurn=-2;		//for multiplayer block distance use, -2 is default

	//Scrolls
	private Scroll[] scrolls;
	
	/// <summary>
	/// Shared prefab for the floating icon, loaded from Resources the first time any unit starts.
	/// </summary>
	[NonSerialized] private static GameObject	iconPrefab;

	//Combat
	public int voiceProfileNum=1;
	public eScroll attackScroll=eScroll.none;
	private ScrollParam attackScrollParam;		//other scroll params used by attackScroll
	public int scrollDuration=0;				//other scroll params used by attackScroll
	public int scrollParam1=0;					//other scroll params used by attackScroll

	//for lvl editor only
	public int recruitPrice=50;
	public int teleportCost=10;
	public bool killable=true;
	public string prefabPath=string.Empty;

	//for multiplayer only
	public eUnitIdentifier uIdentifier;
	public bool preventHealingWhenNeutral = false;
	
	[HeaderAttribute("==== Specials ====")]
	public int 			_none=1;		
	//Basics
	public bool 		hero=false;
	public bool 		mortar=false;
	//Fight Mechanics
	public bool 		ignoreArmor=false;
	public int 			ignoreArmorPercent=100;
	public bool 		simple=false;
	public bool 		inanimate=false;
	public bool         charge=false;
	public bool         pikes=false;
	public bool 		immuneToMagic=false;
	public bool			canUseScrolls=false;
	public bool			cantShootIfMoved=false;
	public bool 		multiattack=false;
	public eDeathAction deathAction;
	public bool        	canHealAndAttack=false;

	/// <summary>
	/// Indexed by the elf_Hero2HealAbility upgrade level (0 to 5). Level 0 gives no heal, and level
	/// 5 heals for the full attack value.
	/// </summary>
	[NonSerialized] private static float[] druidHealMultiplier = new float[] { 0f, 0.4f, 0.55f, 0.7f, 0.85f, 1f };

	//2
	[NonSerialized] 
	public static Vector3[] offset_2 = new Vector3[] { new Vector3(-2, 0, 0), new Vector3(2, 0, 0) };
	//3
	[NonSerialized] 
	public static Vector3[] offset_3 = new Vector3[] { new Vector3(0.79f, 0, 1.22f), new Vector3(0.79f, 0, -1.22f), new Vector3(-1.5f, 0, 0) };
	//5
	[NonSerialized] 
	public static Vector3[] offset_5 = new Vector3[] { new Vector3(-2, -1, 0), new Vector3(2, -1, 0), new Vector3(0, -1, -2), new Vector3(0, -1, 2), new Vector3(0, 0, 0) };
	//6
	[NonSerialized] 
	public static Vector3[] offset_7 = new Vector3[] { new Vector3(0.79f, 0, 1.22f), new Vector3(0.79f, 0, -1.22f), new Vector3(-1.5f, 0, 0), new Vector3(-0.79f, 0, -1.22f), new Vector3(-0.79f, 0, 1.22f), new Vector3(1.5f, 0, 0), new Vector3(0, 0, 0) };
	//9
	[NonSerialized] 
	public static Vector3[] offset_9 = new Vector3[] { new Vector3(0, 0, 0), new Vector3(-1.8f, 0, 0), new Vector3(1.5f, 0, 1.5f), new Vector3(1.5f, 0, -1.5f), new Vector3(-1.5f, 0, -1.5f), new Vector3(0, 0, 1.8f), new Vector3(1.8f, 0, 0), new Vector3(-1.5f, 0, 1.5f), new Vector3(0, 0, -1.8f) };


	void OnEnable(){ if (floatingIcon) floatingIcon.SetActive(true); }
	/// <summary>
	/// The soldiers live under their own parent object, not under this one, so disabling the unit
	/// does not hide them by itself.
	/// </summary>
	void OnDisable(){ if (floatingIcon) floatingIcon.SetActive(false); if (soldiersVisible) HideSoldiers(); } 

	public virtual bool 	IsReady(){ return ready; }
	public virtual void 	SetImmuneToMagic(bool isImmune){ immuneToMagic = isImmune; }
	public virtual void 	SetMissionId(int id){ missionID = id; }
	/// <summary>
	/// Passes the flag on to every soldier. Move, Attack and HealOther also read visible to decide
	/// whether to wait for animations.
	/// </summary>
	public virtual void 	SetVisible(bool b){ visible = b;
		if (soldier != null) foreach(AnimatedCharacter ac in soldier){ if (ac) ac.SetVisible(b); }
	}

	public virtual bool ControlFieldsAround(){ return attack > 0; }
	/// <summary>
	/// The WyvernBoss identifier counts as visible even when the flag is off.
	/// </summary>
	public virtual bool IsVisible(){ return visible || uIdentifier==eUnitIdentifier.WyvernBoss; }

	//UnLoad
	public virtual void		Awake(){ 	
		HPfromLoad = -1;
		countFromLoad = -1;
		// The unit's own mesh is never drawn; the spawned soldiers and the floating icon are what
		// the player sees. Start disables it again.
		renderer.enabled = false;

	}
	public virtual void		SetAIsetting(eAIType type){ AIsetting = type; }

	public virtual void		SetUsePlayerUpgrade(bool useUpgrade){ usePlayerUpgrade = useUpgrade; }

	public virtual void		SetViewRange(int i){ viewRange = i; }	
	public virtual void		SetHero(bool b){ hero = b; }
	
	public virtual void		InitMultiUID(int uid){ multiUID = uid; }
	public virtual int		GetMultiUID(){ return multiUID; }
	
	public virtual void 	SetCreatedBy(eUnitCreateType t){ createType = t; }
	public virtual eUnitCreateType 	GetCreatedBy(){ return createType; }

	private bool hidden=false;
	/// <summary>
	/// Only a real change of state triggers CheckVisibility, so repeated calls with the same value
	/// cost nothing.
	/// </summary>
	public virtual void 	SetHidden(bool b)
	{
		if (b!=hidden)
		{
			hidden = b;
			CheckVisibility();
		}
	}
	public virtual bool		IsHidden(){ return hidden; }

	/// <summary>
	/// Set-up runs as a coroutine spread over several frames; IsReady stays false until the end, so
	/// other code can wait for it.
	/// </summary>
	public virtual IEnumerator Start(){		
		// An upgrade-driven unit takes its prefab path from its upgrade and level, and that path
		// is what GetSaveString stores.
		if (upgrade!=eUpgrade.none) prefabPath = UnitLoader.GetPathByUpgrade(upgrade, upgradeVal);

		var team = (Team) GetComponent(typeof(Team));
		GameObject go;

		// A player-side unit (or one flagged to use player upgrades) that was not handed over by a
		// scroll from another party is replaced when the owner has a higher level of its upgrade.
		if (Party.IsPlayerParty(party) || usePlayerUpgrade)
			if (partyBeforeScroll<0 || Party.IsPlayerParty((eParty) partyBeforeScroll))
			if (upgrade!=eUpgrade.none)
			{
				var maxLevel = Player.GetUpgrade(party, upgrade);
				if (maxLevel>upgradeVal)
				{
					var unit = UnitLoader.FindUnitByUpgrade(upgrade, maxLevel);
					if (unit)
					{
						// The replacement copies team, party, hidden state, multiplayer id,
						// creation type, mission id, view range and AI setting. It then runs its
						// own Start while this object unregisters and destroys itself.
						go = (GameObject) Instantiate(unit.gameObject, transform.position, transform.rotation);
						if ((Team)go.GetComponent(typeof(Team)) && team) ((Team)go.GetComponent(typeof(Team))).team = team.team;

						var replacement = (Unit)go.GetComponent(typeof(Unit));
						replacement.party = party;
						replacement.hidden = hidden;
						replacement.InitMultiUID( GetMultiUID() );
						replacement.createType = createType;

						((Unit)go.GetComponent(typeof(Unit))).missionID = missionID;
						((Unit)go.GetComponent(typeof(Unit))).viewRange = viewRange;
						((Unit)go.GetComponent(typeof(Unit))).AIsetting = AIsetting;
						FightManager.OnDestroyingUnit(this);
						Destroy(gameObject);
						yield break;
					}
				}
			}



		// Registration comes after the replacement check, so a unit that replaced itself is never
		// registered.
		UnitManager.Register(this);

		if (!iconPrefab) iconPrefab	= Resources.Load("Units/Unit_Icon") as GameObject;

		// The icon is created inactive and shown only once the soldiers exist, near the end of
		// Start.
		floatingIcon = (GameObject) Instantiate(iconPrefab);
		floatingIcon.transform.position = transform.position;
		floatingIcon.SendMessage("InitUnit", this);
		floatingIcon.SetActive(false);


		if (createType!=eUnitCreateType.teleport && createType!=eUnitCreateType.scroll)
		{
		// Units placed with the map wait five frames before set-up. Teleported or scroll-summoned
		// units skip the wait so they are usable at once.
		yield return null; yield return null; yield return null; yield return null; yield return null;
		}

		// An empty name becomes an upgrade-based translation key; every name is then passed
		// through Trl.Get.
		if (uName==string.Empty) uName = "tUpgrade_"+((int) upgrade);
		uName = Trl.Get(uName);

		renderer.enabled = false;
		moveRange *= 3;						//three times unit's speed
		maxMoveRange = moveRange;
		// A unit can always see as far as it can shoot; for example, viewRange 5 with attackRange
		// 8 becomes 8.
		viewRange = Mathf.Max(viewRange, attackRange);
		
		// The world position is snapped to its cube hex and back, so the unit sits exactly on a
		// tile centre.
		pos = Map.World2Cube(transform.position);
		transform.position = Map.Cube2World( GetPos() );

		if (count<1 && !inanimate) Debug.LogError("Unit: count<1 "+gameObject.name);
		var premium=false;
		var uPar = Upgrades.GetParam((int) upgrade);
		if (uPar) premium = uPar.premium;
		// Player units without a premium upgrade field no more soldiers than the player's team
		// size; all units are then capped at nine.
		if (Party.IsPlayerParty(party) && !premium ) count = Mathf.Min(count, Player.GetTeamSize(party));
		count = Mathf.Min(count, 9);

		maxCount = count;

		//change stats based on difficulty (multiplayer not affected)
		if (!MultiplayerGame.instance)
		{
			// Outside multiplayer the difficulty index picks per-difficulty stats, but only when
			// the array is long enough for that index.
			if (difficultyAttack!=null && difficultyAttack.Length>=Player.GetDifficulty()+1) attack = difficultyAttack[Player.GetDifficulty()];
			if (difficultyHP    !=null && difficultyHP.Length>=Player.GetDifficulty()+1) HP = difficultyHP[Player.GetDifficulty()];
		}

		// Example: HP 100 with 9 soldiers gives individualHP 100 and HP and maxHP 900.
		individualHP = HP;

		HP *= count;
		maxHP = HP;

		// Loaded HP is capped at maxHP, and the count follows the HP ratio. For example, 450 of
		// 900 HP with maxCount 9 gives ceil(4.5) = 5 soldiers, further lowered to a loaded count
		// of 4 if one was saved.
		if (HPfromLoad>0)
		{
			HP = Mathf.Min(HPfromLoad, maxHP);
			count = (int) Mathf.Ceil( GetCondition()*maxCount );
			if (countFromLoad>-1) count =  (int) Mathf.Min(count, countFromLoad);
		}

		transform.position = Map.Cube2World( Map.World2Cube(transform.position) );
		// The unit stands one unit above the tile height of its new hex.
		float newH = Map.GetH(transform.position) + 1;
		var newPos = transform.position;
		newPos.y = newH;							//New y based on new tile height!
		transform.position = newPos;

		FixAngle();

		float spread = Map.Spread(transform.position);
		// Always nine slots, whatever the count, so that Join can move soldiers from another unit
		// into the free slots.
		soldier = new AnimatedCharacter[9];

		var soldierParent = new GameObject();
		soldierParent.name = gameObject.name+" Soldiers";

		for (var i=0; i<count; i++)
		{
			// Each soldier stands at the hex centre plus its formation offset, scaled by the map's
			// spread at that spot.
			go = (GameObject) Instantiate(prefab, transform.position+spread*Offset(i), transform.rotation);
			go.transform.parent = soldierParent.transform;
			soldier[i] = (AnimatedCharacter) go.GetComponent(typeof(AnimatedCharacter));
			soldier[i].InitUnit(this);

			// Only the first soldier plays footstep sounds.
			if (i>0) soldier[i].MuteSteps();

			if (team) ((Team)go.AddComponent(typeof(Team))).team = team.team;
		}

		// Simple and inanimate units keep their soldier objects but show them hidden.
		if (simple || inanimate) HideSoldiers();

		initialized		= true;

		UI_UnitsWindow.UpdateButtons();
		CameraMove.UpdateBoundaries();

		floatingIcon.SetActive(true);
		floatingIcon.SendMessage("SetUnit", this);
		CheckVisibility();

//wait
		yield return null; yield return null;

		// Visibility is checked again two frames later, after the icon has received its unit.
		CheckVisibility();

		if (!simple)		castCount = ScrollManager.GetMaxCastCount(party);
		ready = true;

		if (createType==eUnitCreateType.teleport) FightManager.OnTeleportedUnit(this);

		// The parameters of the unit's attack scroll are looked up once here; Hit and HealOther
		// read them through attackScrollParam.
		if (attackScroll!=eScroll.none)
		{
			attackScrollParam = ScrollsParam.Get(attackScroll);
			if (attackScrollParam==null) Debug.LogError("ScrollParam not found for:"+attackScroll);
		}

		goblinSpirit = (GoblinSpirit) GetComponent(typeof(GoblinSpirit));
	}
	
	//Additional functions	
	public virtual int 		GetHP(){ return (int) HP; }
	public virtual int 		GetViewRange(){ return viewRange; }
	public virtual eParty 	GetParty(){ return party; }

	public virtual bool IsMultiattack(){ return multiattack; }
	public virtual void SetMultiattack(bool multiattack){ this.multiattack = multiattack; }

	public virtual bool IsFlying(){
		return type==eUnitType.flying || type==eUnitType.flying2;
	}

	public virtual int CountIgnoreArmorPercent(){
		if (upgrade == eUpgrade.elf_Hero1 && Player.HasUpgrade(party, eUpgrade.elf_Hero1IgnoreArmor)) {
			var elfHero1IgnoreArmor = Player.GetUpgrade(party, eUpgrade.elf_Hero1IgnoreArmor);
			return ignoreArmorPercent + 10*elfHero1IgnoreArmor;
		}
		return ignoreArmorPercent;
	}
	
	
	
	/// <summary>
	/// Builds an '@'-separated record of 13 fields: HP, missionID, party, position x, y and z times
	/// 10 as integers, Y rotation, prefab path, scrolls, team, viewRange, count and
	/// partyBeforeScroll.
	/// </summary>
	public virtual string	GetSaveString(){
		var s="";
		//0
		var i = (int) HP;
		s += i+"@";
		//1
		s += missionID+"@";
		//2
		i = (int) party;
		s += i+"@";
		//3
		i = (int) (transform.position.x*10);
		s += i+"@";
		//4
		i = (int) (transform.position.y*10);
		s += i+"@";
		//5
		i = (int) (transform.position.z*10);
		s += i+"@";
		//6
		i = (int) (transform.eulerAngles.y);
		s += i+"@";
		//7      string has no prefix
		s += prefabPath+"@";
		//8
		s += GetScrollsSave()+"@";
		//9
		var t = (Team) GetComponent(typeof(Team));
		if (t) i = (int) t.team; else i = 0;
		s += i+"@";
		//10
		s += viewRange+"@";
		//11
		s += count+"@";
		//12
		s +=partyBeforeScroll;
		return s;
	}
	
	/// <summary>
	/// Only the state fields are read here. CreateUnitFromString reads position, rotation and
	/// prefab (fields 3 to 7). It runs right after Instantiate, so after Awake has cleared
	/// HPfromLoad and before Start uses it.
	/// </summary>
	public virtual void		LoadFromString(string str){
		if (simple) return;
		
		var p = str.Split('@');
		var i=0;
		
		// TryParse keeps the current value when fields 0 to 2 do not parse. Fields 8 to 12 are
		// read only when the string is long enough, so shorter records still load.
		if (int.TryParse(p[0], out i)) HPfromLoad = i;
		if (int.TryParse(p[1], out i)) missionID = i;
		if (int.TryParse(p[2], out i)) SetParty((eParty) i);
		if (p.Length>8) LoadScrollsFromSave(p[8]);
		if (p.Length>9) {
			var t = (Team) GetComponent(typeof(Team));
			if (t) t.team = (eTeam) int.Parse(p[9]);
		}
		if (p.Length>10) viewRange = int.Parse(p[10]);
		if (p.Length>11) countFromLoad = int.Parse(p[11]);
		if (p.Length>12) partyBeforeScroll = int.Parse(p[12]);
	}
	
	/// <summary>
	/// Recreates a unit from a GetSaveString record: it instantiates the prefab at the saved path
	/// and position, applies the saved Y rotation, then loads the remaining fields into the new
	/// Unit.
	/// </summary>
	public static void CreateUnitFromString(string str){
		var p = str.Split('@');
		var pos = new Vector3();

		pos.x = int.Parse(p[3])*0.1f;
		pos.y = int.Parse(p[4])*0.1f;
		pos.z = int.Parse(p[5])*0.1f;
			
		GameObject go;
		go = (GameObject) Instantiate( Resources.Load(p[7]) as GameObject, pos, Quaternion.identity);

		var deg = int.Parse(p[6]);
		var euler = go.transform.eulerAngles;
		euler.y = deg;
		go.transform.eulerAngles = euler;

		(go.GetComponent(typeof(Unit)) as Unit).LoadFromString(str);
		
		// The new object's AddScrollOnStart component is destroyed, so the unit's scrolls come
		// only from the saved field 8.
		var addScrollOnStart = go.GetComponent(typeof(AddScrollOnStart)) as AddScrollOnStart;
		if (addScrollOnStart!=null) Destroy(addScrollOnStart);
	}

	/// <summary>
	/// Decides between the floating icon and the soldier models. A testing override forces soldiers
	/// on, hidden units show neither, and otherwise camera zoom chooses.
	/// </summary>
	public virtual void CheckVisibility(){

		if ( TestingHelper.instance && TestingHelper.instance.AreUnitIconsHidden() ){
			if (floatingIcon) floatingIcon.SetActive(false);
			if (!soldiersVisible) ShowSoldiers();
			return;
		}

		if (hidden)
		{
			if (floatingIcon) floatingIcon.SetActive(false);
			if (soldiersVisible) HideSoldiers();
			return;
		}

		// In low-detail mode the thresholds match, so icon and soldiers never show together. In
		// normal mode both are shown for zoom between 0.3 and 0.7, e.g. at 0.5.
		if (MUI_data.Get(eCheck.lowDetailSoldiers))
		{
			if (floatingIcon) floatingIcon.SetActive(CameraMove.zoom>0.3f);
			if (CameraMove.zoom<=0.3f)
			{
				if (!soldiersVisible) ShowSoldiers();
			}
			else
			{
				if (soldiersVisible) HideSoldiers();
			}
				
		}
		else
		{
			if (floatingIcon) floatingIcon.SetActive(CameraMove.zoom>0.3f);
			if (CameraMove.zoom<0.7f)
			{
				if (!soldiersVisible) ShowSoldiers();
			}
			else
			{
				if (soldiersVisible) HideSoldiers();
			}
		}
	}
	
	private bool soldiersVisible=true;
	/// <summary>
	/// Puts each soldier back on its formation spot and turns it to face the unit before showing
	/// it.
	/// </summary>
	public virtual void ShowSoldiers(){
		if (soldier==null || simple || inanimate) return;

		soldiersVisible = true;
		var spread = Map.Spread(transform.position);
		var _simpleSoldiers = MUI_data.Get(eCheck.simpleSoldiers);
		// The previous simpleSoldiers setting is restored after the loop, so the change affects
		// only these MoveTo calls.
		MUI_data.Set((int) eCheck.simpleSoldiers, false);	//to teleport them all
		for (var i=0; i<count; i++) if (soldier[i]){
			soldier[i].MoveTo(transform.position+spread*Offset(i));
			StartCoroutine( soldier[i].TurnToDirection(transform.forward) );
			soldier[i].gameObject.SetActive(true);
		}

		MUI_data.Set((int) eCheck.simpleSoldiers, _simpleSoldiers);

	}

	public virtual void HideSoldiers(){
		if (soldier==null) return;

		soldiersVisible = false;
		for (var i=0; i<count; i++) if (soldier[i]) soldier[i].gameObject.SetActive(false);

	}
	
	private float lastZoom;
	/// <summary>
	/// Visibility is recomputed only when the camera zoom changes, not every frame.
	/// </summary>
	public virtual void Update(){
		if (CameraMove.zoom!=lastZoom)
		{
			lastZoom = CameraMove.zoom;
			CheckVisibility();
		}
	}
	
	public virtual Vector3 GetDirection(){ return transform.forward; }
	public virtual void ResetMoveRange(){ moveRange=maxMoveRange; }
	/// <summary>
	/// Reopens the unit's turn and refills its move points, then rebuilds the icon mesh to show the
	/// change.
	/// </summary>
	public virtual void PreventEndTurnForCutscene(){
		endTurn = false;
		moveRange=maxMoveRange;
		(floatingIcon.GetComponent(typeof(UnitIcon_Floating_New)) as UnitIcon_Floating_New).BuildMesh();
	}

	/*
		New Turn:
		- reset castCount
		- give moveRange move points
		- clear attack and heal flags
		- clear endTurn flag
	 */

	public virtual void NewTurn(bool newTurn){
		// Runs for every unit at turn start, simple and inanimate ones included; the charge reset
		// and the icon rebuild below are for the rest only.
		didAttackThisTurn	=false;
		didHealThisTurn		=false;
		endTurn	=false;
		if (!simple) castCount = ScrollManager.GetMaxCastCount(party);
		moveRange=maxMoveRange;

		if (simple || inanimate) return;

		//start of the turn for charging units
		ignoreArmorFromCharge = false;
		chargeMul = 1;
		chargeDir = Vector3.zero;
		if (Party.IsLocalPlayerParty(this)) (floatingIcon.GetComponent(typeof(UnitIcon_Floating_New)) as UnitIcon_Floating_New).BuildMesh();

		// Only a real new turn broadcasts NewTurnActivities to the unit's other components, and a
		// missing receiver is not an error.
		if (newTurn) gameObject.SendMessage("NewTurnActivities", SendMessageOptions.DontRequireReceiver);
	}
	
	public virtual void EndTurn(){
		
		// A unit that can heal and attack stays open while it still has something to do, until it
		// has done both. All other units end at once.
		if (canHealAndAttack)
			if ( HasSomethingToDo() ) endTurn = didAttackThisTurn && didHealThisTurn;
			else endTurn=true;
		else endTurn=true;

		//Run once when end unit's turn

		if (Party.IsLocalPlayerParty(this)) (floatingIcon.GetComponent(typeof(UnitIcon_Floating_New)) as UnitIcon_Floating_New).BuildMesh();
	}
	
	/// <summary>
	/// Advances every scroll by one turn. Scroll effects may change HP, so death is resolved
	/// silently and a changed HP is sent in multiplayer.
	/// </summary>
	public virtual void StepScrollsTurn(){

		if (scrolls == null) return;
		var oldHP = HP;
		
		foreach (Scroll sc in scrolls)
			if (sc) sc.StepScrollTurn();

		ResolveDeath(false);
		if (HP!=oldHP) if (MultiplayerGame.instance) MultiplayerGame.instance.SendHealHP(this, HP, true);

	}

	
	public virtual Vector3 	GetPos(){ return pos; }
	/// <summary>
	/// Sets the hex and the world position in one call, with height taken from the tile plus one.
	/// </summary>
	public virtual void SetPos(Vector3 p){
		pos = p;
		transform.position = Map.Cube2World(pos);

		var newH = Map.GetH(transform.position)+1;
		var pos2 = transform.position;
		pos2.y = newH;
		transform.position = pos2;
	}
	
	public virtual float R(float a){ return UnityEngine.Random.Range(0f, a); } // generic random helper method

	public virtual void SetPartyByScroll(eParty p){
		// Only the first scroll-driven change is remembered, so repeated changes keep the original
		// party.
		if (partyBeforeScroll<0) partyBeforeScroll = (int) party;		//remember old party
		SetParty(p);		
	}

	public virtual void SetParty(eParty p){ party = p; EnemyInfoWindow.UpdateNow(); }

	public virtual void SetKillable(bool killable){ this.killable = killable; }
	
	/// <summary>
	/// Units join only if they share a soldier prefab and the combined count fits within this
	/// unit's maxCount.
	/// </summary>
	public virtual bool CanJoin(Unit u){ return (prefab != u.prefab) ? false : count + u.count <= maxCount;	}
	
	/// <summary>
	/// The other unit's soldiers move into this unit's free slots after its current ones and are
	/// retargeted to it. The other unit's slots are cleared before Remove destroys it, so the moved
	/// soldiers survive.
	/// </summary>
	public virtual void Join(Unit u){
		var spread = Map.Spread(transform.position);
		var start = count;
		
		count += u.count;
		for (var i=0; i<u.count; i++){
			u.soldier[i].InitUnit(this);
			u.soldier[i].MuteSteps();
			soldier[start+i] = u.soldier[i];
			u.soldier[i].MoveTo(transform.position+spread*Offset(start+i));
			u.soldier[i] = null;
		}
		
		HP += u.HP;
		
		// Full-strength count and HP only grow; a joined group can exceed this unit's original
		// size.
		maxCount = Mathf.Max(maxCount, count);
		maxHP = Mathf.Max(maxHP, HP);
		
		u.Remove();
		
		if (MultiplayerGame.instance) MultiplayerGame.instance.SendJoin(this, u, count, maxCount, HP, maxHP);
	}
	
	/// <summary>
	/// Applies a join sent by the other player: soldiers are moved as in Join, but count, HP and
	/// the maxima are taken from the received values.
	/// </summary>
	public virtual void OnRemoteJoin(Unit u, int _count, int _maxCount, float _HP, float _maxHP){
		var spread = Map.Spread(transform.position);
		var start = count;

		count = _count;
		for (var i=0; i<u.count; i++){
			u.soldier[i].InitUnit(this);
			u.soldier[i].MuteSteps();
			soldier[start+i] = u.soldier[i];
			u.soldier[i].MoveTo(transform.position+spread*Offset(start+i));
			u.soldier[i] = null;
		}
		
		HP = _HP;
		maxCount = _maxCount;
		maxHP = _maxHP;
		
		u.Remove();

	}
	
	/// <summary>
	/// Example: straight steps on a charge give 1.8, 2.2 and so on, but the bonus is dropped as
	/// soon as the unit turns more than about 11 degrees away from chargeDir.
	/// </summary>
	public virtual float GetChargeMul(){
		//charge bonus only while still facing the charge direction
		if (!charge) return 1;
		if ( Vector3.Dot(chargeDir, transform.forward) <= 0.98f ) return 1;
		return chargeMul;
	}

	public virtual float GetChargeMul(Unit u){
		//Map.blockCharge contains only building that block charge
		if (!charge) return 1;
		
		// Charging into pikes gives 0.3 before any direction check. A hex with a charge-blocking
		// building cancels the bonus, as does a target that is not in line with the charge.
		if (u.pikes) return 0.3f;
		if (Map.blockCharge[ (int)Map.Get(u.pos) ]>0) return 1;
		var dir = u.transform.position-transform.position;
		dir.y = 0;
		if ( Vector3.Dot(chargeDir, dir.normalized) <= 0.98f ) return 1;
		return chargeMul;
	}

	/// <summary>
	/// Pikemen deal double damage to units that can charge, whether or not those units are charging
	/// right now.
	/// </summary>
	public virtual float GetPikemanMul(Unit u){
		if (pikes && u.charge) return 2; else return 1;
	}

	/// <summary>
	/// Units that cannot shoot after moving, vehicles and crossbows must choose between moving and
	/// attacking in a turn.
	/// </summary>
	public virtual bool CanMoveAndAttack(){
		if (cantShootIfMoved) return false;
		return type!=eUnitType.vehicle && type!=eUnitType.crossbow;
	}
	public virtual void TeleportTo(Vector3 newPos){
		TeleportTo(newPos, transform.eulerAngles.y );
	}

	/// <summary>
	/// Moves the unit and its soldiers instantly, with no path and no cost in move points. Any Move
	/// coroutine still running is told to stop at its next check.
	/// </summary>
	public virtual void TeleportTo(Vector3 newPos, float dir){
		var _simpleSoldiers = MUI_data.Get(eCheck.simpleSoldiers);
		MUI_data.Set((int) eCheck.simpleSoldiers, false);	//never move them one by one (teleport exception)
		pos = newPos;
		transform.position = Map.Cube2World(pos);
		
		var newH = Map.GetH(transform.position)+1;
		var pos3 = transform.position;
		pos3.y = newH;
		transform.position = pos3;


		//Face direction
		var euler = transform.eulerAngles;
		euler.y = dir;
		transform.eulerAngles = euler;

		var spread = Map.Spread(transform.position);
		for (var i=0; i<count; i++) if (soldier[i]) soldier[i].MoveTo(transform.position+spread*Offset(i));
		
		MUI_data.Set((int) eCheck.simpleSoldiers, _simpleSoldiers);

		if (moving) breakMoving = true;
	}

	public virtual bool IsNotBreakMoving(){ return !breakMoving; }

	public virtual void MoveTo(Vector3 worldPos){ MoveTo(worldPos, false); }

	public virtual void MoveTo(Vector3 worldPos, bool restoreMoveRangePoints){
		var path = Map.GetPath( GetPos(), Map.World2Cube(worldPos), type, party, this);
		if (path==null) return;

		StartCoroutine( Move(path, restoreMoveRangePoints) );
	}

	/// <summary>
	/// Waits up to t seconds but ends early on the first frame where cond returns false; Move,
	/// Attack and HealOther use it to stop when told to break.
	/// </summary>
	public virtual IEnumerator ConditionalWaitForSeconds(float t, Func<bool> cond) {
		var startTime = Time.time;
		while (Time.time - startTime < t) {
			if (!cond()) break;
			yield return null;
		}
	}
	
	public virtual IEnumerator Move(Vector3[] path){ return Move(path, false); }
	
	/// <summary>
	/// Walks the path one hex at a time, spending move points, building the charge bonus and moving
	/// the soldiers. With restoreMoveRangePoints set, the move points are given back at the end.
	/// </summary>
	public virtual IEnumerator Move(Vector3[] path, bool restoreMoveRangePoints){
		if (goblinSpirit) goblinSpirit.OnMove();
		var oldRange = moveRange;
		moving = true;

		// Time per hex follows the soldiers' run speed and falls by 0.05 per soldier, so larger
		// groups step faster.
		var moveDur = Map.cellSizeX*0.85f/soldier[0].runSpeed;
		moveDur -= count*0.05f;

		chargeMul = 1;
		var moveNr = 0;
		chargeDir = Vector3.zero;

		VoiceManager.Play(this, eVO.move);
		if (!MUI_data.Get(eCheck.simpleSoldiers) && visible) soldier[0].PlayOneMoveSound(path.Length*0.3f);

		//If unit is a flyer remove endpoint with obstacle and recalc moverange points
		if (IsFlying())
		{
			// A flyer may pass over blocked or water hexes but cannot end there. The path is cut
			// after the last landable hex reached within its move points, and becomes empty if
			// there is none.
			var finalMoveVertexIdx= -1;
			var vertexIdx = 0;
			var movePoints = MoveRange();
			foreach (var vertex in path)
			{
				if (UnitManager.GetUnitAt(vertex))
				{
					movePoints = 0;
					break;
				}

				movePoints -= Map.GetMoveCost(vertex, type);

				if (movePoints<0) break;

				// Moving next to an armed enemy allows this step and spends all the rest.
				if (UnitManager.IsEnemyArmedUnitAround(this, vertex, party)) movePoints = -100;

				if ( Map.Get(vertex)!=eMapObject.noMove && Map.Get(vertex)!=eMapObject.water)
					finalMoveVertexIdx = vertexIdx;

				vertexIdx++;
			}

			var fullPath = path;
			path = new Vector3[finalMoveVertexIdx+1];
			for (var i=0;i<finalMoveVertexIdx+1; i++) path[i] = fullPath[i];	//remove unnecessary moves
		}

		foreach (var vertex in path)
		{
			// Each step stops on an occupied hex, with move points set to 0, or when the cost
			// would take the points below zero; the hex is entered only after these checks.
			if (breakMoving) break;

			if (UnitManager.GetUnitAt(vertex))
			{
				moveRange = 0;
				break;
			}
			
			moveRange -= Map.GetMoveCost(vertex, type);

			if (MoveRange()<0) break;

			if (UnitManager.IsEnemyArmedUnitAround(this, vertex, party)) moveRange = -100;

			//check if unit is on lift
			Lift lift = null;
			// Stepping onto a lift raises or lowers it to the unit's height; stepping off a lift
			// sends it to the next tile's height.
			if (Map.Get(vertex)==eMapObject.lift)
			{
				lift = Lift.GetLift(Map.Cube2World(vertex));
				if (lift) StartCoroutine(lift.Move(transform.position.y-1));
			}
			else
			if (Map.Get(pos)==eMapObject.lift)
			{
				lift = Lift.GetLift(transform.position);
				if (lift) StartCoroutine(lift.Move(Map.GetH(Map.Cube2World(vertex))));
			}

			var oldPos = transform.position;
			transform.position = Map.Cube2World(vertex);

			var newH = Map.GetH(transform.position)+1;
			var newPos = transform.position;
			newPos.y = newH;
			transform.position = newPos;

			if (charge)
			{
				var dir = (transform.position-oldPos);
				dir.y = 0;
				dir = dir.normalized;
				// A charge gains 0.8 on the first step and 0.4 for each later step in the same
				// direction; turning keeps the current value but starts a new direction.
				if (moveNr==0 || Vector3.Dot(chargeDir, dir) > 0.98f) chargeMul = chargeMul + ((chargeMul <= 1) ? 0.8f : 0.4f);
				chargeDir = dir;

				moveNr++;
			}

			var spread = Map.Spread(transform.position);
			var diff = transform.position - oldPos;
			diff.y = 0;

			pos = vertex;
			
			transform.LookAt(transform.position + diff);
			//Make them walk!
			for (var i=0; i<count; i++) if (soldier[i])
			{
				// Soldiers move at triple speed with a delay while on a lift; in simple-soldier
				// mode each soldier starts 0.05 s after the one before.
				soldier[i].MoveTo(transform.position+spread*Offset(i), !lift?1f:3f, !lift?0f:0.5f);
				if (MUI_data.Get(eCheck.simpleSoldiers) && visible)
					yield return StartCoroutine( ConditionalWaitForSeconds(0.05f, IsNotBreakMoving));
			}
			
			if (breakMoving) break;

			//after moving through edge add another time
			var duraFactor=0.0f;
			// Flyers get a quarter second more on hexes they cannot land on.
			if (IsFlying() && Map.Get(vertex) == eMapObject.noMove) duraFactor=0.25f;

			if (MUI_data.Get(eCheck.simpleSoldiers) && visible)
			{
				yield return StartCoroutine( ConditionalWaitForSeconds(moveDur + duraFactor, IsNotBreakMoving));
			}
			else
			{
				if ( visible )
				{
					yield return StartCoroutine( ConditionalWaitForSeconds(0.3f, IsNotBreakMoving));
				}				
			}
		}
		
		if (MUI_data.Get(eCheck.simpleSoldiers) && visible && !breakMoving)
			yield return StartCoroutine( ConditionalWaitForSeconds(0.5f, IsNotBreakMoving));

		// The unit's turn is ended automatically when nothing is left for it to do after the move.
		if (!HasSomethingToDo()) EndTurn();

		if ( Party.IsLocalPlayerParty(party) )
		{
			if (!MultiplayerGame.instance || MultiplayerMission.IsCurrentTurnOfLocalPlayer())
			{
			CameraMove.UpdateBoundaries();
			Chest.Check(transform.position, hero);

			if (MultiplayerGame.instance) MultiplayerMission.OnUnitMoved(this);
			}
		}
		
		moving = false;
		breakMoving = false;
		// The flags are reset even after a break, so the next Move starts clean.
		if (restoreMoveRangePoints) moveRange = oldRange;
	}


	/// <summary>
	/// For player units: true if there is a hex to move to, a target to heal, or an enemy in range.
	/// Other parties always count as busy unless they cannot both move and attack.
	/// </summary>
	public virtual bool HasSomethingToDo(){

		if ( Party.IsPlayerParty(party) )
		{
			if ( Map.HexesToMove( GetPos(), type, MoveRange(), party, this ) != null ) return true;
			if ( !CanAttack() ) return false;
			
			//heal
			if (CanAttackTargetAllies())
				if ( UnitManager.GetUnitsForHealing( pos, attackRange, this ) != null) return true;
			
			//attack
			if (CanAttackTargetEnemies())
				if ( UnitManager.GetUnitsInRange( pos, attackRangeMin, attackRange, party, !mortar, true, this ) != null) return true;
			
		}
		else
		{
			if (!CanMoveAndAttack()) return false;
			return true;
		}
		
		return false; //cannot do anything - no moves/targets left
	}
	
	/// <summary>
	/// Scroll bonuses add at most 9 points. In the first round of a multiplayer game, slow units
	/// are raised to the configured minimum, e.g. a minimum of 5 gives 15 points, so a unit with 12
	/// gets 3 more.
	/// </summary>
	public virtual int MoveRange(){
		var result = moveRange;
		var move=0;

		//move range increase by scrolls - start
		if (scrolls!=null)
		{
			foreach (Scroll scroll in scrolls) if (scroll) move+= scroll.AddMoveRange();
		}
		if (move>9) move=9;  	//#BX1
		result+= move;
		//move range increase by scrolls - end
		
		//multiplayer move first round boost
		if (MultiplayerGame.instance && Mission.turn<=1 && maxMoveRange< MultiplayerConfig.firstRoundMinMoveRange*3 )
			result += MultiplayerConfig.firstRoundMinMoveRange*3-maxMoveRange;

		// The result never goes below -1, so the -100 set after an attack shows as -1.
		return Mathf.Max(-1, result);
	}

	public virtual float GetCondition(){ return HP/maxHP; }
	/// <summary>
	/// Ratio of living soldiers to full strength, with 0 when none are left.
	/// </summary>
	public virtual float GetCountCondition(){ return count!=0? count*1.0f/maxCount : 0; }

	public virtual ScrollParam GetAttackScrollParam(){ return attackScrollParam; }

	/// <summary>
	/// E.g. a ranged unit of 9 attacks with all 9 soldiers, and a melee unit of 9 with 3.
	/// </summary>
	public virtual int GetAttackCount(){ 							//melee units with 4 or more soldiers attack with 3 of them
		return count!=0? (attackRange>1 || count<4 ? count : 3) : 0; }

	public virtual float GetAttack(){
		var a=attack;
		
		//increase attack by scrolls - start
		if (scrolls!=null)
			foreach (Scroll scroll in scrolls) if (scroll) a+= scroll.AddDamage((int) attack);
		//increase attack by scrolls - end		
		return a;
	}
	
	public virtual float GetHeal(){
		// A negative attack marks a healer whose heal is the absolute value. Only elf_Hero2 can
		// heal with a positive attack, e.g. attack 30 at level 3 heals round(30 * 0.7) = 21.
		if (attack<0) return Mathf.Abs(attack);
		if (upgrade != eUpgrade.elf_Hero2 ) return 0; else {
			var elfHero2HealAbility = Player.GetUpgrade(party, eUpgrade.elf_Hero2HealAbility);
			return (elfHero2HealAbility>0) ? Mathf.Round(attack * druidHealMultiplier[elfHero2HealAbility]) : 0;
		}
	}
	
	public virtual float GetUnitDamage(Unit u){
		return GetAttack()*GetAttackCount();
	}
	
	public virtual float GetMaxHP(){ return maxHP; }
	public virtual int GetMaxCount(){ return maxCount; }
	
	public virtual bool IsFrozen(){

		if (scrolls!=null)
			foreach (Scroll scroll in scrolls) if (scroll)
				if ( scroll.IsFreeze() ) return true;
				
		return false;
	}
	
	/// <summary>
	/// In multiplayer an offensive scroll can be cast only by a unit that has not moved, is not
	/// frozen and has not ended its turn; otherwise it is always allowed.
	/// </summary>
	public virtual bool CanCastOffensiveScrollMP(){
		
		if (MultiplayerGame.instance)
		{
			if (moveRange<maxMoveRange) return false;
			if (IsFrozen()) return false;
			if (endTurn) return false;
		}
		return true;
	}
	
	public virtual bool CanAttack(){

		// A unit that has spent move points can still attack if it can move and attack in the same
		// turn.
		if (moveRange<maxMoveRange && !CanMoveAndAttack() ) return false;
		if (IsFrozen()) return false;		//frozen unit cannot attack
		if (endTurn) return false;
		return true;
	}
	
	//check if unit can do something for setting endturn on / off
	public virtual bool CanDoSomething(){
		if (IsFrozen()) return false;
		if (endTurn) return false;
		return true;
	}
	
	public virtual void Select(){
		if (Party.IsLocalPlayerParty(this)) VoiceManager.Play(this, eVO.select);
		else VoiceManager.Play(this, eVO.selectEnemy);
	}

	
	/// <summary>
	/// didHealThisTurn is set before EndTurn so that a unit able to heal and attack can see which
	/// action it has used.
	/// </summary>
	public virtual IEnumerator HealOther(Unit u, bool remote){

		didHealThisTurn = true;

		if (endTurn) yield break;
		EndTurn();

		if (count<1) yield break;

		healingOther = true;
		// Any move points left are taken away once the heal starts.
		moveRange = -100;	

		var dir = u.transform.position - transform.position;
		dir.y = 0;
		dir = Vector3.Normalize(dir);
		
		var heal=0;
	
		if (attackScroll==eScroll.transferHealth)
		{
			// Transfer health gives HP from the healer. Example: healer HP 45.6 has 44 to give; a
			// target missing 30 HP receives 30 and the healer keeps 15.6.
			var elapsedHP = Mathf.Floor(HP)-1;			//floor - can leave 1 to 2 HP - normal healing distribution
			elapsedHP = Mathf.Max(elapsedHP, 0);
			
			var recHeal = u.GetMaxHeal();
			heal = (int) Mathf.Min(elapsedHP, recHeal);
			
			HP = HP-heal;
		} 
		else heal = (int) GetHeal();

		u.Heal(heal, remote);

		if (!remote)
		if (attackScroll != eScroll.none && attackScrollParam.IsPositiveOrNeutral())
		if (!u.immuneToMagic || attackScroll == eScroll.arandur_dispel)
			{
			//scrolls that only can be cast once per turn - force block
			var blocked = MultiplayerGame.instance
				&& MultiplayerGame.instance.GetGameConfig().useScrollsAndPotions!=eMultiUseScrolls.unlimited
				&& ScrollManager.IsOffensiveScroll((int) attackScroll) && Mission.turn - lastAttackScrollTurn <= 1;

			// In multiplayer games with limited scroll use, an offensive scroll can be cast again
			// only two turns after its last use. The default -2 means a cast on turn 0 or 1 is
			// never blocked.
			if (!blocked)
			{
				u.AddScroll((int) attackScroll, scrollDuration, scrollParam1, party, false, remote);
				lastAttackScrollTurn = Mission.turn;
			}
			}


		// Each soldier plays its heal animation 0.2 s after the one before, and FinishHealOther
		// can break the sequence.
		for (var i=0; i<count; i++)
		{
			if (breakHealingOther) break;
			if (soldier[i])
			{
				StartCoroutine( soldier[i].Attack(this, u, 0, true, remote) );
				yield return StartCoroutine( ConditionalWaitForSeconds(0.2f, IsNotBreakHealingOther));
			}
		}

		chargeMul = 1;
		chargeDir = Vector3.zero;

		if (!breakHealingOther)
		{
			if (MUI_data.Get(eCheck.simpleSoldiers) && visible)
				yield return StartCoroutine( ConditionalWaitForSeconds(1.2f, IsNotBreakHealingOther));
			else if (visible)
				yield return StartCoroutine( ConditionalWaitForSeconds(1.2f, IsNotBreakHealingOther));
			else
				yield return StartCoroutine( ConditionalWaitForSeconds(0.6f, IsNotBreakHealingOther));
		}

		// After the animation the unit faces the healed unit, snapped to a hex direction.
		TurnTo(transform.position + dir);
		healingOther = false;
		breakHealingOther = false;
	}

	
	public virtual bool IsNotBreakHealingOther(){ return !breakHealingOther; }
	
	/// <summary>
	/// Puts every soldier straight into idle and, if a heal is running, signals it to stop at its
	/// next wait.
	/// </summary>
	public virtual void FinishHealOther(){
		for (var i=0; i<count; i++) if (soldier[i]) soldier[i].SetIdle();
		if (healingOther) breakHealingOther = true;
	}
	
	public virtual bool IgnoreArmor(){ return ignoreArmorFromCharge || ignoreArmor; }
	
	/// <summary>
	/// Same order as HealOther: the attack flag is set before EndTurn, and an ended or empty unit
	/// does nothing.
	/// </summary>
	public virtual IEnumerator Attack(Unit u, bool remote){
		didAttackThisTurn = true;

		if (endTurn) yield break;
		EndTurn();
		
		if (count<1) yield break;

		attacking = true;
		VoiceManager.Play(this, eVO.attack);
		moveRange = -100;	
		
		//direction
		var dir = u.transform.position - transform.position;
		dir.y = 0;
		dir = Vector3.Normalize(dir);
		
		// A charge multiplier above 1 against this target also makes the attack ignore armor until
		// the next turn.
		ignoreArmorFromCharge = GetChargeMul(u) > 1;
		
		//light unit attack single unit
		if (attackRange>1 || count<4)
		{
			// Each soldier deals the scroll-adjusted attack times the charge and pikeman
			// multipliers; Hit on the defender then applies armor or shield.
			var dmg = GetAttack() * GetChargeMul(u) * GetPikemanMul(u);

			for (var i=0; i<count; i++)
			{
				if (breakAttacking) break;
				if (soldier[i])
				{
					StartCoroutine( soldier[i].Attack(this, u, dmg, false, remote) );
					yield return StartCoroutine( ConditionalWaitForSeconds(0.2f, IsNotBreakAttacking));
				}
			}

		}
		//heavy unit attack multiple units
		else
		{
			var dmg = GetAttack()*GetChargeMul(u) * GetPikemanMul(u);
			int i;

			//Sorting
			var dist = new float[count];
			// Only units with 4 or more melee soldiers reach this branch, so there are always
			// three soldiers to pick. Missing soldiers get a huge distance so they are never
			// picked.
			var order = new int[count];
			
			//Set base
			for (i=0; i<count; i++)
			{
				order[i] = i;
				if (soldier[i]) dist[i] = Vector3.SqrMagnitude(soldier[i].transform.position-u.transform.position); else dist[i] = 10000000;
			}
			
			//bubble sort
			for (i=0; i<3; i++)
				for (var j=i+1; j<count; j++)
					if (dist[j]<dist[i])
					{
						var d=dist[j];		//swap distance
						dist[j]=dist[i];
						dist[i]=d;
						var o = order[j];	//swap index
						order[j]=order[i];
						order[i]=o;
					}
			
			// The loop above moves the three soldiers nearest the target into the first three
			// positions of order, and only those three attack.
			for (i=0; i<3; i++)
			{
				if (breakAttacking) break;
				var row = order[i];
				if (soldier[row] != null && gameObject.activeSelf)
				{
					StartCoroutine( soldier[row].Attack(this, u, dmg, false, remote) );
					yield return StartCoroutine( ConditionalWaitForSeconds(0.2f, IsNotBreakAttacking));
				}
			}

		}
		
		chargeMul = 1;
		
		if (!breakAttacking)
		{
			if (MUI_data.Get(eCheck.simpleSoldiers) && visible)
				yield return StartCoroutine( ConditionalWaitForSeconds(1.2f, IsNotBreakAttacking));
			else if (visible)
				yield return StartCoroutine( ConditionalWaitForSeconds(1.2f, IsNotBreakAttacking));
			else
				yield return StartCoroutine( ConditionalWaitForSeconds(0.6f, IsNotBreakAttacking));
		}

		TurnTo(transform.position + dir);		//Return
		attacking = false;						
		breakAttacking = false;
	}

	public virtual bool IsNotBreakAttacking(){ return !breakAttacking; }

	public virtual void FinishAttack(){
		for (var i=0; i<count; i++) if (soldier[i]) soldier[i].SetIdle();
		if (attacking) breakAttacking = true;
	}
	
	/// <summary>
	/// Area attack against several defenders: only the first soldier animates, and every defender
	/// takes the same scroll-adjusted attack without charge or pike multipliers.
	/// </summary>
	public virtual IEnumerator Attack(Unit[] defenders, bool remote){
		if (endTurn) yield break;
		EndTurn();

		if (count<1) yield break;

		attacking = true;
		VoiceManager.Play(this, eVO.attack);
		moveRange = -100;	

		var dmgs = new float[defenders.Length];

		var normalDmg = GetAttack();
		for (var i=0; i<defenders.Length; i++) dmgs[i] = normalDmg;
		
		if (soldier[0])
			StartCoroutine(soldier[0].Attack(this, defenders, dmgs, false, remote) );
		yield return StartCoroutine( ConditionalWaitForSeconds(0.2f, IsNotBreakAttacking));

		if (!breakAttacking)
		{
			if (MUI_data.Get(eCheck.simpleSoldiers) && visible)
				yield return StartCoroutine( ConditionalWaitForSeconds(1.2f, IsNotBreakAttacking));
			else if (visible)
				yield return StartCoroutine( ConditionalWaitForSeconds(1.2f, IsNotBreakAttacking));
			else
				yield return StartCoroutine( ConditionalWaitForSeconds(0.6f, IsNotBreakAttacking));
		}

		attacking = false;						
		breakAttacking = false;
	}
	
	public virtual float GetScrollsArmor(){
		var scrollArmor=0;
		if (scrolls!=null)
			foreach (Scroll scroll in scrolls) if (scroll) scrollArmor += scroll.AddArmor();
		return scrollArmor;
	}

	/// <summary>
	/// Melee damage factor. Example: armor 40 ignored at 50% gives 20; a +30 scroll makes 50, or 20
	/// + 80 * 30 / 100 = 44 in multiplayer; a tile with armor 10 then gives 0.5 * 0.9 = 0.45.
	/// </summary>
	public virtual float GetArmorMul(Unit u){	//armor buffs are +40% etc
		var armorReal = armor;
		if (u && u.IgnoreArmor()) armorReal = armor * (1-u.CountIgnoreArmorPercent()/100.0f);
		var buffArmor = Mathf.Min(GetScrollsArmor(), 100);
		
		//if MP reduce effect of debuffs in case unit is protected by a fortification
		if (MultiplayerGame.instance) buffArmor = Mathf.Max(100-armorReal, 0)*buffArmor/100;
		
		armorReal = Mathf.Min(armorReal+buffArmor, 100);

		// The combined armor is capped at 100, which gives a factor of 0 before the tile armor is
		// applied.
		return (1-armorReal*0.01f)*(1 - Map.GetArmor(pos)*0.01f);			//100 armor is full immunity
	}

	/// <summary>
	/// Ranged version of GetArmorMul, with the same rules applied to shield instead of armor.
	/// </summary>
	public virtual float GetShieldMul(Unit u){	//armor buffs are +40% etc
		float shieldReal = shield;
		if (u && u.IgnoreArmor()) shieldReal = shield * (1-u.CountIgnoreArmorPercent()/100.0f);
		var buffArmor = Mathf.Min(GetScrollsArmor(), 100);

		//if MP reduce effect of debuffs in case unit is protected by a fortification
		if (MultiplayerGame.instance) buffArmor = Mathf.Max(100-shieldReal, 0)*buffArmor/100;

		shieldReal = Mathf.Min(shieldReal+buffArmor, 100);

		return (1-shieldReal*0.01f)*(1 - Map.GetArmor(pos)*0.01f);		//100 armor is full immunity
	}
	
	/// <summary>
	/// Each unit of height the attacker is above the target adds 5% damage, within 0.5 to 1.5; e.g.
	/// 4 higher gives 1.2. Melee attacks are not affected.
	/// </summary>
	public virtual float GetHeightMul(Unit attacker){
		if (attacker.attackRange == 1) return 1;
		float dH = attacker.transform.position.y-transform.position.y;

		if ( dH < 0 && !attacker.hero && attacker.race == eRace.elf )
		{
			if ( Player.HasUpgrade( attacker.party, eUpgrade.elf_Hero1HMul ) )
			{
				var elfHero1HMul = Player.GetUpgrade( attacker.party, eUpgrade.elf_Hero1HMul );
				// A lower, non-hero elf attacker with this upgrade loses less, e.g. level 2 gives
				// 3% per unit, so 5 lower gives 0.85 instead of 0.75.
				dH*=0.05f-0.01f*elfHero1HMul;
				return Mathf.Clamp(1+dH, 0.5f, 1.5f);
			}
		}
		
		dH*=0.05f;

		return Mathf.Clamp(1+dH, 0.5f, 1.5f);
	}
	
	/// <summary>
	/// Ranged attacks use shield and height; melee attacks use armor. Damage with no attacker is
	/// not reduced.
	/// </summary>
	public virtual float GetTakenDamage(float damage, Unit attacker){
		if (!attacker) return damage;
		if (attacker.attackRange>1)
		{
			damage *= GetShieldMul(attacker);
			damage *= GetHeightMul(attacker);
		}
		else damage *= GetArmorMul(attacker);
		
		return damage;
	}
	
	/// <summary>
	/// Rounded HP missing from full strength; used as the cap for heals and for transfer health.
	/// </summary>
	public virtual int GetMaxHeal(){ return (int) Mathf.Round(maxHP-HP); }

	public virtual void Heal(int h, bool remote){ Heal(h, remote, true); }
	public virtual void Heal(int h, bool remote, bool multiSend){
		
		if (remote) return;		//healed on remote control - nothing to do here
		if (h==0) return;		


		// The heal is capped at the missing HP, so HP never exceeds maxHP. Remote calls and zero
		// heals change nothing.
		HP = Mathf.Min(maxHP, HP+Mathf.Min(h, GetMaxHeal()) );
		
		if (MultiplayerGame.instance)
		{
			if (multiSend) MultiplayerGame.instance.SendHealHP(this, HP, false);
		}
	}

	public virtual void OnRemoteHealHP(float _HP, bool resolveDeath){

		HP = _HP;
		if (resolveDeath) ResolveDeath(false);
	}
	
	/// <summary>
	/// Only the local side works out hits. The result is sent with SendHitHP, and the other side
	/// applies it through OnRemoteHitHP.
	/// </summary>
	public virtual void Hit(float damage, Unit attacker, Unit shooter, bool remote)	{

		if (remote) return; // do nothing, local hit unit will send us most updated hit result
		// Units already below 1 HP or neutral take no further hits.
		if ( HP<1 || party==eParty.neutral) return;
				
		//Is magic?
		if (!remote && attacker && attacker.attackScroll!=eScroll.none && attacker.attackScrollParam.isNegativeOrNeutral())
		if (!immuneToMagic || attacker.attackScroll==eScroll.arandur_dispel)
		if (Party.AreEnemies((int)party, (int)attacker.party))
		{
			//scrolls that only can be cast once per turn - force block
			var blocked = MultiplayerGame.instance
				&& MultiplayerGame.instance.GetGameConfig().useScrollsAndPotions!=eMultiUseScrolls.unlimited
				&& ScrollManager.IsOffensiveScroll((int) attacker.attackScroll) && Mission.turn - attacker.lastAttackScrollTurn <= 1;

			if (!blocked)
			{
				AddScroll((int) attacker.attackScroll, attacker.scrollDuration, attacker.scrollParam1, attacker.party, false, remote );
				attacker.lastAttackScrollTurn = Mission.turn;
			}
		}

		//check if we are spirits exchanging place
		if (attacker && attacker.attackScroll==eScroll.spiritTeleport && !Party.AreEnemies((int)party, (int)attacker.party) )
		{
			// A friendly spirit-teleport hit swaps places with this unit: the attacker moves to
			// its hex, and this unit is hidden and killed.
			attacker.TeleportTo(GetPos());
			HideSoldiers();
			Die(false);
		}
		

		// Damage with no attacker does not reach magic-immune units.
		if (!attacker && immuneToMagic) return;

		// Damage passes through each absorbing scroll in turn, and a scroll ends once its param1
		// reaches 0.
		if (scrolls!=null)		//AbsorbDamage (#1SX)
			foreach (Scroll scroll in scrolls) 
				if ( scroll && scroll.CanAbsorb() && damage>0)
				{
					var remaining = scroll.AbsorbDamage((int) damage);
					if (scroll.GetParam1()<=0) scroll.End(false);
					damage = remaining; 
				}
		
		var final = GetTakenDamage(damage, attacker);



		FlyingNumber.Show(final, transform.position+Vector3.up*2);

		HP-=final;
		
		// Being hit wakes the whole group: units with missionID below -1 extend their group's
		// view, and unprovoked creatures provoke their group.
		if (missionID<-1) UnitManager.GroupExtendViewRange(party, missionID);
		if (party==eParty.creatureUnprovoked) UnitManager.ProvokeCreatureGroup(missionID);
		
		// After a hit the unit sees up to 8 hexes under lane or civil AI, and up to 99 otherwise.
		if (AIsetting==eAIType.lane) viewRange = 8;				//if attacked and not being controlled by player - extend view here as well
		else if (AIsetting==eAIType.civil) viewRange = 8;
		else viewRange = 99;

		if (attacker != null)
			ResolveDeath( attacker, Party.AreEnemies((int)attacker.party, (int)party) );
		else 
			ResolveDeath( attacker, true);				//in case attacker no longer exists. play death sound anyway

		if (MultiplayerGame.instance) MultiplayerGame.instance.SendHitHP(this, attacker, shooter, final, HP);
		
	}

	public virtual void OnRemoteHitHP(Unit attacker, Unit shooter, float _dam, float _HP){

		FlyingNumber.Show(_dam, transform.position+Vector3.up*2);
		HP = _HP;

		if (attacker != null)
			ResolveDeath( attacker, Party.AreEnemies((int)attacker.party, (int)party) );
		else 
			ResolveDeath( attacker, true);				//in case attacker no longer exists. play death sound anyway

	}

	public virtual void ResolveDeath(){ ResolveDeath(null, true); }

	public virtual void ResolveDeath(bool playSound){ ResolveDeath(null, playSound); }
	
	public virtual void Die(bool playSound)
	{
		HP = 0;
		ResolveDeath(null, playSound);
	}
	
	/// <summary>
	/// Below 1 HP the unit dies, unless it is not killable. Otherwise the soldier count is lowered
	/// to match the HP ratio and a hit sound plays, weak below half HP.
	/// </summary>
	public virtual void ResolveDeath(Unit attacker, bool playSound)
	{
		if ( HP<1 ){
			FightManager.ClearHexAttackNearUnit(this);						//cannot be ownAttacked after unit is dead
			StartCoroutine( OnDeath() );
			
			// A unit that is not killable stays at 1 HP and turns neutral, so Hit ignores it from
			// then on. OnDeath has already started by this point.
			if (HP<=1 && !killable)											//Helm Heal
			{
				HP = 1;
				party = eParty.neutral;						//unit become neutral and cannot be healed because it has 1 HP only
				if (playSound) VoiceManager.PlayDelayed(this, eVO.hitWeak, 0.6f);
				return;
			}
			
			HP = 0;
			count = 0;
			if (floatingIcon) Destroy(floatingIcon);
			((MeshCollider) GetComponent(typeof(MeshCollider))).enabled = false;
			UI_UnitsWindow.UpdateButtons();
			ClearScrolls();
			if (playSound) VoiceManager.PlayDelayed(this, eVO.dead, 0.6f);
			EnemyInfoWindow.UpdateNow();
			
			if (MultiplayerGame.instance) MultiplayerMission.OnUnitKilled(this);
		}
		else
		{
			// Example: 350 of 900 HP with maxCount 9 keeps ceil(3.5) = 4 soldiers; the count never
			// rises here.
			count = (int) Mathf.Min(count, Mathf.Ceil(GetCondition()*maxCount));

			if (attacker)
			{
				if (HP < maxHP/2){
					if (playSound) VoiceManager.PlayDelayed(this, eVO.hitWeak, 0.6f);
				} 
				else
				{
					if (playSound) VoiceManager.PlayDelayed(this, eVO.hit, 0.6f);
				}
				
				
			} 
			else
			{
				if (HP < maxHP/2){
					if (playSound) VoiceManager.PlayDelayed(this, eVO.hitWeak, 0.6f);
				} 
				else
				{
					if (playSound) VoiceManager.PlayDelayed(this, eVO.hit, 0.6f);
				}
				
			} 
			
			
			
			if (attacker) TurnTo(attacker.transform.position);
		}
		
		//remove soldiers above the current count
		if (!simple && !inanimate)
		for (var i=count; i<maxCount; i++) if (soldier[i])
		{
			// Every soldier from index count up to maxCount plays its death, so the loop also
			// covers the whole group when count is 0.
			StartCoroutine( soldier[i].Die() );
		}
	}
	
	public virtual void CastDirectSpellOnTarget(Unit target, eScroll spell){

		//for wyvern boss launching storm spell if dead
		if (!ScrollManager.instance) Debug.LogError("No ScrollManager instance."); else
		StartCoroutine(ScrollManager.GetInstance().DeployDirectSpell(this, ScrollsParam.Get(spell), target.transform.position, 200, 20, false));
	}
	
	/// <summary>
	/// A burning unit passes burn for 4 turns, with the same param1, to the first non-neutral,
	/// animate unit next to it. Then its death action runs, if it has one.
	/// </summary>
	private IEnumerator OnDeath() {
		Unit[] units;
		var burnScroll = GetScroll(eScroll.burn);
		if (burnScroll)
		{
			units = UnitManager.GetUnitsInRange(GetPos(), 1, 1, party, false, false, null);
			if (units!=null)
				foreach (Unit u in units)
					if (u.GetParty()!=eParty.neutral && !u.inanimate)
					{
						u.AddScroll((int)eScroll.burn, 4, burnScroll.GetParam1());
						break;
					}
		}
		
		// VivricStorm turns every unit named by the translated tFrostGolem key into a killable,
		// non-immune enemy, then casts storm on all of them. Brazier runs a chest check at this
		// unit's spot.
		if (deathAction==eDeathAction.none) yield break;
		switch(deathAction)
		{
			case eDeathAction.VivricStorm:
				units = UnitManager.GetUnitsByUnitName( Trl.Get("tFrostGolem") );
				if (units!=null)
				{
					foreach (Unit u in units)
					{
						u.SetParty(eParty.enemy);
						u.SetImmuneToMagic(false);
						u.SetKillable(true);
					}
					yield return StartCoroutine(ScrollManager.GetInstance().DeployDirectSpellOnUnits(this, ScrollsParam.Get(eScroll.storm), units, 200, 20, false));
				}
				break;
			case eDeathAction.Brazier:
				Chest.Check(this.transform.position, hero);
				break;

		}
	}
	
	
	/// <summary>
	/// Unlike death, this plays no sound or death action. It destroys the unit and its soldiers
	/// outright and tells FightManager first.
	/// </summary>
	public virtual void Remove(){		//When you want to remove unit instead of making it die - App quit for example

		(GetComponent(typeof(MeshCollider)) as Collider).enabled = false;
		HP = 0;
		UI_UnitsWindow.UpdateButtons();
		if (soldier!=null) foreach (AnimatedCharacter ac in soldier) if (ac) Destroy(ac.gameObject);
		FightManager.OnDestroyingUnit(this);
		Destroy(gameObject);
	}

	//Get/Set
	public virtual int TeleportCost(){ return (Player.GetUpgrade(party, eUpgrade.cheapTeleport) <= 0) ? teleportCost : teleportCost / 2; }

	/// <summary>
	/// Stats text for the upgrade screen, one value per line: count, total HP, armor, shield,
	/// damage, range, move, recruit price and teleport cost. Units with attack range 1 or less
	/// count at most 3 attackers.
	/// </summary>
	public virtual string GetTextForUpgrades(){
		var premium=false;

		var uPar = Upgrades.GetParam((int)upgrade);
		if (uPar) premium = uPar.premium;
		
		var c = count;
		if (!premium ) c = Mathf.Min(c, Player.GetTeamSize(Party.GetLocalPlayerParty()));
		
		var dam=c;			//if unit can attempt to attack with all units separately
		if (attackRange<=1) dam=Mathf.Min(c,3);
		
		var s = c+		"\n" +
				c*HP+	"\n" +
				armor+	"%\n" +
				shield+	"%\n" +
				dam*Mathf.Max(0, attack)+"\n";
		if (attackRangeMin>1) s+=attackRangeMin+" - "+attackRange;
		else s+=attackRange;
		s+=			"\n"+moveRange;
		s+=			"\n"+RecruitPrice();
		s+=			"\n"+TeleportCost();
		
		return s;
	}
	
	/// <summary>
	/// Each unit the upgrade already has adds 50% of the base price, e.g. 50 with 2 units gives
	/// 100.
	/// </summary>
	public virtual int RecruitPrice(){
		
		var uPar = Upgrades.GetParam((int) upgrade);
		if (uPar) return (int) (recruitPrice*(1+0.5f*uPar.GetUnitsCount())); else return recruitPrice;
		
	}
	
	/// <summary>
	/// Same layout as GetTextForUpgrades without the recruit price; the 3-attacker limit applies
	/// only when attackRange is exactly 1.
	/// </summary>
	public virtual string GetTextForUnitSlot(){
		var premium=false;

		var uPar = Upgrades.GetParam((int)upgrade);
		if (uPar) premium = uPar.premium;
		
		var c = count;
		if (!premium ) c = Mathf.Min(c, Player.GetTeamSize(Party.GetLocalPlayerParty()));
		
		var dam=c;			//if unit can attempt to attack with all units separately
		if (attackRange==1) dam=Mathf.Min(c,3);
		
		var s = c+		 "\n" +
				 c*HP+	 "\n" +
				 armor+	 "%\n" +
				 shield+ "%\n" +
				 dam*Mathf.Max(0, attack)+"\n";
		if (attackRangeMin>1) s+=attackRangeMin+" - "+attackRange;
		else s+=attackRange;
		s+=			"\n"+moveRange;
		s+=			"\n"+TeleportCost();
		
		return s;
	}
	
	public virtual bool	IsAlive(){ return HP>0; }
	
	/// <summary>
	/// A hidden gate stays alive but no longer blocks, and its collider is off.
	/// </summary>
	public virtual bool IsObstacle(){ return IsAlive() && !hideGate; }
	
	public virtual void HideGate(){
		hideGate=true;
		(GetComponent(typeof(MeshCollider)) as Collider).enabled = false;
	}
	
	public virtual void ShowGate(){
		hideGate=false;
		(GetComponent(typeof(MeshCollider)) as Collider).enabled = true;
	}
	
	/// <summary>
	/// Shows or hides the soldiers past the current count, which are the dead ones, showing only
	/// those marked to leave a body.
	/// </summary>
	public virtual void ShowBodies(bool show){
		if (soldier==null || simple) return;
		for (var i=count; i<soldier.Length; i++) if (soldier[i]) soldier[i].gameObject.SetActive(show && soldier[i].leaveBody);
	}
	
	public virtual void ChangeMissilePrefab(GameObject missilePrefab, eSoundFX fireSound){
		if (soldier==null) return;
		foreach (var s in soldier) if (s) s.ChangeMissilePrefab(missilePrefab, fireSound);
	}
	
	/// <summary>
	/// Total time to wait for an attack on u: soldier stagger, or a fixed 0.6 for melee groups of 3
	/// or more, then the missile flight over the distance.
	/// </summary>
	public virtual float GetAttackTime(Unit u){

		var res = 0f;
		if (MUI_data.Get(eCheck.simpleSoldiers) && visible) 
			if (attackRange>1 || count<3) res = count*0.20f+soldier[0].GetAttackTime(); else res = 0.6f+soldier[0].GetAttackTime(); 
		else if (visible)
			if (attackRange>1 || count<3) res = count*0.20f; else res = 0.6f; 
			
		return res + soldier[0].GetMissileTime((u.transform.position-transform.position).magnitude);
				
	}
	
	
	
	//Fix angle
	public virtual void FixAngle() {
		// Snaps the facing to the nearest of six hex directions, 30 + 60k degrees; e.g. 100
		// becomes 90 and 10 becomes 30.
		var rotY = transform.eulerAngles.y;
		
		if ( rotY<   60) rotY=   30;
		else
		if ( rotY<  120) rotY=   90;
		else
		if ( rotY<  180) rotY=  150;
		else
		if ( rotY<  240) rotY=  210;
		else
		if ( rotY<  300) rotY=  270;
		else			 rotY=  330;

		var euler = transform.eulerAngles;
		euler.y = rotY;
		transform.eulerAngles = euler;

		// Soldiers turn only when the unit has them and is active.
		if (soldier==null || !gameObject.activeSelf) return; //do not turn when not visible
		
		for (var i=0; i<count; i++) if (soldier[i]) StartCoroutine( soldier[i].TurnToDirection(transform.forward) );
	}

	/// <summary>
	/// Turns toward a point on the unit's own height, then snaps to a hex direction.
	/// </summary>
	public virtual void TurnTo(Vector3 pos){
		pos.y = transform.position.y;
		transform.LookAt(pos);
		FixAngle();
	}
	
	public virtual void TurnBy(float angle){
		var euler = transform.localEulerAngles;
		euler.y = transform.localEulerAngles.y+angle;
		transform.localEulerAngles = euler;
		FixAngle();
	}
	
	//Calculate attack
	public virtual bool IsInRange(Unit u){
		// In range means the hex distance lies between attackRangeMin and attackRange, both
		// included.
		var dist = Map.Distance(pos, u.GetPos());
		return  (dist >= attackRangeMin) && (dist<=attackRange);
	}
	
	
	// Scrolls
	public virtual bool HasScroll(eScroll scrollID){
		if (scrolls == null) return false;
		foreach (Scroll s in scrolls) if (s && s.GetID()==scrollID) return true;
		return false;
	}
	
	public virtual bool HasScrollFromGroup(eScroll scrollID){
		if (scrolls == null) return false;
		foreach (Scroll s in scrolls) if (s && Scroll.AreScrollsFromOneGroup(s.GetID(), scrollID) ) return true;
		return false;
	}

	private void ClearScrolls(){
		if (scrolls == null) return;
		foreach (Scroll sc in scrolls) if (sc) Destroy(sc.gameObject);
		scrolls = null;
	}
	
	/// <summary>
	/// Saves each scroll with turns left as "id;turns_party_param1;", e.g. "5;3_1_20;". An empty
	/// list saves as "0".
	/// </summary>
	public virtual string GetScrollsSave(){
		var s = "";
		var savedCount=0;
		int i;
		if (scrolls == null) return "0";
		foreach (Scroll sc in scrolls) if (sc && sc.GetTurns()>0)
		{
			savedCount++;
			i = (int) sc.GetID();
			s+=		i+";"+sc.GetTurns()+"_"+(int) sc.GetCreatedAtRoundOfParty() +"_"+sc.GetParam1()+";";
		}
		return savedCount<1? "0" : s;
	}
	
	/// <summary>
	/// Reads the format of GetScrollsSave in id/values pairs. "5;3_1_20;" splits into three parts
	/// and gives one scroll, while "0" gives one part and loads nothing.
	/// </summary>
	public virtual void LoadScrollsFromSave(string s){
		
		var p = s.Split(';');

		if (p.Length<2) return;
		for (var i=0; i<p.Length-1; i+=2)
		{
			var id = int.Parse(p[i]);
			var dur=0; 
			var par1=0;
			eParty roundOfParty = eParty.player;
			var vals = p[i+1].Split('_');
			
			dur=int.Parse(vals[0]);
			if (vals.Length>=2) roundOfParty = (eParty) int.Parse(vals[1]);
			if (vals.Length>=3) par1  = int.Parse(vals[2]);
			
			AddScroll(id, dur, par1, roundOfParty, true, false);
		}
	}
	
	public virtual bool HasScrollsOfType(eBuffType type){
		if (scrolls == null) return false;
		foreach (Scroll s in scrolls) if (s && !s.HasEnded() && ScrollsParam.Get(s.GetID()).type==type) return true;
		return false;
	}
	
	/// <summary>
	/// Ends each matching scroll and leaves its slot empty, so the array keeps its length.
	/// </summary>
	public virtual void RemoveScroll(eScroll removeScrollId){
		if (scrolls == null) return;
		for (var i=0; i<scrolls.Length; i++) if (scrolls[i] && ScrollsParam.Get(scrolls[i].GetID()).id==removeScrollId) {scrolls[i].End(false); scrolls[i]=null;}
	}
	
	/// <summary>
	/// Ends every scroll of the given type and rebuilds the array from the rest, empty slots
	/// included.
	/// </summary>
	public virtual void RemoveScrollsByType(eBuffType removeType){
		if (scrolls == null) return;
		var keptCount = scrolls.Length;
		foreach (Scroll sc in scrolls) if (sc!=null && ScrollsParam.Get(sc.GetID()).type == removeType) keptCount--;

		var oldScrolls = scrolls;
		scrolls = new Scroll[keptCount];
		var j=0;
		foreach (Scroll sc in oldScrolls) if (sc!=null && ScrollsParam.Get(sc.GetID()).type == removeType) sc.End(true);
		else { scrolls[j]=sc; j++;}
	}
	
	
	//Returns true if any of unit's scroll grant a magic immunity
	//Should be used before adding negative scroll to unit (looking for unit that
	//prevent negative spells)
	
	public virtual bool IsImmuneToDebuffs(){
		if (scrolls!=null)
			foreach (Scroll scroll in scrolls) if (scroll)
			if (ScrollParam.GetDebuffImmunity(scroll.GetID())) return true;
		
		return false;
	}
	
	public virtual Scroll GetScroll(eScroll id){
		if (scrolls!=null)
			foreach (Scroll scroll in scrolls)
				if (scroll && scroll.GetID() == id) return scroll;
		return null;
	}
	
	public virtual void AddScroll(int id){								AddScroll(id, 0, 0, Mission.turnOfParty, false, false); }
	public virtual void AddScroll(int id, int turns){					AddScroll(id, turns, 0, Mission.turnOfParty, false, false); }
	public virtual void AddScroll(int id, int turns, int param1){		AddScroll(id, turns, param1, Mission.turnOfParty, false, false); }
	
	/// <summary>
	/// Adds or replaces a scroll effect. Outside of loading, negative scrolls are refused while a
	/// debuff-immunity scroll is active, and a duration of 0 takes the scroll's default unless
	/// loading or remote.
	/// </summary>
	public virtual void AddScroll(int id, int turns, int param1, eParty currTurnOfParty, bool fromSave, bool remote){

		var sParam = ScrollsParam.Get((eScroll) id);
		
		//Cannot be hit (scroll) by a negative spell - so cannot be set
		if (!fromSave)
			if (sParam.IsNegative() && IsImmuneToDebuffs())
				return;		//this unit absord/is immune to negative scrolls	
		
		//get default duration
		if (turns==0 && !fromSave && !remote) turns = sParam.turns;

		//instantiate linked scroll
		var sGO = Instantiate( sParam.Prefab(), transform.position, Quaternion.identity) as GameObject;
		// The scroll object is a child of the unit, so it is destroyed with the unit.
		sGO.transform.parent = transform;		//Scrolls are attached to units and destroyed with them
		var scroll = (sGO.GetComponent(typeof(Scroll)) as Scroll);
		if (!scroll) scroll = sGO.AddComponent(typeof(Scroll)) as Scroll;
		scroll.SetData(this, sParam.id, turns, param1, currTurnOfParty, fromSave);
		
		// Local adds are sent to the other player, and OnRemoteAddScroll repeats them there with
		// remote set.
		if (!remote && MultiplayerGame.instance) MultiplayerGame.instance.SendAddScroll(this,  id, turns,  param1,  currTurnOfParty );
		
		
		//test if this unit is immune to magic, and scroll is not negative - healer - return; or barrier - return
		if ( !scroll.BeforeApply(this) ) Destroy(sGO);
			
		//put it to the first free place or new at the end
		else
		{
			// Storage rules: the first scroll creates the array; a scroll with the same id
			// replaces the old one; otherwise the first empty slot is used, or the array grows by
			// one.
			if (scrolls == null) {scrolls = new Scroll[1]; scrolls[0] = scroll; return; }
			
			//replace scroll if same scroll already possessed
			for (var i=0; i<scrolls.Length;i++) if ( scrolls[i] && scrolls[i].GetID()==scroll.GetID()){ Destroy(scrolls[i].gameObject); scrolls[i] = scroll; return;} 
	
			for (var i=0; i<scrolls.Length;i++) if (!scrolls[i] ){ scrolls[i] = scroll; return;} 
	
			var oldScrolls = scrolls;
			scrolls = new Scroll[oldScrolls.Length+1];
			scrolls[oldScrolls.Length] = scroll;
			for (var i=0; i<oldScrolls.Length;i++) scrolls[i] = oldScrolls[i];
		}
		
	}
		
	public virtual void OnRemoteAddScroll(int id, int turns, int param1, eParty currTurnOfParty){
		AddScroll(id, turns, param1, currTurnOfParty, false, true);
	}


	/// <summary>
	/// Whether the unit may target allies this turn: healers, some support scrolls, goblin spirits
	/// and an upgraded elf_Hero2. It becomes false once the unit has healed this turn.
	/// </summary>
	public virtual bool CanAttackTargetAllies(){
		if (didHealThisTurn) return false;

		return attack<0
			|| attackScroll == eScroll.arandur_dispel
			|| attackScroll == eScroll.absorb
			|| attackScroll == eScroll.transferHealth
			|| (attackScroll == eScroll.spiritTeleport || uIdentifier == eUnitIdentifier.GoblinSpirit)
			|| (upgrade == eUpgrade.elf_Hero2 && Player.GetUpgrade(party, eUpgrade.elf_Hero2HealAbility)>0);

	}

	/// <summary>
	/// Units with positive attack, and dispel users, may target enemies until they have attacked
	/// this turn.
	/// </summary>
	public virtual bool CanAttackTargetEnemies(){
		if (didAttackThisTurn) return false;

		return attack>0
			|| attackScroll==eScroll.arandur_dispel;
	}
	
	//scroll filters for check - add new spell scrolls here for AI (else won't be cast)
	public virtual bool CanAttackTargetFilter(Unit defender){
		// Braziers can be targeted only by the greenskin dragon hero. Spirit teleport swaps only
		// with another goblin spirit or the goblin hero, and neither may stand on water.
		if (defender.deathAction==eDeathAction.Brazier && upgrade!=eUpgrade.greenskin_DragonHero) return false;
		if (attackScroll==eScroll.spiritTeleport && !Party.AreEnemies((int)party, (int)defender.party))	{
			if (defender.uIdentifier == eUnitIdentifier.GoblinSpirit && Map.Get(defender.GetPos()) == eMapObject.water)
				return false;
			if (uIdentifier == eUnitIdentifier.GoblinSpirit && Map.Get(GetPos()) == eMapObject.water)
				return false;
			return this!=defender && (defender.uIdentifier==eUnitIdentifier.GoblinSpirit || defender.upgrade == eUpgrade.greenskin_GoblinHero);
		}
		if (attackScroll==eScroll.transferHealth && this==defender) return false;			//cannot target self on transfer heath
		
		// Dispel never targets itself. It targets allies unless they are neutral, and enemies only
		// when they carry positive scrolls.
		if (attackScroll==eScroll.arandur_dispel)		//dispel can target non-neutral allies or enemies with positive scrolls
			return this!=defender ? (!Party.AreEnemies((int)party, (int)defender.party) ? defender.party!=eParty.neutral : defender.HasScrollsOfType(eBuffType.positive)) : false;
		
		if (upgrade == eUpgrade.elf_Hero2 && !Party.AreEnemies((int)party, (int)defender.party) && Player.GetUpgrade(party, eUpgrade.elf_Hero2HealAbility)<=0)
			return false;
		
		return true;
	}
	
	
	/// <summary>
	/// Formation spot of soldier i for the current count. 4 soldiers use the first four points of
	/// the 5-layout at 0.7 scale, 6 and 7 use the 7-layout, and 8 or 9 use the 9-layout. Callers
	/// scale the result by Map.Spread.
	/// </summary>
	public virtual Vector3 Offset(int i){
		if (count==1) return Vector3.zero;
		if (count==2) return offset_2[i]*0.9f;
				
		if (count==3) return offset_3[i]*0.9f;
		if (count==4) return offset_5[i]*0.7f;
		if (count==5) return offset_5[i]*0.9f;
		if (count==6) return offset_7[i]*1;
		if (count==7) return offset_7[i]*1.15f;
		
		return offset_9[i];
	}
	
	public virtual Vector3 GetUndoPos(){ return undoPos; }
	public virtual float GetUndoDir(){ return undoDir; }
	public virtual int GetUndoMoveRange(){ return undoMoveRange; }

	private Vector3 undoPos;
	private float undoDir;
	private int undoMoveRange;
	
	/// <summary>
	/// Stores hex, facing and move points before a move so UndoMove can put them back.
	/// </summary>
	public virtual void PrepareUndoMove(){
		undoPos = pos;
		undoDir = transform.eulerAngles.y;
		undoMoveRange = moveRange;
	}

	/// <summary>
	/// Restores hex, facing and move points, reopens the turn and stops any running Move. Visible
	/// soldiers are moved back at once through ShowSoldiers.
	/// </summary>
	public virtual void UndoMove(Vector3 uPos, float uDir, int uRange){

		pos = uPos;
		endTurn = false;
		transform.position = Map.Cube2World(pos);
		float newH = Map.GetH(transform.position)+1;
		var pos2 = transform.position;
		pos2.y = newH;
		transform.position = pos2;

		
		var euler = transform.eulerAngles;
		euler.y = uDir;
		transform.eulerAngles = euler;
		moveRange = uRange;
		if (soldiersVisible) ShowSoldiers();
		
		if (moving) breakMoving = true;
		
		FixAngle();
		if (floatingIcon && floatingIcon.activeSelf) floatingIcon.SendMessage("OnEnable");
		if ( Party.IsLocalPlayerParty(this) )
		{
		(floatingIcon.GetComponent(typeof(UnitIcon_Floating_New)) as UnitIcon_Floating_New).BuildMesh();
		}
	}
}
