/*
 * Supplies the hit points a unit regains each turn. NewTurnActivities finds the Unit on the same
 * object and heals it by Get, which in multiplayer applies only to the local player's party. Get
 * returns 0 when disabled or without a Unit. For a player party with the upgrade and any required
 * map object present, it returns the table value. Otherwise it returns points.
 */
using UnityEngine;

[System.Serializable]
public class Regeneration : MonoBehaviour 
{
	public eUpgrade upgrade = eUpgrade.none;
	public int points;
	public bool requireMapObject = false;
	public eMapObject requiredMapObject = eMapObject.forest;
	public bool disabled;
	
	private Unit unit;
	/// <summary>
	/// Indexed by upgrade level: level 3 heals 12, and level 5 and above heal 15.
	/// </summary>
	[System.NonSerialized]
	private static int[] healValue = new int[10] {0, 5, 9, 12, 14, 15, 15, 15, 15, 15 };

	public virtual void NewTurnActivities()
	{
		if(unit == null)
			unit = GetComponent(typeof(Unit)) as Unit;
		
		if (unit == null)
			Debug.LogError("Regeneration script require Unit script on the same game object: " + gameObject.name);
		
		if (!MultiplayerGame.instance || Party.IsLocalPlayerParty(unit))
			unit.Heal(this.Get(), false);
	}
	
	public virtual int Get()
	{
		if(disabled)
			return 0;
	
		if(unit == null)
			unit = GetComponent(typeof(Unit)) as Unit;

		if(unit == null) 
		{
			Debug.LogError("Regeneration script require Unit script on the same game object: " + gameObject.name);
			return 0;
		}

		bool doBonus = true;

		if(unit != null && requireMapObject && Map.Get(unit.pos) != requiredMapObject)
			doBonus = false;
			
		if(Party.IsPlayerParty(unit) && upgrade != eUpgrade.none && Player.HasUpgrade(unit.party, upgrade) && doBonus != false)
			return healValue[Player.GetUpgrade(unit.party, upgrade)];
		else
			return points;
	}
}
