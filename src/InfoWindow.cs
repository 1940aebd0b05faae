using UnityEngine;

/// <summary>
/// The battle's info window: a text shown beside the attack or join arrow (the fight preview)
/// until it is hidden.
/// </summary>
[System.Serializable]
public class InfoWindow : MonoBehaviour
{
	public GameObject window;
	public TextMesh text;

	[System.NonSerialized]
	private static InfoWindow inst;

	public virtual void Awake()
	{
		inst = this;
		Hide();
	}

	public static void Show(string t)
	{
		if (!inst) return;
		inst.text.text = t;
		inst.window.SetActive(true);
	}

	public static void Hide()
	{
		if (!inst) return;
		inst.window.SetActive(false);
	}
}
