/*
 * Drives one on-screen info panel, reached through the static inst set in Awake, that shows either
 * a unit or a scroll. Show marks the background as stale. LateUpdate then starts a coroutine that
 * waits for the end of the frame and resizes the background to fit the text's rendered bounds.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class UnitWindow : MonoBehaviour {

	public TextMesh text;
	public TextMesh text2;
	public GameObject bkg;
	public Renderer portrait;
	public Renderer progress;
	
	[System.NonSerialized]
	private static UnitWindow inst;
	
	[System.NonSerialized]
	private static bool updateBkg = false;

	/// <summary>
	/// True while the panel shows a scroll rather than a unit. IsVisibleScroll reads it.
	/// </summary>
	private bool typeScroll = false;

	public void Awake () {
		inst = this;
		
		if (renderer)
			renderer.enabled = false;
		
		Hide();
	}
	
	public static void Hide () {
		if (!inst)
			return;

		inst.bkg.SetActive(false);
		
		inst.text.gameObject.SetActive(false);
		inst.text2.gameObject.SetActive(false);
		
		inst.portrait.enabled = false;
		inst.progress.enabled = false;

		inst.typeScroll = false;
	}
	
	public static void Show (Unit u) {
		if (!inst)
			return;

		if (u.portrait)
			inst.portrait.material = u.portrait;
		
		inst.typeScroll = false;
		
		inst.text.text = u.uName;
		inst.text2.text = u.info;
		
		inst.progress.enabled = true;
		inst.progress.material.SetFloat("_progress", u.GetCondition());
	
		Show();
		
		// Colors are applied after Show, so they override any earlier scroll colors.
		Party.SetUnitWindowColor((int)u.party, inst.bkg.renderer.material, u.hero);
		inst.text.color = Party.GetTextColor((int)u.party, u.hero);
		inst.text2.color = Party.GetTextColor((int)u.party, u.hero);
	}
	
	public static bool IsVisible () {
		if (inst) {
			return inst.bkg.activeSelf;
		} else {
			return false;
		}
	}

	public static bool IsVisibleScroll () {
		if (inst) {
			if (inst.bkg.activeSelf) {
				return inst.typeScroll;
			}
		}
		
		return false;
	}

	public static void ShowScroll (string t, Material icon) {
		if (!inst)
			return;
		
		inst.typeScroll = true;
		
		inst.portrait.material = icon;
		inst.progress.enabled = false;
		
		inst.text.text = t;
		inst.text2.text = string.Empty;
		
		Show();
		
		// Components are written as 0–255 and divided by 255 into Unity's 0–1 color range.
		inst.bkg.renderer.material.SetColor("_Color", new Color(33, 47, 99, 208) / 255);
		inst.text.color = new Color(255, 216, 169, 255) / 255;
	}
	
	public static void Show () {
		if (!inst)
			return;
		
		inst.text.gameObject.SetActive(true);
		inst.text2.gameObject.SetActive(true);
		
		inst.bkg.SetActive(true);
		
		inst.portrait.enabled = true;
		
		updateBkg = true;
	}

	public IEnumerator UpdateBkg () {
		yield return new WaitForEndOfFrame();
		
		// If the object is inactive, the flag is raised again so a later LateUpdate can retry.
		if (!gameObject.activeInHierarchy) {
			updateBkg = true;
			yield break;
		}
	
		// Text bounds are divided by MUI_data.scale and padded. Height is at least 2.4 plus the
		// second line's height. Width is the wider of the two lines.
		var size = inst.text.renderer.bounds.size / MUI_data.scale + new Vector3(2.4f, 0.2f, 0);
		Vector3 size2;
		if (inst.text2.text != string.Empty) {
			size2 = inst.text2.renderer.bounds.size / MUI_data.scale + new Vector3(0.2f, 0, 0);
		} else {
			size2 = Vector3.zero;
		}
		
		size.x = Mathf.Max(size.x, size2.x);
		size.y = Mathf.Max(size.y, 2.4f) + size2.y;

		bkg.transform.localScale = new Vector3(size.x, size.y, 1);
		// Offsets by half the size, so the background grows right and down from the local origin.
		bkg.transform.localPosition = new Vector3(size.x/2 - 0.025f, -size.y/2, 0.1f);
		
		bkg.SendMessage("Calculate");
	}
	
	public void LateUpdate () {
		if (updateBkg && gameObject.activeInHierarchy) {
			updateBkg = false;
			StartCoroutine(UpdateBkg());
		}
	}
}
