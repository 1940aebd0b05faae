using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the sound effects (eSoundFX) at the sound effects volume (eSlider.SFX; at 0.1 or lower
/// nothing plays). Each sound gets its own AudioSource on a new object: a one-shot sound stays
/// where it began and goes when its clip ends, a looped one follows its object until it is
/// stopped or faded out. The clip of a sound is Resources "Sounds/" and the eSoundFX name.
/// </summary>
[System.Serializable]
public class SoundManager : MonoBehaviour
{
	[System.NonSerialized]
	private static SoundManager instance;

	static SoundManager Instance()
	{
		if (!instance)
		{
			GameObject go = new GameObject("SoundManager");
			DontDestroyOnLoad(go);
			instance = (SoundManager)go.AddComponent(typeof(SoundManager));
		}
		return instance;
	}

	static AudioSource NewSource(eSoundFX fx, Vector3 pos, Transform parent, bool loop)
	{
		float volume = MUI_data.GetFloat(eSlider.SFX);
		if (fx == eSoundFX.none || volume <= 0.1f)
			return null;

		GameObject go = new GameObject("Sound_" + fx);
		go.transform.position = pos;
		if (parent)
			go.transform.parent = parent;
		AudioSource source = (AudioSource)go.AddComponent(typeof(AudioSource));
		source.clip = Resources.Load("Sounds/" + fx) as AudioClip;
		source.volume = volume;
		source.loop = loop;
		source.Play();
		if (!loop)
			Destroy(go, source.clip ? source.clip.length : 0);
		return source;
	}

	public static AudioSource Play(eSoundFX fx, GameObject go)
	{
		return NewSource(fx, go.transform.position, null, false);
	}

	public static AudioSource Play(eSoundFX fx, Vector3 pos)
	{
		return NewSource(fx, pos, null, false);
	}

	public static AudioSource PlayLooped(eSoundFX fx, GameObject go)
	{
		return NewSource(fx, go.transform.position, go.transform, true);
	}

	public static void FadeOut(AudioSource source, float time)
	{
		FadeOutDelayed(source, time, 0);
	}

	public static void FadeOutDelayed(AudioSource source, float time, float delay)
	{
		if (source)
			Instance().StartCoroutine(Instance().FadeOutNow(source, time, delay));
	}

	/// <summary>
	/// After the delay the volume falls to 0 over time seconds; then the sound stops and its object
	/// goes.
	/// </summary>
	public virtual IEnumerator FadeOutNow(AudioSource source, float time, float delay)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		float start = Time.time;
		float volume = source ? source.volume : 0;
		while (source && Time.time - start < time)
		{
			source.volume = volume * (1 - (Time.time - start) / time);
			yield return null;
		}
		if (source)
		{
			source.Stop();
			Destroy(source.gameObject);
		}
	}
}
