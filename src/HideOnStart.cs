/*
 * Turns off this object's renderer on Start, but leaves the object active.
 */
using UnityEngine;

[System.Serializable]
public class HideOnStart : MonoBehaviour
{
	public HideOnStart()
	{
	}

	public virtual void Start()
	{
		renderer.enabled = false;
	}
}
