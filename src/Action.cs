/*
 * Holds one scripted mission step as data and either carries it out or validates it. The step is
 * an action kind plus an integer, a string, a GameObject and an AudioClip. Execute switches on the
 * kind and routes those parameters to static services. UnitManager finds units by id and changes
 * their party, AI, view range and scrolls. Mission holds the step counter, Dialogue, Message and
 * UI_Victory show text and outcomes, and CameraMove recenters or recomputes its bounds. Several
 * kinds read their real parameters from a LogicComplexData component on go. CheckData walks the
 * same switch for a subset of kinds and only logs errors.
 */
using UnityEngine;

[System.Serializable]
public class Action
{
	[System.Serializable]
	public enum eAction {
		activateNode,
		showDialog, //trl
		setStep, //@int
		defeat, //ui
		victory, //ui + Mission.StopLogic
		showDialogVO,
		showDialogAndVictory,
		setUnitNeutral,
		moveUnitTo,
		removeUnit,
		deactivateNode,
		healUnit,
		none,
		changeFriendToPlayer,
		changeNeutralToPlayer,
		changeNeutralToFriend,
		changeNeutralToEnemy,
		extendEnemyViewRange,
		look_at_unitId_or_object,
		showMessage,
		spawnUnitAroundUnitID,
		extendEnemyViewRangeExceptUnitID,
		setUnitPlayerTeam,
		changeUnitIDHealthByValue,
		addViewRangeToUnitID,
		setUnitEnemy,
		AddScrollForDurationToUnitID,
		misAA_script,
		misAA_summon,
		applyLaneAItoGroupId,
		setViewRangeOfGroup,
		applyRunnerAItoGroupId,
		activateTeleport,
		changePartyOfIds,
		quick_change_AI_of_Ids,
		WyvernCircleBossScript,
		quick_setImmuneToMagicOfIds,
		healAllUnitsFromParties,
		AddScrollForDurationToParty,
		deactivateAllNodes,
		showDialogIfUnitIdNotInParty,
		changeStepByValue,
		removeScrollsFromUnitId,
		makeUnitIdKillable,
		giveUnitIdMortarPassive,
		deactivateObject,
		activateObject,
		setMultiattackOfUnitId, //int
		moveUnitTowardsPointForFree,
		IceCircleBossScript,
		ForceKillUnitId,
		UnitIdCastStorm,
		ChangeMissilePrefab,
		DisableRegenerationComponentOfUnitId,
		KillAllGates,
		PlayCutscene,
		RemoveScrollFromParty,
		ThunderPoint
	}

	public eAction action;
	/// <summary>
	/// Usually a unit id passed to UnitManager.GetUnitByID. For setStep it is the new step, for
	/// changeStepByValue a delta, for group actions a group id, and for PlayCutscene the cutscene
	/// id.
	/// </summary>
	public int id;
	/// <summary>
	/// A dialog or message key for the text actions. Other actions parse it at execution time as an
	/// integer or as a "scrollId,duration" pair.
	/// </summary>
	public string str;
	/// <summary>
	/// Depending on the action: a node to toggle, a move destination, a prefab to instantiate, or
	/// an object carrying a LogicComplexData component.
	/// </summary>
	public GameObject go;
	public AudioClip clip;

	/// <summary>
	/// Performs the action once. Unit-targeting cases do nothing when the id matches no unit. Cases
	/// that return early behave like break, because nothing follows the switch.
	/// </summary>
	public virtual void Execute() {
		switch( action ) {
			case eAction.showDialogVO: Dialogue.Show( str, clip ); break;
			case eAction.showDialog: Dialogue.Show( str ); break;
			case eAction.showDialogAndVictory: Dialogue.ShowVictory( str ); break;
			case eAction.activateNode:
				// SendMessage calls ActiveNode on every component of the node object. A missing go
				// is skipped here; CheckData is what reports it.
				if( go ) go.SendMessage("ActiveNode");
				break;
			case eAction.deactivateNode:
				if( go ) go.SendMessage("DeactiveNode");
				break;
			// Overwrites the mission step counter with id, whereas changeStepByValue adds to it.
			case eAction.setStep: Mission.step = id; break;
			case eAction.defeat: UI_Victory.Defeat(); break;
			case eAction.victory:
				// Calls StopLogic, the same call deactivateAllNodes makes, before the victory UI
				// is shown.
				Mission.StopLogic();
				UI_Victory.Victory();
				break;
			
			case eAction.setUnitNeutral: {
					Unit u = UnitManager.GetUnitByID( id );
					if( u ) u.SetParty( eParty.neutral );
				}break;
			case eAction.setUnitPlayerTeam: {
					Unit u = UnitManager.GetUnitByID( id );
					if( u ) u.SetParty( eParty.player );
					// Camera bounds are recomputed after a unit changes side, even when no unit
					// with this id was found.
					CameraMove.UpdateBoundaries();
				}break;
			case eAction.setUnitEnemy: {
					Unit u = UnitManager.GetUnitByID( id );
					if( u ) u.SetParty( eParty.enemy );
					CameraMove.UpdateBoundaries();
				}break;
			case eAction.moveUnitTo: {
					Unit u = UnitManager.GetUnitByID( id );
					if( u ) u.MoveTo( go.transform.position );
				}break;
			case eAction.removeUnit: {
					Unit u = UnitManager.GetUnitByID( id );
					if( u ) Object.Destroy( u.gameObject );
				}break;
			case eAction.healUnit: {
					Unit u = UnitManager.GetUnitByID( id );
					if( u ) u.Heal( u.GetMaxHeal(), false );
				}break;
			// Moves every friend-party unit to the player party. Unlike the neutral-to-player
			// case, it leaves the camera bounds as they are.
			case eAction.changeFriendToPlayer: UnitManager.ChangeParty( eParty.friend, eParty.player ); break;
			case eAction.changeNeutralToPlayer:
				UnitManager.ChangeParty( eParty.neutral, eParty.player );
				CameraMove.UpdateBoundaries();
				break;
			case eAction.changeNeutralToFriend:
				UnitManager.ChangeParty( eParty.neutral, eParty.friend );
				CameraMove.UpdateBoundaries();
				break;
			case eAction.changeNeutralToEnemy: UnitManager.ChangeParty( eParty.neutral, eParty.enemy ); break;
			case eAction.extendEnemyViewRange: UnitManager.ExtendViewRange( eParty.enemy ); break;
			case eAction.look_at_unitId_or_object: {
					Unit u = UnitManager.GetUnitByID( id );
					// A unit with this id takes priority; go is used as the look target only when
					// no unit matches.
					if( u ) CameraMove.LookAt( u.transform.position );
					else if( go != null )
						CameraMove.LookAt( go.transform.position );
				}break;
			case eAction.showMessage: Message.Show( str ); break;
			case eAction.spawnUnitAroundUnitID: {
					Unit u = UnitManager.GetUnitByID( id );
					if( !u ) return;
					// Asks the map for empty hexes around the unit, passing 3 and true. The go
					// prefab is spawned on the first one, and nothing is spawned when the result
					// is null or empty.
					Vector3[] hex = Map.HexesEmpty( u.GetPos(), 3, true );
					if( hex == null || hex.Length < 1 ) return;
					GameObject g = (GameObject)Object.Instantiate( go, Map.Cube2World( hex[0] ), Quaternion.identity );
					// The spawned object joins the anchor unit's party through a SetParty message.
					g.SendMessage( "SetParty", u.party );
				}break;
			case eAction.extendEnemyViewRangeExceptUnitID:
				UnitManager.ExtendViewRangeExceptID( eParty.enemy, id );
				break;
			case eAction.changeUnitIDHealthByValue: {
					Unit u = UnitManager.GetUnitByID( id );
					int value = 0;
					// str holds the amount. For example, id 5 with str "-20" calls Heal(-20,
					// false) on unit 5, while a non-numeric str leaves the unit unchanged.
					if( u && int.TryParse( str, out value ) ) u.Heal( value, false );
				}break;
			case eAction.addViewRangeToUnitID: {
					Unit u = UnitManager.GetUnitByID( id );
					int value = 0;
					// Adds the parsed value to the current view range, so range 6 with str "2"
					// becomes 8.
					if( u && int.TryParse( str, out value ) ) u.SetViewRange( u.GetViewRange() + value );
				}break;
			case eAction.AddScrollForDurationToUnitID: {
					// For "17,3" the scroll value is 17 and the duration 3. Here id is passed as a
					// group id, and fewer than two numeric parts only log a message.
					string[] separated = str.Split(','); //eg. "17,3"
					int value = 0;
					int scrollDuration = 0;
					if( separated.Length >= 2 && int.TryParse( separated[0], out value ) && int.TryParse( separated[1], out scrollDuration ) )
						UnitManager.AddScrollToGroupId( (eScroll)value, scrollDuration, id );
					else
						Debug.Log( "Invalid 2nd param value. Must be 'scrollId,scrollDuration', eg. '17,3'." );
				}break;
			case eAction.misAA_script: {
					// The unit with id -1 gates the whole case. If it is missing or already on
					// lane AI, nothing changes, so repeated triggers do no work after the first.
					Unit hero = UnitManager.GetUnitByID( -1 );
					if( !hero || hero.AIsetting == eAIType.lane ) 
						return;
					// Every unit of the player, friend and enemy parties is switched to lane AI,
					// in that order.
					Unit[] units = UnitManager.GetUnits( eParty.player );
					foreach( Unit unit in units )
						unit.AIsetting = eAIType.lane;
					units = UnitManager.GetUnits( eParty.friend );
					foreach( Unit unit in units )
						unit.AIsetting = eAIType.lane;
					units = UnitManager.GetUnits( eParty.enemy );
					foreach( Unit unit in units )
						unit.AIsetting = eAIType.lane;
				} break;
			case eAction.misAA_summon: {
					Unit u = UnitManager.GetUnitByID( id );
					if( !u ) return;
					// Gets spawnable hexes around the summoner. Hex i is paired with prefab i from
					// lcd.objects, so the number spawned is the smaller of the two lengths. For
					// example, 4 hexes and 3 prefabs spawn 3 units.
					Vector3[] hex = Map.HexesSpawnable( u.GetPos(), 1 );
					if( hex == null || hex.Length < 1 ) return;
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					GameObject[] pref = lcd.objects;
					for( int i = 0; i < hex.Length && i < pref.Length; i++ ) {
						GameObject g = (GameObject)Object.Instantiate( pref[i], Map.Cube2World( hex[i] ), Quaternion.identity );
						g.SendMessage( "SetParty", u.party );
						// Each summon is set up by messages: the summoner's party, view range 8
						// and lane AI.
						g.SendMessage( "SetViewRange", 8 );
						g.SendMessage( "SetAIsetting", eAIType.lane );
						// Only summons of a friend-party summoner receive SetUsePlayerUpgrade.
						if( u.party == eParty.friend )
							g.SendMessage( "SetUsePlayerUpgrade", true ); //no coordinate sending - might be prone to errors with hero free movement
					}
				}break;
			case eAction.applyLaneAItoGroupId: UnitManager.SetAIsettingToGroupId( id, eAIType.lane ); break;
			case eAction.setViewRangeOfGroup: {
				int value = 0;
				// str is the new view range for every unit in group id; a non-numeric str is
				// ignored.
				if( int.TryParse( str, out value ) ) UnitManager.GroupSetViewRange( id, value ); } break;
			case eAction.applyRunnerAItoGroupId: UnitManager.SetAIsettingToGroupId( id, eAIType.runner ); break;
			case eAction.activateTeleport:
				if( !go ) return;
				((Teleport)go.GetComponent( typeof( Teleport ) )).enabled = true;
				foreach( Transform child in go.transform ) {
					child.gameObject.active = true;
				}
				break;
			case eAction.changePartyOfIds: {
				if( !go ) return;
				LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				int[] ids = lcd.integers;
				// Only the first entry of parties is used. Every integer in lcd.integers is a
				// group id moved to that party, and camera bounds are refreshed once afterwards.
				eParty newParty = lcd.parties[0];
				foreach(int id in ids)
					UnitManager.ChangePartyOfGroup( id, newParty );
				CameraMove.UpdateBoundaries();
			}break;
			case eAction.quick_change_AI_of_Ids: {	//change AI for units with specified IDs
				if( !go ) return;
				LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				int[] ids = lcd.integers;
				// A single AI type, the first listed, is applied to all listed group ids. The loop
				// stops at the first id the setter reports as failed.
				eAIType desiredAI = lcd.AItypes[0];
				foreach(int id in ids)
					if( !UnitManager.SetAIsettingToGroupId( id, desiredAI ) )
						break; //if cannot find unit - no need to continue.
			}break;
			case eAction.WyvernCircleBossScript: {	//spawns additional cyclopses when boss summons them.
				Unit u = UnitManager.GetUnitByID( id );
				if( !u ) return;
				// Mission.step is compared with the live count of matching enemies and is
				// rewritten at the end of the case.
				int currentStep = Mission.step;
				// Counts enemy-party units matched by the translated name for this key.
				int expectedNumberOfCyclopses = UnitManager.CountUnits( Trl.Get("tUpgrade_212"), eParty.enemy );
				int diff = currentStep - expectedNumberOfCyclopses;
				int cyclopsesToSpawn = 0;
				// Spawning happens when units are missing relative to the step, or on the first
				// run at step 0. For example, step 3 with count 1 gives diff 2 and spawns. Step 2
				// with count 2 gives diff 0 and takes the scroll branch instead.
				if( diff > 0 || currentStep == 0 ) {
					Vector3[] hex = Map.HexesSpawnable( u.GetPos(), 1 );
					if( hex != null && hex.Length >= 1 ) {
						cyclopsesToSpawn = Mathf.Min( 2, hex.Length ); //if exceeded - will be choked. But increasing will result in issues, so fixed.
						// At most two copies of go are spawned, one per spawnable hex, each
						// joining the boss unit's party.
						for( int i = 0; i < cyclopsesToSpawn; i++ ) {
							GameObject g = (GameObject)Object.Instantiate( go, Map.Cube2World( hex[i] ), Quaternion.identity );
							g.SendMessage( "SetParty", u.party );
						}
					}
				} else
					u.AddScroll( (int)eScroll.healing_200, 1 );
				// The step becomes the current count plus what was just spawned. For example,
				// count 1 with 2 spawned sets step 3, the baseline for the next run.
				Mission.step = expectedNumberOfCyclopses + cyclopsesToSpawn;
			}break;
			case eAction.quick_setImmuneToMagicOfIds: {	//set immunity for all units with given int id.
				if( !go ) return;
				LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				int[] ids = lcd.integers;
				// Each entry in lcd.integers is a group id made immune to magic. The loop stops at
				// the first id that fails.
				foreach(int id in ids)
					if( !UnitManager.SetImmuneToMagicOfGroupId( id, true ) )
						break; //if cannot find unit - no need to continue.
			}break;
			case eAction.healAllUnitsFromParties: {
					if( !go ) return;
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					// A missing component or an empty party list ends the action without effect;
					// otherwise each listed party is healed in turn.
					if( !lcd || lcd.parties == null || lcd.parties.Length == 0 ) return;
					for( int i = 0; i < lcd.parties.Length; i++ )
						UnitManager.HealParty( lcd.parties[i] );
				}break;
			case eAction.AddScrollForDurationToParty: {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					int scrollDuration = 0;
					// integers[0] is the scroll id and integers[1], when present, the duration;
					// with only one integer the duration stays 0. The scroll is added to every
					// listed party.
					if( lcd.integers.Length >= 2 )
						scrollDuration = lcd.integers[1];
					for( int i = 0; i < lcd.parties.Length; i++ )
						UnitManager.AddScrollToParty( (eScroll)lcd.integers[0], scrollDuration, lcd.parties[i] );
				}break;
			case eAction.deactivateAllNodes:
				Mission.StopLogic();
				break;
			case eAction.showDialogIfUnitIdNotInParty: {
				LogicComplexData lcd2 = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				// The unit to test is integers[0] rather than the id field.
				Unit u2 = UnitManager.GetUnitByID( lcd2.integers[0] );
				if( !u2 ) return;
				bool isNotInParty = true;
				// The dialog shows only when the unit's party matches none of the listed parties;
				// membership in any one of them suppresses it.
				for( int i = 0; i < lcd2.parties.Length; i++ ) {
					if( u2.party == lcd2.parties[i] )
						isNotInParty = false;
				}
				if( isNotInParty )
					Dialogue.Show( str );
			} break;
			// id is a delta here, so step 4 with id -1 gives 3.
			case eAction.changeStepByValue: Mission.step += id; break;
			case eAction.removeScrollsFromUnitId: {
				LogicComplexData lcd3 = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				Unit u3 = UnitManager.GetUnitByID( lcd3.integers[0] );
				if( !u3 ) return;
				// Each scroll in lcd3.scrolls is removed from the unit with id integers[0].
				for( int i = 0; i < lcd3.scrolls.Length; i++ ) {
					u3.RemoveScroll( lcd3.scrolls[i] );
				}
			} break;
			case eAction.makeUnitIdKillable: {
				Unit u4 = UnitManager.GetUnitByID( id );
				if( !u4 ) return;
				u4.SetKillable( true );
			} break;
			case eAction.giveUnitIdMortarPassive: {
				Unit u4 = UnitManager.GetUnitByID( id );
				if( !u4 ) return;
				u4.mortar = true;
			} break;
			case eAction.deactivateObject: {
				if( !go ) return;
				LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				// Without a LogicComplexData, go itself is toggled. With one, only the objects it
				// lists are toggled and go keeps its state.
				if( lcd == null )
					go.SetActive( false ); //if there is only one object.
				else
					foreach( GameObject o in lcd.objects )
						o.SetActive( false );
			}
			break;
			case eAction.activateObject: {
				if( !go ) return;
				LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				if( lcd == null )
					go.SetActive( true ); //if there is only one object.
				else
					foreach( GameObject o in lcd.objects )
						o.SetActive( true );
			} break;
			case eAction.setMultiattackOfUnitId: {
				Unit u = UnitManager.GetUnitByID( id );
				if( !u ) return;
				int outcome = 0;
				// Only the exact integer 1 turns multiattack on; any other number or an unparsable
				// str turns it off.
				if( int.TryParse( str, out outcome ) && outcome == 1 )
					u.SetMultiattack( true );
				else
					u.SetMultiattack( false ); //in case of, for example, "0".
			}break;
			case eAction.moveUnitTowardsPointForFree: {
				Unit u = UnitManager.GetUnitByID( id );
				// Same as moveUnitTo, but passes true as the second MoveTo argument.
				if( u ) u.MoveTo( go.transform.position, true );
			}break;
			case eAction.IceCircleBossScript: {	//spawns golem upon frost summoning.
				// First pass over neutral units: those with max heal 0 and the translated name
				// become enemies. Each gets a healing_200 scroll for 1000 and a view range equal
				// to its attack range.
				Unit[] units = UnitManager.GetUnits( eParty.neutral );
				if( units != null ) 
					foreach( Unit iU in units ) {
						if( iU.GetMaxHeal() == 0 && iU.uName == Trl.Get("tFrostGolem") ) { //golem
							iU.SetParty( eParty.enemy );
							iU.AddScroll( (int)eScroll.healing_200, 1000 );  //removes invulnerability.
							iU.SetViewRange( iU.attackRange ); //forces units to attack golem after summon.
						}
					}				
				// The second pass reads the enemy party, which now includes the units just
				// converted, and marks every unit with that name unkillable.
				units = UnitManager.GetUnits( eParty.enemy );
				if( units != null ) 
				foreach( Unit iU in units ) {
					if( iU.uName == Trl.Get("tFrostGolem") ) 
						iU.SetKillable( false );
				}
			} break;
			case eAction.ForceKillUnitId: {
				LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				// For each listed id, killable is set before Die is called. Ids with no unit are
				// skipped, and the rest of the list still runs.
				foreach(int id in lcd.integers ) {
					Unit u = UnitManager.GetUnitByID( id );
					if( !u ) continue;
					u.SetKillable( true );
					u.Die( false );
				}
			}break;
			case eAction.UnitIdCastStorm: {
				LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				// integers[0] is the caster and integers[1] the target. CheckData requires exactly
				// these two entries.
				Unit caster = UnitManager.GetUnitByID( lcd.integers[0] ); //caster
				if( !caster ) return;
				Unit target = UnitManager.GetUnitByID( lcd.integers[1] ); //target
				if( !target ) return;
				caster.CastDirectSpellOnTarget( target, eScroll.storm );
			}break;
			case eAction.ChangeMissilePrefab: {
				Unit u = UnitManager.GetUnitByID( id );
				int missileFxID = 0;
				// The parsed str is cast to eSoundFX and passed along with go as the new missile
				// prefab.
				if( u && int.TryParse( str, out missileFxID ) )
					u.ChangeMissilePrefab( go, (eSoundFX)missileFxID );
			}break;
			case eAction.DisableRegenerationComponentOfUnitId: {
				Unit u = UnitManager.GetUnitByID( id );
				if( !u ) return;
				Regeneration reg = (Regeneration)u.GetComponent( typeof( Regeneration ) );
				// Only the Regeneration component's disabled flag is set; a unit without that
				// component is left alone.
				if( reg != null ) reg.disabled = true;
			}break;
			case eAction.KillAllGates: {
				// Gate.gates is a shared static array. Null slots and gates without a unit are
				// skipped, and each remaining unit is made killable before Die.
				if( Gate.gates == null ) 
					return;
				for( int i=0; i<Gate.gates.Length; i++ )
					if( Gate.gates[i] && Gate.gates[i].unit ) {
						Gate.gates[i].unit.SetKillable( true );
						Gate.gates[i].unit.Die( false );
					}
			}break;
			case eAction.PlayCutscene: {
				// When no CutsceneManager exists, an error is logged unless a MultiplayerGame
				// instance is present.
				if( CutsceneManager.HasInstance() )
					CutsceneManager.instance.SetCutscene( id, str );
				else {
					if( !MultiplayerGame.instance )
						Debug.LogError( "No CutsceneManager." );
				}
			}break;
			case eAction.RemoveScrollFromParty: {
				LogicComplexData lcd4 = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
				// Only parties[0] is read. Each listed scroll is removed from every unit of that
				// party.
				Unit[] units = UnitManager.GetUnits( lcd4.parties[0] );
				if( units == null ) return;
				for( int i=0; i<lcd4.scrolls.Length; i++ )
					foreach(Unit u in units)
						u.RemoveScroll( lcd4.scrolls[i] );
			}break;
			case eAction.ThunderPoint: {
				LogicComplexData lcd6 = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) ); //index:  0 = spawned clouds effect - note, it has Unit component with Animator. It is destroyed after Die() is invoked.
				// objects[0] is the prefab to spawn and objects[1] marks the spot. The spot's
				// position is converted from world to cube coordinates and back, which snaps it
				// onto the hex grid.
				GameObject g = (GameObject)Object.Instantiate( lcd6.objects[0], Map.Cube2World( Map.World2Cube( lcd6.objects[1].transform.position ) ), Quaternion.identity ); //index: 1 = empty where FX is spawned
				g.SendMessage( "SetParty", eParty.enemy );
				Unit u = (Unit)g.GetComponent( typeof( Unit ) );
				// The spawned unit casts storm on itself and then dies straight away.
				u.CastDirectSpellOnTarget( u, eScroll.storm );
				u.Die( false );
			}break;
			
			default: break;
		}
	}

	/// <summary>
	/// Validates data for a subset of action kinds and only logs errors, changing no state. Kinds
	/// without a case pass silently. Unit lookups mean the result depends on which units exist at
	/// the time it runs.
	/// </summary>
	public virtual void CheckData() {
		switch( action ) {
			case eAction.showDialog:
				// Requires a non-empty str that Trl.Has recognizes.
				if( string.IsNullOrEmpty( str ) || !Trl.Has( str ) ) Debug.LogError( "brak dialogu: " + str );
				break;
			case eAction.deactivateNode:
			case eAction.activateNode:
				if( !go ) Debug.LogError( "brak node to activate" );
				break;
			case eAction.removeUnit:
			case eAction.healUnit:
			case eAction.setUnitNeutral: {
					Unit u = UnitManager.GetUnitByID( id );
					if( !u ) Debug.LogError( "brak unita o id: " + id );
				}break;
			case eAction.moveUnitTo: {
					Unit u = UnitManager.GetUnitByID( id );
					if( !u ) Debug.LogError( "brak unita o id: " + id );
					if( !go ) Debug.LogError( "brak obiektu w akcji: " + action );
				}break;
			case eAction.changeUnitIDHealthByValue:
			case eAction.addViewRangeToUnitID: {
					int value = 0;
					// Only the parse of str is checked here, not the unit id.
					if( !int.TryParse( str, out value ) ) Debug.LogError( "2nd paramvalue must be an integer: " + str );
				}break;
			case eAction.quick_change_AI_of_Ids:
				if( !go ) 
					Debug.LogError( "No object in logic." );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					// The else-if chain stops at the first missing piece, so at most one data
					// error is logged per action.
					if( !lcd ) 
						Debug.LogError( "Object has no LogicComplexData component." );
					else if( lcd.integers == null || lcd.integers.Length==0 )
						Debug.LogError( "LogicComplexData is incomplete." );
					else if( lcd.AItypes == null || lcd.AItypes.Length==0 ) 
						Debug.LogError( "LogicComplexData is incomplete." );
				}
				break;
			case eAction.quick_setImmuneToMagicOfIds:
				if( !go ) 
					Debug.LogError( "No object in logic." );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( "Object has no LogicComplexData component." );
					else if( lcd.integers == null || lcd.integers.Length==0 ) 
						Debug.LogError( "LogicComplexData is incomplete." );
				}
				break;
			case eAction.healAllUnitsFromParties:
				if( !go ) 
					Debug.LogError( "No object in logic." );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( "Object has no LogicComplexData component." );
					else if( lcd.parties == null || lcd.parties.Length==0 ) 
						Debug.LogError( "LogicComplexData is incomplete." );
				}
				break;
			case eAction.AddScrollForDurationToParty:
				if( !go ) 
					Debug.LogError( "No object in logic." );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( "Object has no LogicComplexData component." );
					else if( lcd.integers == null || lcd.integers.Length==0 ) 
						Debug.LogError( "LogicComplexData is incomplete." );
					else if( lcd.parties == null || lcd.parties.Length==0 ) 
						Debug.LogError( "LogicComplexData is incomplete." );
				}
				break;
			case eAction.showDialogIfUnitIdNotInParty:
				// The dialog key and the component data are checked separately, so both errors can
				// be logged for one action.
				if( string.IsNullOrEmpty( str ) || !Trl.Has( str ) ) Debug.LogError( "brak dialogu: " + str );
				if( !go ) {
					Debug.LogError( "No object in logic." );
				} else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( "Object has no LogicComplexData component." );
					else if( lcd.integers == null || lcd.integers.Length==0 ) 
						Debug.LogError( "LogicComplexData is incomplete." );
					else if( lcd.parties == null || lcd.parties.Length==0 ) 
						Debug.LogError( "LogicComplexData is incomplete." );
				}
				break;
			case eAction.removeScrollsFromUnitId:
				if( !go ) 
					Debug.LogError( MissionLogic.NO_GAME_OBJECT );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( MissionLogic.NO_LOGIC_COMPLEX_DATA );
					else if( lcd.integers == null || lcd.integers.Length==0 ) 
						Debug.LogError( MissionLogic.INCOMPLETE_LOGIC_DATA );
					else if( lcd.scrolls == null || lcd.scrolls.Length==0 ) 
						Debug.LogError( MissionLogic.INCOMPLETE_LOGIC_DATA );
				}
				break;
			case eAction.ForceKillUnitId:
				if( !go ) 
					Debug.LogError( MissionLogic.NO_GAME_OBJECT );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( MissionLogic.NO_LOGIC_COMPLEX_DATA );
					else if( lcd.integers == null || lcd.integers.Length==0 ) 
						Debug.LogError( MissionLogic.INCOMPLETE_LOGIC_DATA );
				}
				break;
			case eAction.UnitIdCastStorm:
				if( !go ) 
					Debug.LogError( MissionLogic.NO_GAME_OBJECT );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( MissionLogic.NO_LOGIC_COMPLEX_DATA );
					else if( lcd.integers == null || lcd.integers.Length!=2 ) 
						Debug.LogError( MissionLogic.INCOMPLETE_LOGIC_DATA );
				}
				break;
			case eAction.RemoveScrollFromParty:
				if( !go ) 
					Debug.LogError( MissionLogic.NO_GAME_OBJECT );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( MissionLogic.NO_LOGIC_COMPLEX_DATA );
					else if( lcd.parties == null || lcd.parties.Length==0 ) 
						Debug.LogError( MissionLogic.INCOMPLETE_LOGIC_DATA );
					else if( lcd.scrolls == null || lcd.scrolls.Length==0 ) 
						Debug.LogError( MissionLogic.INCOMPLETE_LOGIC_DATA );
				}
				break;
			case eAction.ThunderPoint:
				if( !go ) 
					Debug.LogError( MissionLogic.NO_GAME_OBJECT );
				else {
					LogicComplexData lcd = (LogicComplexData)go.GetComponent( typeof( LogicComplexData ) );
					if( !lcd ) 
						Debug.LogError( MissionLogic.NO_LOGIC_COMPLEX_DATA );
					else if( lcd.objects == null || lcd.objects.Length<2 )
						Debug.LogError( MissionLogic.INCOMPLETE_LOGIC_DATA );
				}
				break;
		}
	}
}
