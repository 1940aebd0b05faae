/*
 * Plays the next clip at the sound-volume setting each time the object is enabled. It skips when
 * there is no audio source or the volume is 0.1 or less.
 */
using UnityEngine;

[System.Serializable]
public class PlaySoundOnEnable : MonoBehaviour
{
	public AudioClip[] clip;
	
	private int index = 0;
	
	public virtual void OnEnable()
	{
		if (!audio)
			return;
			
		float vol = MUI_data.GetFloat(eSlider.soundVolume);
		if (vol <= 0.1f)
			return;
			
		audio.clip = clip[index];
		audio.volume = vol;
		audio.Play();
		// Integer Random.Range(1,2) always returns 1, so clips cycle in order.
		index = (index + Random.Range(1,2))%clip.Length;
	}
}
