/*
 * Shows one upgrade as a button and keeps it in sync with the player's upgrade level. Prepare runs
 * one frame after the component is enabled. It fills the caption and sets the "Purchased" marker.
 * Only then does it turn the renderer and collider back on. UpdatePrice refreshes only the marker.
 * Click hands the upgrade's UParam to the nearest UI_Upgrades ancestor.
 */
using System;
using UnityEngine;

[Serializable]
public class UpgradeButton : MonoBehaviour
{
	public eUpgrade id;
	private TextMesh title;
	private BoxCollider box;

	public virtual void OnEnable()
	{
		StartCoroutine(Prepare());
	}

	public virtual System.Collections.IEnumerator Prepare()
	{
		yield return null;
		if (!box)
			box = (BoxCollider)GetComponent(typeof(BoxCollider));

		title = (TextMesh)transform.Find("Text").GetComponent(typeof(TextMesh));
		int level = Player.GetUpgrade(id);
		if (title)
		{
			title.text = string.Empty;
			int i = (int)id;
			// The caption tries the "_name" translation key first, then the bare key, and finally
			// the enum name. For example, id 7 with neither key defined shows the eUpgrade name.
			if (Trl.Has("tUpgrade_" + i + "_name"))
				title.text = Trl.Get("tUpgrade_" + i + "_name");
			else if (Trl.Has("tUpgrade_" + i))
				title.text = Trl.Get("tUpgrade_" + i);
			else
				title.text = string.Empty + id;

			// Level 0 shows the name alone. Level 2 appends a second line with the translated
			// level word and "2".
			if (level > 0)
				title.text += "\n" + Trl.Get("tLevel") + " " + level;

			title.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
		}

		UParam uPar = Upgrades.GetParam((int)id);
		Transform purchased = transform.Find("Purchased");
		// The marker is visible only for premium upgrades the player has bought at least once.
		if (uPar && purchased)
			purchased.gameObject.SetActive((uPar.premium && level > 0));

		renderer.enabled = true;

		if (box)
			box.enabled = true;
	}

	public virtual void UpdatePrice()
	{
		int level = Player.GetUpgrade(id);
		UParam uPar = Upgrades.GetParam((int)id);
		Transform purchased = transform.Find("Purchased");
		// As in Prepare, an id with no registered UParam leaves the marker unchanged.
		if (uPar && purchased)
			purchased.gameObject.SetActive((uPar.premium && level > 0));
	}

	public virtual void Click()
	{
		UI_Upgrades upgradesWindow = null;
		// The search starts at the parent, not at this object, and stops at the first ancestor
		// with UI_Upgrades. If none is found, the click does nothing.
		for (Transform parent = transform.parent; parent && !upgradesWindow; upgradesWindow = (UI_Upgrades)parent.GetComponent(typeof(UI_Upgrades)), parent = parent.parent)
			;

		if (upgradesWindow)
			upgradesWindow.OpenDescription(Upgrades.GetParam((int)id), renderer.material);
	}

	public virtual void Main()
	{
	}
}
