using UnityEngine;
using System.Collections;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class TeamColors : MonoBehaviour
{
	public eMat type = eMat.flag;
	Team team;
	eParty party = eParty.player;
	static TeamColors[] registered = null;

	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	public IEnumerator Start()
	{
		team = null;
		Transform parent = transform;
		// Walks up from this object to the first ancestor, itself included, that has a Team
		// component.
		for (; parent && !team; parent = parent.parent) {
			team = parent.GetComponent(typeof(Team)) as Team;
		}
		if (!team) {
			Debug.Log("Team not found" + gameObject.name);
			Destroy(this);
			yield break;
		}
		// If some team has AnimatedCharacter with GetUnit()!=null
		AnimatedCharacter ac = team.gameObject.GetComponent(typeof(AnimatedCharacter)) as AnimatedCharacter;
		// A unit's party wins over a MultiplayerFlag's; with neither, party stays player.
		if (ac && ac.GetUnit()) {
			party = ac.GetUnit().party;
		}
		else {
			MultiplayerFlag mf = team.gameObject.GetComponent(typeof(MultiplayerFlag)) as MultiplayerFlag;
			if (mf) {
				party = mf.party;
			}
		}
		// add this to the list
		Add(this);
		// wait a frame before applying the colors
		yield return null;
		// update the colors of this material set
		UpdateColorsLocal();
	}

	static public void Add(TeamColors tc)
	{
		if (registered == null) {
			// Fixed capacity of 1024; once full, further objects are silently not registered and
			// UpdateColors skips them.
			registered = new TeamColors[1024];
		}
		for (int i = 0; i < registered.Length; i++) {
			// Destroyed entries compare as false in Unity, so their slots are reused.
			if (!registered[i]) {
				registered[i] = tc;
				break;
			}
		}
	}

	static public void UpdateColors()
	{
		// Throws if called before any TeamColors has been added, because registered is still null.
		foreach (TeamColors tc in registered) {
			if (tc) {
				tc.UpdateColorsLocal();
			}
		}
	}

	public void UpdateColorsLocal()
	{
		if (type == eMat.clothes) {
			TeamColorManager.SetupMaterialColors(team.team, party, renderer.material);
		}
		else if (type == eMat.horse) {
			TeamColorManager.SetupMaterialHorse(team.team, party, renderer.material);
		}
		else {
			TeamColorManager.SetupMaterial(team.team, party, renderer.material);
		}
	}

}
