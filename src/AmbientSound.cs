/*
 * Keeps the attached AudioSource in step with the sound-volume setting. Awake finds the source and
 * starts Idle, which rechecks once a second. If there is no source, Awake logs an error and
 * removes this component.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AmbientSound : MonoBehaviour
{
	public float volumeMul = 1;
	public bool onlyWhenEffects = false;
	private AudioSource audios;
	
	public virtual void Awake()
	{
		audios = GetComponent(typeof(AudioSource)) as AudioSource;
		if (!audios)
		{
			Debug.LogError("No AudioSource on: "+gameObject.name);
			Destroy(this);
		}
		else
			StartCoroutine(Idle());
	}
	
	public virtual IEnumerator Idle()
	{
		float vol;
	
		while (true)
		{
			if (onlyWhenEffects && !MUI_data.Get(eCheck.isEffects))
				vol = 0;
			else
				vol = MUI_data.GetFloat(eSlider.soundVolume);
		
			// Enable player
			if (vol > 0.1f && !audios.isPlaying)
				audios.Play();
			else if (vol < 0.1f && audios.isPlaying)
				audios.Stop();
					
			// A slider value of 0.8 with volumeMul 0.5 sets the volume to 0.4.
			if (audios.volume != vol*volumeMul)
				audios.volume = vol*volumeMul;
					
			yield return new WaitForSeconds(1);
		}
	}
}
