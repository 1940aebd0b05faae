/*
 * Flashes a light when enabled: intensity falls linearly from 4 to 0 over breakTime, then the
 * object deactivates itself.
 */
using UnityEngine;

[System.Serializable]
public class LightFire : MonoBehaviour
{
	private float breakTime = 0.5f;
	private float time = 0;
	private float startIntensity;
	private float currentIntensity;

	private Light lightComponent;
	
	private Vector3 current;

	public virtual void Awake()
	{
		lightComponent = GetComponent(typeof(Light)) as Light;	
		startIntensity = lightComponent.intensity;
	}
	
	public virtual void OnEnable()
	{
		Reset();
	}
	
	public virtual void Reset()
	{
		time = 0;
		lightComponent.intensity = startIntensity;
	}
	
	public virtual void Update ()
	{
		float step = Time.deltaTime;
		time += step;
		
		if (time < breakTime)
		{
			// At time 0.25 with breakTime 0.5, intensity is 4 - 4*0.5 = 2.
			currentIntensity = 4 - 4 * time / breakTime;
		}
		else
		{
			gameObject.SetActive(false);
		}
				
		lightComponent.intensity = currentIntensity;
	}
}
