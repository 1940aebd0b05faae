/*
 * One frame after starting, moves each direct child up or down onto the map height at its x/z
 * position.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Forest : MonoBehaviour
{
	public Forest()
	{
	}

	public virtual IEnumerator Start()
	{
		yield return null;
		foreach (Transform t in transform)
		{
			Vector3 position = t.position;
			position.y = Map.GetH(t.position);
			t.position = position;
		}
	}
}
