/*
 * Shows a translated text in a paged dialogue box. The text is wrapped, cleaned and split into
 * lines, then shown maxLines at a time, where each '#' header line sets the speaker's name and
 * portrait and starts a new page. Next and Prev move between pages, and closing plays an optional
 * voice clip and can trigger the victory screen. The static Show methods go through the single
 * instance, so Awake must have run before they are called.
 */
using UnityEngine;



#pragma warning disable 0219
#pragma warning disable 0414

[System.Serializable]
public class Dialogue : MonoBehaviour {
	public GameObject hideGO;
	public Renderer picture;
	public GameObject bkg;
	public Transform buttonsPivot;
	public GameObject buttonClose;
	public GameObject buttonNext;
	public GameObject buttonPrev;
	public TextMesh text;
	public TextMesh textName;
	[System.NonSerialized]
	static public Dialogue instance;
	[System.NonSerialized]
	static AudioClip clip = null;
	[System.NonSerialized]
	static bool victory = false;
	public int maxLines = 10;
	string[] lines;
	int lineToShow;
	int[] savePoints;
	int step;

	static public void Hide() {
	}
	static public void Unhide() {
		var y = 0;
		var p = instance.transform.localPosition;
		p.y = y;
		instance.transform.localPosition = p;
	}
	public void Awake () {
		instance = this;
		clip = null;
		victory = false;
		// savePoints[step] holds the first line of each page after the first; index 0 is never
		// written, so it stays 0 and Prev from the second page returns to the start.
		savePoints = new int [128];
		CloseConsole();
	}
	public void CloseConsoleNow() {
		if (clip) VoiceManager.PlayClip(clip);
		gameObject.SetActive(false);
		hideGO.SetActive(true);
		if (victory) {
			victory = false;
			UI_Victory.Victory();
		}
	}
	public void Update() {
		// While the box is active this hides hideGO every frame; CloseConsoleNow shows it again
		// after deactivating the box.
		hideGO.SetActive(false);
	}
	static public void CloseConsole() {
		instance.CloseConsoleNow();
	}
	static public void Show(string s) {
		clip = null;
		victory = false;
		instance.gameObject.SetActive(true);
		instance.SetTextInternal(s);
		MUI_Sound.Play(eSoundMUI.dialogue);
	}
	static public void Show(string s, AudioClip cl) {
		Show(s);
		// Assigned after Show because Show clears clip; ShowVictory sets its flag after Show for
		// the same reason.
		clip = cl;
	}
	static public void ShowVictory(string s) {
		Show(s);
		victory = true;
	}
	static public bool IsOpen() {
		return instance.gameObject.activeSelf;
	}
	static public bool IsVisible() {
		if (instance) return instance.gameObject.activeSelf;
		return false;
	}
	void SetTextInternal(string t) {
		hideGO.SetActive(false);
		buttonClose.SetActive(false);
		buttonNext.SetActive(false);
		buttonPrev.SetActive(false);
		t = Trl.Get(t);
		t = t.Replace("\r", "");
		text.text = t;
		// The receiving component rewraps the text, so the lines are read back from text.text
		// afterwards.
		text.gameObject.SendMessage("BreakNow");
		t = text.text;
		lines = t.Split("\n"[0]);
		// Lines made only of spaces become empty, so the blank-line skipping and trailing trim
		// treat them as blank.
		for (var i=0; i<lines.Length; i++) {
			if (lines[i].Length>0) {
				int j;
				for (j=0; j<lines[i].Length; j++) {
					if (lines[i][j]!=" "[0]) break;
				}
				if (j==lines[i].Length) lines[i] = "";
			}
		}
		var count = lines.Length;
		while (count>0 && lines[count-1].Length==0) count--;
		if (count<lines.Length) {
			var newarr = new string[count];
			for (var i=0; i<count; i++) newarr[i] = lines[i];
			lines = newarr;
		}
		lineToShow = 0;
		step = 0;
		ShowLines();
	}
	void ShowName(string t) {
		var chars = new char[] {" "[0], "\r"[0]};
		// A header such as "#Guard" becomes the key "tGuard", used both for the translated name
		// and for the portrait under Resources/Heads.
		var key = t.Replace("#"[0], "t"[0]);
		key = key.TrimEnd(chars);
		textName.text = Trl.Get(key);
		var texture = Resources.Load("Heads/"+key) as Texture;
		picture.material.SetTexture("_MainTex", texture);
	}
	void ShowLines() {
		var s = "";
		// The saved value is the page's start before any header is consumed, so going back redraws
		// that header's name and portrait.
		if (step>0) savePoints[step] = lineToShow;
		step = step+1;
		if (lines[lineToShow].Length>0 && lines[lineToShow][0]=="#"[0]) {
			ShowName(lines[lineToShow]);
			lineToShow = lineToShow+1;
		}
		while (lineToShow<lines.Length && lines[lineToShow].Length==0) lineToShow = lineToShow+1;
		var first = true;
		// The page stops after maxLines lines or at the next header; for a header at i the value
		// i-maxLines becomes i after the addition below, so the next page starts on it. With
		// lineToShow 3, maxLines 10 and a header at 6, lineToShow becomes -4, then 6.
		for (var i=lineToShow; i<lines.Length && first && i<(lineToShow+maxLines); i++) {
			if (lines[i].Length>0 && lines[i][0]=="#"[0]) {
				first = false;
				lineToShow = i-maxLines;
			} else {
				if (i!=lineToShow) s = s+"\n";
				s = s+lines[i];
			}
		}
		lineToShow = lineToShow+maxLines;
		text.text = s;
		buttonPrev.SetActive(step>1);
		var anyMoreLines = lineToShow<lines.Length;
		buttonNext.SetActive(anyMoreLines);
		// Close replaces Next on the last page.
		buttonClose.SetActive(!anyMoreLines);
	}
	public void Next() {
		if (lineToShow<lines.Length) ShowLines();
		else CloseConsoleNow();
	}
	public void Prev() {
		if (step>1) {
			// Subtracting two undoes this page's increment and the previous one, because ShowLines
			// adds one again; from step 3 it redraws the page saved at savePoints[1].
			step = step-2;
			lineToShow = savePoints[step];
			ShowLines();
		}
	}
}

#pragma warning restore 0219
#pragma warning restore 0414
