using UnityEngine;

/// <summary>
/// An icon of UI_UnitsWindow: the unit's portrait, name and soldiers.
/// </summary>
[System.Serializable]
public class UI_UnitIcon : MonoBehaviour
{
	public TextMesh text;

	public virtual void SetUnit(Unit u)
	{
		if (u.portrait)
			renderer.material = u.portrait;
		text.text = u.uName + "\n" + u.count;
	}
}
