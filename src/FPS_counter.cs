/*
 * Counts the frames rendered within each interval longer than one second and writes them into the
 * attached TextMesh, together with ColorSetup's resolution text when it exists.
 */
using UnityEngine;

[System.Serializable]
public class FPS_counter : MonoBehaviour {
	[System.NonSerialized]
	static public bool show = true;
	public bool testModeOnly = true;
	private TextMesh tm;
	private int frame = 0;
	private float time = 0.0f;

	public void Awake() {
		show = true;
		tm = GetComponent(typeof(TextMesh)) as TextMesh;
		// With testModeOnly the object is deactivated at Awake, so Update stops running while it
		// stays inactive.
		if (testModeOnly) gameObject.SetActive(false);
	}

	public void Update () {
		time += Time.deltaTime;
		frame++;
		// When show is false the text is cleared and the counters are reset on every frame.
		if (time>1 || !show) {
			if (show) {
				tm.text = "FPS "+frame;
				if (ColorSetup.instance) tm.text += "\n "+ColorSetup.instance.GetResolutionText();
			}
			else tm.text = "";
			time = 0;
			frame = 0;
		}
	}
}
