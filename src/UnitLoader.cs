using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Finds the unit prefab of an upgrade at a level. Unit prefabs ship as
/// Resources/Units/&lt;eUpgrade name&gt;_&lt;level&gt;, e.g. "Units/human_Infantry_2".
/// </summary>
public class UnitLoader
{
	public static string GetPathByUpgrade(eUpgrade upgrade, int level)
	{
		return "Units/" + upgrade + "_" + level;
	}

	/// <summary>
	/// The Unit of that prefab, or null when there is no unit for that upgrade and level.
	/// </summary>
	public static Unit FindUnitByUpgrade(eUpgrade upgrade, int level)
	{
		GameObject go = Resources.Load(GetPathByUpgrade(upgrade, level)) as GameObject;
		if (!go)
			return null;
		return go.GetComponent(typeof(Unit)) as Unit;
	}

	/// <summary>
	/// The player's army units that can be brought into a battle: one unit at its upgraded level
	/// per unit upgrade of the race played that the player has soldiers of; null when there are none. With
	/// multiParamsParent (multiplayer) each is an inactive copy under it, with the multiplayer
	/// parameter overrides applied, so the prefabs stay untouched.
	/// </summary>
	public static Unit[] GetAvailablePlayerUnits(GameObject multiParamsParent)
	{
		UParam[] ups = Upgrades.GetParams();
		if (ups == null)
			return null;
		List<Unit> army = new List<Unit>();
		foreach (UParam up in ups)
		{
			if (!up || !up.unit || up.GetUnitsCount() < 1 || !up.id.ToString().StartsWith(Player.GetCurrentRacePrefix() + "_"))
				continue;
			Unit u = FindUnitByUpgrade(up.id, Player.GetUpgrade(up.id));
			if (!u)
				continue;
			if (multiParamsParent)
			{
				GameObject go = (GameObject)Object.Instantiate(u.gameObject);
				go.SetActive(false);
				go.transform.parent = multiParamsParent.transform;
				u = go.GetComponent(typeof(Unit)) as Unit;
				UnitMultiplayerParamsOverwrite mp = go.GetComponent(typeof(UnitMultiplayerParamsOverwrite)) as UnitMultiplayerParamsOverwrite;
				if (mp)
					mp.OverwriteParamsOnUnit(u);
			}
			army.Add(u);
		}
		return army.Count > 0 ? army.ToArray() : null;
	}
}
