/*
 * Each time the object is enabled, activates the fire objects one at a time, delay seconds apart,
 * then deactivates itself two seconds after the last one. Enabling it again replays the sequence.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class GunFireManager : MonoBehaviour
{
	public float delay;

	public GameObject[] fire;

	public GunFireManager()
	{
		delay = 0.1f;
	}

	public virtual void OnEnable()
	{
		StartCoroutine_Auto(Reset());
	}

	public virtual IEnumerator Reset()
	{
		int i = 0;
		while (i < fire.Length)
		{
			fire[i].SetActive(true);
			yield return new WaitForSeconds(delay);
			i++;
		}
		yield return new WaitForSeconds(2f);
		gameObject.SetActive(false);
	}
}
