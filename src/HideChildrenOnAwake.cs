/*
 * On Awake, deactivates every direct child, which also hides all deeper descendants.
 */
using UnityEngine;

[System.Serializable]
public class HideChildrenOnAwake : MonoBehaviour
{
	public HideChildrenOnAwake()
	{
	}

	public virtual void Awake()
	{
		foreach (Transform t in transform)
		{
			t.gameObject.SetActive(false);
		}
	}
}
