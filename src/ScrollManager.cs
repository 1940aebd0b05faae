/*
 * Drives casting of scrolls and potions on a hex map. Phase1 picks a scroll for the selected hero,
 * runs the cast-count and multiplayer cooldown checks and places target hexes through BuildHexes.
 * Update turns pointer releases into a cancel, an area preview (PreparePhase2) or the cast itself
 * (Phase2). Phase2 applies the effect through ProcessHex, spends one scroll and reports back to
 * FightManager. The selected scroll id, its parameters, the caster and the range are static state
 * set by Phase1 and read by the later steps through the singleton that Awake assigns. In
 * multiplayer, ProcessHex sends the cast together with the random seed, and OnRemoteCastScroll
 * replays it on the other clients.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Boo.Lang;

[Serializable]
public class ScrollManager : MonoBehaviour {
	/// <summary>
	/// Prefab placed on the tapped centre hex during the area preview; every other preview hex uses
	/// the scroll's castHex.
	/// </summary>
	public GameObject hex2red;
	/// <summary>
	/// Highlight objects currently on the map. BuildHexes and PreparePhase2 fill it, and ClearHexes
	/// destroys them and sets it back to null.
	/// </summary>
	private GameObject[] hexes;
	[NonSerialized]
	public static ScrollManager instance;
	[NonSerialized]
	private static int scrollID;
	[NonSerialized]
	private static ScrollParam sParam;
	/// <summary>
	/// 0 is idle, 1 means target hexes are shown, and 2 means the area preview is shown after a
	/// first tap on a scroll with range &gt; 0.
	/// </summary>
	private int phase;
	/// <summary>
	/// Starting at -2 keeps the Phase1 cooldown test (turn difference equal to 1) from blocking a
	/// cast on turn 0, where the difference is 2.
	/// </summary>
	private int lastOffensiveScrollTurn = -2;
	/// <summary>
	/// Offensive casts this turn, keyed by scroll id. Phase1 only checks whether a key is present,
	/// and EndTurn empties it.
	/// </summary>
	private Dictionary<int,int> thisTurnOffensiveScrolls = new Dictionary<int,int>();
	[NonSerialized]
	private static Unit casterUnit;
	[NonSerialized]
	private static int castRange = 5;
	/// <summary>
	/// Tap state recorded while the pointer is over an object and used when the pointer is
	/// released.
	/// </summary>
	private GameObject hitHex;
	private bool terrainHit;
	public virtual void Awake(){
		instance = this;
		scrollID = -1;
	}
	public virtual void Start(){
	}
	/// <summary>
	/// Does nothing when no instance exists, so it can be called before the component is set up.
	/// </summary>
	public static void EndTurn(){
		if (instance)
			instance.thisTurnOffensiveScrolls.Clear();
	}
	public static bool Busy(){
		return instance.phase > 0;
	}
	/// <summary>
	/// Resets the selection and removes the highlights. When a scroll id or the scroll window was
	/// active but targeting never began (phase 0), it also tells FightManager that the scroll
	/// finished without a cast.
	/// </summary>
	public static void Cancel(){
		var forceEndTurn = false;
		if (scrollID > -1 || UnitWindow.IsVisibleScroll()){
			UnitWindow.Hide();
			if (instance.phase == 0)
				forceEndTurn = true;
		}
		scrollID = -1;
		instance.terrainHit = false;
		instance.hitHex = null;
		instance.phase = 0;
		instance.ClearHexes();
		UpdateScrollsWindow();
		if (forceEndTurn) FightManager.OnCompletedScroll (false);
	}
	/// <summary>
	/// While a scroll is selected, only that scroll's icon stays visible.
	/// </summary>
	public static void UpdateScrollsWindow(){
		if (UI_ScrollsWindow.IsVisible()){
			if (scrollID > -1){
				UI_ScrollsWindow.HideIconsExcept((eScroll)scrollID);
			}else{
				UI_ScrollsWindow.ShowIcons();
			}
		}
	}
	/// <summary>
	/// Every race other than elf, greenskin included, reads the human upgrade.
	/// </summary>
	public static int GetMaxCastCount(eParty party){
		var race = Party.GetPlayerRace (party);
		switch (race) {
		case eRace.human:
			return Player.GetUpgrade (party, eUpgrade.human_ScrollCount);
		case eRace.elf:
			return Player.GetUpgrade (party, eUpgrade.elf_ScrollCount);
		default:
			return Player.GetUpgrade (party, eUpgrade.human_ScrollCount);
		}
	}
	/// <summary>
	/// Shows the scroll's info window in every case. When a check fails, scrollID goes back to -1
	/// and the reason is appended to the text. casterUnit is set before any check, so it stays
	/// assigned even on failure.
	/// </summary>
	public static void Phase1(int id){
		if (!FightManager.IsHeroSelected ())
			return;
		if (FightManager.selected != null && FightManager.selected.IsFrozen ())
			return;
		casterUnit = FightManager.selected;
		var heroPos = FightManager.selected.GetPos ();
		FightManager.Cancel ();
		FightManager.ClearUndoMove ();
		// Choosing the already selected scroll again deselects it. Choosing another scroll cancels
		// the old one first.
		if (scrollID == id) {
			ScrollManager.Cancel();
			return;
		}else if (scrollID > -1) {
			ScrollManager.Cancel();
		}
		scrollID = id;
		sParam = ScrollsParam.Get ((eScroll)scrollID);
		castRange = sParam.castRange;

		var race = Party.GetLocalPlayerRace();
		// Example: a greenskin scroll with castRange 4 reaches 9. Elves and humans add their
		// race's range upgrade level.
		if (race == eRace.greenskin) {
			castRange += 5;
		} else if (race == eRace.elf) {
			castRange += Player.GetUpgrade(eUpgrade.elf_ScrollRange);
		} else {
			castRange += Player.GetUpgrade(eUpgrade.human_ScrollRange);
		}

		var description = sParam.Name() + "\n" + sParam.Descr();

		var castMP = MultiplayerGame.instance;
		var offensive = IsOffensiveScroll (id);
		// The checks run in order and the first failure wins. The turn cooldown is skipped when
		// the game allows unlimited use, but the same-scroll check is not. Example of the
		// cooldown: an offensive cast on turn 6 blocks offensive scrolls on turn 7, and turn 8 is
		// allowed again.
		if (casterUnit.castCount < 1) {
			scrollID = -1;
			description += "\n\n" + Trl.Get ("tCantCastInThisTurn");
		}else if (castMP && offensive && castMP.GetGameConfig().useScrollsAndPotions != eMultiUseScrolls.unlimited && (Mission.turn - instance.lastOffensiveScrollTurn) == 1) {
			scrollID = -1;
			description += "\n\n" + Trl.Get ("tNetCantCastOffensiveScrollCooldown");
		}else if (castMP && offensive && instance.thisTurnOffensiveScrolls.ContainsKey(id)) {
			scrollID = -1;
			description += "\n\n" + Trl.Get ("tNetCantCastTheSameOffensiveScrollCooldown");
		}else if (castMP && offensive && !FightManager.selected.CanCastOffensiveScrollMP ()) {
			scrollID = -1;
			description += "\n\n" + Trl.Get ("tNetCantCastOffensiveAfterMove");
		} else if (instance.BuildHexes(heroPos)){
			description += "\n" + Trl.Get ("tCastRemaining") + " " + casterUnit.castCount;
			instance.phase = 1;
			// Relies on the scroll enum order: every id from healing_50 upward counts as a
			// potion.
			if(sParam.id >= eScroll.healing_50){
				description += "\n" + "\n" + Trl.Get("tTapUnitToDrink");
			}else if (sParam.castOn == eCastPlace.anywhere || sParam.castOn == eCastPlace.emptyGround){
				description += "\n" + "\n" + Trl.Get("tTapGroundToCast");
			}else{
				description += "\n" + "\n" + Trl.Get("tTapUnitToCast");
			}
		}else{
			description += "\n" + Trl.Get ("tCastRemaining") + " " + casterUnit.castCount;
			scrollID = -1;
			description += "\n" + "\n" + Trl.GetFormat("tNoTargetInRange", "" + castRange);
		}
		
		InfoWindow.Hide();
		UnitWindow.ShowScroll(description, sParam.icon);
		UpdateScrollsWindow();
	}
	/// <summary>
	/// A drag clears the recorded hit, so a drag is not taken as a tap. On a terrain release,
	/// either Cancel reports (phase 0) or this method does (phase &gt; 0), so exactly one report is
	/// made while a scroll is active.
	/// </summary>
	public virtual void Update(){
		if (MUI_Input.hitObject){
			if (MUI_Input.hitObject.tag == "hexScroll")
				hitHex = MUI_Input.hitObject;
			else
				terrainHit = true;
		}else {
			if (MUI_Input.drag){
				hitHex = null;
				terrainHit = false;
			}
			if (MUI_Input.bUp){
				if (terrainHit){
					var _phase = phase;
					Cancel();
					if (_phase > 0)
						FightManager.OnCompletedScroll(false);
				}else if (hitHex){
					// Scrolls with an area need two taps: the first shows the area, and the
					// second, in phase 2, casts on the tapped hex.
					if (phase == 1 && sParam.range > 0){
						PreparePhase2(hitHex);
					}else{
						Phase2(hitHex);
					}
				}
			}
		}
	}
	/// <summary>
	/// Replaces the target highlights with every hex within sParam.range of the tapped hex. Each
	/// hex is lifted 1.2 above the terrain height so it stays visible.
	/// </summary>
	public virtual void PreparePhase2(GameObject selectedHex){
		phase = 2;
		GameObject hex = hex2red;
		Vector3[] hPos = null;
		Vector3 selectedHexPos = Map.World2Cube(selectedHex.transform.position);
		hPos = Map.HexesInRange(selectedHexPos, sParam.range);
		ClearHexes();
		hexes = new GameObject[hPos.Length];
		for(int i = 0; i < hPos.Length; i++){
			// Both positions come from the same cube conversion, so exact Vector3 equality finds
			// the centre hex.
			if(selectedHexPos == hPos[i]){
				hexes[i] = (GameObject)Instantiate(hex, Map.Cube2World(hPos[i]), hex.transform.rotation);
			}else{
				hexes[i] = (GameObject)Instantiate(sParam.castHex, Map.Cube2World(hPos[i]), sParam.castHex.transform.rotation); 
				hexes[i].layer = 0;
			}
			float h = Map.GetH(hexes[i].transform.position) + 1.2f;
			Vector3 pos = hexes[i].transform.position; pos.y = h; hexes[i].transform.position = pos;
			hexes[i].SetActive(true);
		}
	}
	/// <summary>
	/// The scroll is spent only when ProcessHex succeeds, and in multiplayer only while the player
	/// still holds at least one. Cancel, closing the window and the completion report happen in
	/// every case.
	/// </summary>
	public virtual void Phase2(GameObject selectedHex){
		FightManager.ClearUndoMove ();
		if (instance.ProcessHex(selectedHex)){
			if (MultiplayerGame.instance){
				var playerScrolls = Player.GetScrolls();
				if (playerScrolls.GetScrollAmount((eScroll)scrollID) > 0){
					playerScrolls.AddScroll((eScroll)scrollID, -1);
				}
			}else{
				Mission.AddScroll((eScroll)scrollID, -1);
			}
		}
		UI_ScrollsWindow.UpdateButtons ();
		Cancel();
		UI_ScrollsWindow.CloseNow();
		FightManager.OnCompletedScroll (true);
	}
	public virtual void ClearHexes(){
		if(hexes != null){
			for(int i = 0, max = hexes.Length; i < max; i++)
				Destroy(hexes[i]);
			hexes = null;
		}
	}

	/// <summary>
	/// Only the three friend-targeted cast types count as non-offensive. An id with no parameters
	/// returns false, and every other cast type, summoning included, returns true.
	/// </summary>
	public static bool IsOffensiveScroll(int id){
		var param = ScrollsParam.Get((eScroll)id);
		if (param == null)
			return false;
		switch (param.castOn) {
		case eCastPlace.armedFriend:
		case eCastPlace.friend:
		case eCastPlace.woundedFriend:
			return false;
		default:
			return true;
		}
	}
	/// <summary>
	/// Chooses candidate cube positions by castOn and places a castHex at each one. When it returns
	/// false it leaves hexes untouched.
	/// </summary>
	public virtual bool BuildHexes(Vector3 cPos){
		Vector3[] hPos = null;
		var cast = sParam.castOn;
		if(cast == eCastPlace.anywhere){
			hPos = Map.HexesInRange(cPos, castRange);
		}else if(cast == eCastPlace.emptyGround){
			bool canIgnoreFriend = true;
			if (MultiplayerGame.instance && Scroll.IsSpawnUnitScroll ((eScroll)scrollID)){
				canIgnoreFriend = false;
			}

			// Single-player greenskins use spawnable hexes within a fixed 5 rather than castRange.
			if (!MultiplayerGame.instance && Party.GetLocalPlayerRace() == eRace.greenskin){
				hPos = Map.HexesSpawnable(cPos, 5);
			}else{
				hPos = Map.HexesEmpty(cPos, castRange, canIgnoreFriend);
			}

			// From here on hPos is never null for empty ground; zero hexes still fail below.
			if(hPos == null) hPos = new Vector3[0];
			// Rejected hexes are not removed. They are moved to (-100,-100,-100), so they still
			// count toward the length check below and still get a highlight there.
			if (MissionRules.HasInstance() && MissionRules.ShouldFilterSummonHexes()){
				for (var hexIndex = 0; hexIndex < hPos.Length; hexIndex++){
					if (!MissionRules.CanSummonAtPos(Map.Cube2World(hPos[hexIndex]))){
						hPos[hexIndex] = new Vector3(-100, -100, -100);
					}
				}
			}
		}else if(cast == eCastPlace.armedFriend){
			// The friend variants differ only in the three flags after castRange.
			hPos = UnitManager.GetUnitsPos(Party.GetLocalPlayerParty(), false, cPos, castRange, true, false, true, (eScroll)scrollID);
		}else if(cast == eCastPlace.friend){
			hPos = UnitManager.GetUnitsPos(Party.GetLocalPlayerParty(), false, cPos, castRange, true, false, false, (eScroll)scrollID);
		}else if(cast == eCastPlace.woundedFriend){
			hPos = UnitManager.GetUnitsPos(Party.GetLocalPlayerParty(), false, cPos, castRange, true, true, false, (eScroll)scrollID);
		}else if(cast == eCastPlace.enemy){
			hPos = UnitManager.GetUnitsPos(Party.GetLocalPlayerParty(), true, cPos, castRange, true, false, false, (eScroll)scrollID);
		}else if(cast == eCastPlace.enemyNoHero){
			// Differs from the enemy case only in the fifth argument.
			hPos = UnitManager.GetUnitsPos(Party.GetLocalPlayerParty(), true, cPos, castRange, false, false, false, (eScroll)scrollID);
		}
		
		// Null or empty when castOn matches none of the cases or nothing lies within range.
		if(hPos != null && hPos.Length > 0){
			hexes = new GameObject[hPos.Length];
			for(int i = 0; i < hPos.Length; i++){
				hexes[i] = (GameObject)Instantiate(sParam.castHex, Map.Cube2World(hPos[i]), sParam.castHex.transform.rotation);
				float h = Map.GetH(hexes[i].transform.position) + 1.2f;
				Vector3 pos = hexes[i].transform.position; pos.y = h; hexes[i].transform.position = pos;
				hexes[i].SetActive(true);
			}
			return true;
		}

		return false;
	}
	/// <summary>
	/// Returns false before any effect when the target is an illusion or a haste scroll is aimed at
	/// the dragon hero, and also when a summon is blocked. On success it lowers castCount, records
	/// offensive use and, in multiplayer, broadcasts the cast.
	/// </summary>
	public virtual bool ProcessHex(GameObject selectedHex){
		Message.Hide();
		var param = sParam;
		if (param && selectedHex){
			var selectedHexPos = Map.World2Cube(selectedHex.transform.position);
			var u = UnitManager.GetUnitAt(selectedHexPos);
			if (u){
				if (u.uIdentifier == eUnitIdentifier.GoblinSpirit){
					Dialogue.Show ("tD_PreventCastIllusion");
					return false;
				}
				if (u.upgrade == eUpgrade.greenskin_DragonHero){
					if (param.id == eScroll.haste_3 || param.id == eScroll.haste_5 || param.id == eScroll.haste_x){
						Dialogue.Show ("tD_PreventCastDragon");
						return false;
					}
				}
			}
			// Only scrolls that last a number of turns are attached to the unit.
			if(u && param.turns > 0)
				u.AddScroll(scrollID);
			
			if(param.castEffect)
				Instantiate(param.castEffect, selectedHex.transform.position, param.castEffect.transform.rotation);
			
			SoundManager.Play(param.castSound, selectedHex);
			// The seed is captured before any effect. It goes to the deploy coroutines and to the
			// remote clients, so every side starts its delay sequence from the same value.
			var oldSeed = UnityEngine.Random.seed;
			Unit summonedUnit = null;
			var remote = false;
			switch (scrollID) {
			// The healing, rage and mind-control cases dereference u without a check, so the
			// tapped hex must hold a unit.
			case (int)eScroll.healing_50:
			case (int)eScroll.healing_100:
			case (int)eScroll.healing_200:
				u.Heal (ScrollParam.GetHealing ((eScroll)scrollID), remote);
				break;
			case (int)eScroll.spawn_Skeletons:
			case (int)eScroll.golem_stone:
			case (int)eScroll.spawn_SkeletonsArchers:
			case (int)eScroll.golem_lava:
				// The position is checked again at cast time. On failure the method returns before
				// castCount is lowered, so Phase2 does not spend the scroll.
				if (MissionRules.CanSummonAtPos(selectedHex.transform.position)){
					var go = (GameObject)Instantiate(param.Prefab(), selectedHex.transform.position, Quaternion.identity);
					var unit = (Unit)go.GetComponent(typeof(Unit));
					if (unit) {
						if (MultiplayerGame.instance) {
							unit.party = Party.GetLocalPlayerParty ();
							MultiplayerMission.InitUnitUID (unit);
							MultiplayerMission.UpdateUnitHidden(unit);
							summonedUnit = unit;
						}else{
							unit.party = Party.GetLocalPlayerParty();
						}
					}
					if (unit)
						unit.SetCreatedBy (eUnitCreateType.scroll);

					Chest.Check (selectedHex.transform.position, false);
					if (MultiplayerGame.instance)
						MultiplayerMission.OnUnitMoved(unit);
				}else{
					MissionRules.ShowPreventSummonDialogue();
					return false;
				}
				break;
			case (int)eScroll.rage:
				if (MultiplayerGame.instance){
					u.SetPartyByScroll (Party.GetLocalPlayerParty());
					MultiplayerMission.OnUnitChangedParty(u);
				}else{
					// In single-player, rage hands the unit to the rage party and sets its view
					// range to 55.
					u.SetPartyByScroll (eParty.rage);
					u.viewRange = 55;
				}
				break;
			case (int)eScroll.mindControl:
				u.SetPartyByScroll (Party.GetLocalPlayerParty ());
				if (MultiplayerGame.instance)
					MultiplayerMission.OnUnitChangedParty(u);
				else
					Chest.Check (u.transform.position, u.hero);
				break;
			case (int)eScroll.fireRain:
				StartCoroutine (DeployRangeSpell(casterUnit, param, selectedHex.transform.position, 100, oldSeed, remote));
				break;
			case (int)eScroll.storm:
				StartCoroutine (DeployDirectSpell(casterUnit, param, selectedHex.transform.position, 40, oldSeed, remote));
				break;
			}
			// Lowered once for each successful cast. Phase1 refuses new casts once it drops below
			// 1.
			casterUnit.castCount--;

			// Feeds the turn cooldown and the same-scroll checks in Phase1.
			if (IsOffensiveScroll (scrollID)) {
				lastOffensiveScrollTurn = Mission.turn;
				if (thisTurnOffensiveScrolls.ContainsKey(scrollID)) {
					thisTurnOffensiveScrolls[scrollID] ++;
				}else {
					thisTurnOffensiveScrolls.Add(scrollID, 1);
				}
			}

			if (MultiplayerGame.instance){
				MultiplayerMission.IncreaseUsedScrollsCount();
				// 0 is sent when nothing was summoned, and the receiver then skips spawning.
				MultiplayerGame.instance.SendCastScroll(
					casterUnit, casterUnit.castCount, Party.GetLocalPlayerParty(), scrollID, u, selectedHexPos, oldSeed,
					summonedUnit != null ? summonedUnit.GetMultiUID() : 0
				);
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// Replays a cast received from another player with remote set to true. Effects are placed 1
	/// unit above the hex centre, the caster's castCount is overwritten with the sender's, and new
	/// or changed units join casterParty.
	/// </summary>
	public virtual void OnRemoteCastScroll(Unit caster, int castCount, eParty casterParty, int scroll_ID, Unit target, Vector3 pos, int rseed, int summonedUID){
		var param = ScrollsParam.Get ((eScroll)scroll_ID);
		if (!param) {
			Debug.LogError("No scroll_ID " + scroll_ID);return;
		}
		var worldpos = Map.Cube2World (pos) + new Vector3 (0, 1, 0);
		if (param.castEffect)
			Instantiate (param.castEffect, worldpos, param.castEffect.transform.rotation);
		SoundManager.Play (param.castSound, worldpos);
		if (caster)
			caster.castCount = castCount;
		var remote = true;
		switch (scroll_ID) {
		case (int)eScroll.healing_50:
		case (int)eScroll.healing_100:
		case (int)eScroll.healing_200:
			target.Heal (ScrollParam.GetHealing ((eScroll)scroll_ID), remote);
			break;
		case (int)eScroll.spawn_Skeletons:
		case (int)eScroll.golem_stone:
		case (int)eScroll.spawn_SkeletonsArchers:
		case (int)eScroll.golem_lava:
			if (summonedUID != 0) {
				var go = (GameObject)Instantiate(param.Prefab(), worldpos, Quaternion.identity);
				var unit = (Unit)go.GetComponent(typeof(Unit));
				if (unit && MultiplayerGame.instance) {
					unit.party = casterParty;
					unit.InitMultiUID (summonedUID);
				}
				if (unit) unit.SetCreatedBy(eUnitCreateType.scroll);
				MultiplayerMission.UpdateUnitHidden(unit);
			}
			break;
		case (int)eScroll.rage:
			target.SetPartyByScroll(casterParty);
			MultiplayerMission.OnUnitChangedParty(target);
			break;
		case (int)eScroll.mindControl:
			target.SetPartyByScroll(casterParty);
			MultiplayerMission.OnUnitChangedParty(target);
			break;
		case (int)eScroll.fireRain:
			StartCoroutine (DeployRangeSpell(caster, param, worldpos, 100, rseed, remote));
			break;
		case (int)eScroll.storm:
			StartCoroutine (DeployDirectSpell(caster, param, worldpos, 40, rseed, remote));
			break;
		}
		MultiplayerMission.OnRemoteCastScroll(caster, pos);
	}
	/// <summary>
	/// Spawns one falling missile per hex in the area, starting at an offset of (8,20,0) above it.
	/// Each spawn waits a random 0.5–4 s divided by the hex count: with 7 hexes, each wait is about
	/// 0.07–0.57 s.
	/// </summary>
	public virtual IEnumerator DeployRangeSpell(Unit caster, ScrollParam param, Vector3 pos, int damage, int rseed, bool remote){
		Vector3[] hPos = null;
		Vector3 cPos = Map.World2Cube (pos);
		hPos = Map.HexesInRange(cPos, param.range);
		for(int i = 0, max = hPos.Length; i < max; i++){
			var p = Map.Cube2World(hPos[i]); p.y = Map.GetH(p) + 1.2f;
			var go = (GameObject)Instantiate(param.Prefab(), p + new Vector3(8, 20, 0), Quaternion.identity);
			var mis = (MissileVertical)(go.GetComponent(typeof(MissileVertical)));
			if (mis) mis.SetData(caster, p, param.damage, remote);
			// Seeds Random with rseed, draws the wait and the next seed, then restores the global
			// seed. This keeps other random calls unaffected and gives every client the same
			// delays.
			if (MultiplayerGame.instance) {
				var oldSeed = UnityEngine.Random.seed;
				UnityEngine.Random.seed = rseed;
				float waitTime = UnityEngine.Random.Range(0.5f, 4) / hPos.Length;
				rseed = UnityEngine.Random.Range(0, 1000000);
				UnityEngine.Random.seed = oldSeed;

				yield return new WaitForSeconds(waitTime);
			}else{
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 4)/hPos.Length);
			}
		}
	}
	/// <summary>
	/// Works like DeployRangeSpell, but spawns a MissileDirect on each hex with no offset.
	/// </summary>
	public virtual IEnumerator DeployDirectSpell(Unit caster, ScrollParam param, Vector3 pos, int damage, int rseed, bool remote){
		Vector3[] hPos = null;
		Vector3 cPos = Map.World2Cube (pos);
		hPos = Map.HexesInRange(cPos, param.range);
		for(int i = 0, max = hPos.Length; i < max; i++){
			var p = Map.Cube2World(hPos[i]); p.y = Map.GetH(p) + 1.2f;
			var go = (GameObject)Instantiate(param.Prefab(), p, Quaternion.identity);
			var mis = (MissileDirect)(go.GetComponent(typeof(MissileDirect)));
			if (mis) mis.SetData(caster, param.damage, remote);
			if (MultiplayerGame.instance) {
				var oldSeed = UnityEngine.Random.seed;
				UnityEngine.Random.seed = rseed;
				float waitTime = UnityEngine.Random.Range(0.5f, 4) / hPos.Length;
				rseed = UnityEngine.Random.Range(0, 1000000);
				UnityEngine.Random.seed = oldSeed;

				yield return new WaitForSeconds(waitTime);
			}else{
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 4)/hPos.Length);
			}
		}
	}
	/// <summary>
	/// Works like DeployDirectSpell, but spawns at each target unit instead of each hex; an empty
	/// array spawns nothing.
	/// </summary>
	public virtual IEnumerator DeployDirectSpellOnUnits(Unit caster, ScrollParam param, Unit[] targets, int damage, int rseed, bool remote){
		for(int i = 0, max = targets.Length; i < max; i++){
			var p = targets[i].transform.position; p.y = Map.GetH(p) + 1.2f;
			var go = (GameObject)Instantiate(param.Prefab(), p, Quaternion.identity);
			var mis = (MissileDirect)(go.GetComponent(typeof(MissileDirect)));
			if (mis) mis.SetData(caster, param.damage, remote);
			if (MultiplayerGame.instance) {
				var oldSeed = UnityEngine.Random.seed;
				UnityEngine.Random.seed = rseed;
				float waitTime = UnityEngine.Random.Range(0.5f, 4) / targets.Length;
				rseed = UnityEngine.Random.Range(0, 1000000);
				UnityEngine.Random.seed = oldSeed;

				yield return new WaitForSeconds(waitTime);
			}else{
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 4)/targets.Length);
			}
		}
	}

	/// <summary>
	/// Only logs the error and still returns null when no instance exists.
	/// </summary>
	public static ScrollManager GetInstance(){
		if (!instance)
			Debug.LogError ("No ScrollManager instance.");
		return instance;
	}
	public virtual void Main () {}
}
