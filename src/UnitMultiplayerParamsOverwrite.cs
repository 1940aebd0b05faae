/*
 * Lets a Unit object carry per-stat replacement values that apply only in multiplayer games. Awake
 * finds the Unit on the same object and writes each listed stat over it. OverwriteParamsOnUnit can
 * also be called directly for another unit.
 */
using UnityEngine;

[System.Serializable]
public class UnitMultiplayerParamOverwrite
{
	public eUnitParam	type;
	public float		val;
}

[System.Serializable]
public class UnitMultiplayerParamsOverwrite : MonoBehaviour
{
	/// <summary>
	/// Entries are applied in order, so a later entry of the same type wins.
	/// </summary>
	public UnitMultiplayerParamOverwrite[]	@params;
	
	public void Awake() {
		if (@params == null || MultiplayerGame.instance == null) {
			return;
		}
		
		var	unit = gameObject.GetComponent(typeof(Unit)) as Unit;
		if (!unit) {
			return;
		}
		
		OverwriteParamsOnUnit(unit);
	}
	
	/// <summary>
	/// Unknown types are ignored. Integer stats truncate the value, so 3.7 becomes 3.
	/// </summary>
	public void OverwriteParamsOnUnit(Unit unit) {
		if (!unit) {
			return;
		}
	
		for (var i = 0; i < @params.Length; i++) {
			var	type = @params[i].type;
			
			if (type == eUnitParam.HP) {
				unit.HP = @params[i].val;
			}
			else if (type == eUnitParam.attack) {
				unit.attack = @params[i].val;
			}
			else if (type == eUnitParam.moveRange) {
				unit.moveRange = (int)@params[i].val;
			}
			else if (type == eUnitParam.attackRange) {
				unit.attackRange = (int)@params[i].val;
			}
			else if (type == eUnitParam.armor) {
				unit.armor = @params[i].val;
			}
			else if (type == eUnitParam.shield) {
				unit.shield = (int)@params[i].val;
			}
		}
	}
}
