/*
 * Every three seconds, starting three seconds in, hides the renderer while the lowQuality option
 * is on and shows it while the option is off.
 */
using UnityEngine;

[System.Serializable]
public class HideOnLowQuality : MonoBehaviour
{
	private float time;

	public HideOnLowQuality()
	{
	}

	public virtual void Start()
	{
		time = Time.time + 3f;
	}

	public virtual void Update()
	{
		if (!(time > Time.time))
		{
			time = Time.time + 3f;
			renderer.enabled = !MUI_data.Get(eCheck.lowQuality);
		}
	}
}
