using UnityEngine;

/// <summary>
/// The campaign map that holds the mission pins; LookAt scrolls it so a pin comes to the middle
/// of the view.
/// </summary>
[System.Serializable]
public class ZoomMap : MonoBehaviour
{
	[System.NonSerialized]
	static ZoomMap instance;

	public void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// pos is a pin's local position on this map; the map moves by it, scaled, in its own plane.
	/// </summary>
	public static void LookAt(Vector3 pos)
	{
		if (!instance)
			return;
		Transform t = instance.transform;
		Vector3 s = t.localScale;
		t.localPosition = new Vector3(-pos.x * s.x, -pos.y * s.y, t.localPosition.z);
	}
}
