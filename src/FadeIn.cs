/*
 * On Awake, sets a translated fade caption when text is non-empty, then starts the fade-in.
 */
using UnityEngine;

[System.Serializable]
public class FadeIn : MonoBehaviour {
	public string text = "";
	public void Awake () {
		if (text!="") MUI_Fade.SetText(Trl.Get(text));
		MUI_Fade.In(2);
	}
}
