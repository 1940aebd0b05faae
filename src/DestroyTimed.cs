/*
 * Schedules its object's destruction after time seconds and, when the SFX slider is above 0.1,
 * plays a sound on an attached AudioSource.
 */
using UnityEngine;

[System.Serializable]
public class DestroyTimed : MonoBehaviour {
	public float time = 2;
	public bool detach;
	public AudioClip[] clip;
	public void Start () {
		Destroy(gameObject, time);
		if (detach) transform.parent = null;
		if (MUI_data.GetFloat(eSlider.SFX)<=0.1f) return;
		var source = GetComponent(typeof(AudioSource)) as AudioSource;
		if (source) {
			// A random clip from the array replaces the source's clip; an empty array keeps the
			// existing clip.
			if (clip!=null && clip.Length>0) source.clip = clip[Random.Range(0, clip.Length)];
			source.volume = MUI_data.GetFloat(eSlider.SFX);
			source.Play();
		}
	}
}
