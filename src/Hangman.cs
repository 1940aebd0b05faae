/*
 * Swings the object around its local y axis. It uses a random base angle of 30 to 190 degrees plus
 * a sine sway of ±25 degrees. The sway has a period of about 25 seconds (2π·4) and a random phase
 * for each object.
 */
using UnityEngine;

[System.Serializable]
public class Hangman : MonoBehaviour
{
	private float angle;

	private float offset;

	public Hangman()
	{
	}

	public virtual void Start()
	{
		angle = Random.Range(30f, 190f);
		offset = Random.Range(0f, 50f);
	}

	public virtual void Update()
	{
		float y = angle + Mathf.Sin(offset + Time.time / 4f) * 25f;
		Vector3 localEulerAngles = transform.localEulerAngles;
		localEulerAngles.y = y;
		transform.localEulerAngles = localEulerAngles;
	}
}
