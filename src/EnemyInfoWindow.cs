/*
 * Shows the count of remaining enemies only while UnitWindow is visible, switching its pivot and
 * click collider on and off to match. In multiplayer the count covers all parties hostile to the
 * local player's party, otherwise the enemy party. UpdateNow sets a shared flag so that the next
 * Update reprints the count, and clicking moves the camera to the first living enemy unless it is
 * hidden.
 */
using UnityEngine;

[System.Serializable]
public class EnemyInfoWindow : MonoBehaviour {
	public GameObject pivot;
	public TextMesh text;
	BoxCollider box;
	float time;
	string label;
	bool visible;
	[System.NonSerialized]
	static bool updateNow;
	public void Start () {
		box = GetComponent(typeof(BoxCollider)) as BoxCollider;
		label = Trl.Get("tEnemiesLeft");
	}
	public void Update () {
		if (updateNow) {
			updateNow = false;
			Print();
		}
		// visible starts false, so the first frame in which UnitWindow is visible flips it, shows
		// the pivot and prints.
		if (visible==UnitWindow.IsVisible()) return;
		visible = !visible;
		pivot.SetActive(visible);
		box.enabled = visible;
		Print();
	}
	public void Print() {
		if (!visible) return;
		var count = 0;
		if (MultiplayerGame.instance) count = UnitManager.CountUnits(Party.GetEnemiesOfLocalPlayerParty());
		else count = UnitManager.CountUnits(eParty.enemy);
		text.text = label+" "+count;
		// After the text changes, the TextMesh object is asked to recalculate.
		text.gameObject.SendMessage("Calculate");
	}
	public void Click() {
		Unit u = null;
		if (MultiplayerGame.instance) u = UnitManager.GetFirstAliveUnit(Party.GetEnemiesOfLocalPlayerParty());
		else u = UnitManager.GetFirstAliveUnit(eParty.enemy);
		if (u && !u.IsHidden()) CameraMove.LookAt(u.transform.position);
	}
	static public void UpdateNow() {
		updateNow = true;
	}
}
