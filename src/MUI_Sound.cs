using UnityEngine;

/// <summary>
/// The interface sounds: Play puts the clip of a sound on this object's AudioSource and plays it
/// at the sound volume setting. Made on first use when the scene has none.
/// </summary>
[System.Serializable]
public class MUI_Sound : MonoBehaviour
{
	public AudioClip[] sounds;		// one clip for each eSoundMUI value, in its order

	[System.NonSerialized]
	static MUI_Sound instance;

	public virtual void Awake()
	{
		instance = this;
	}

	public static void Play(eSoundMUI s)
	{
		if (!instance)
			new GameObject("MUI_Sound").AddComponent(typeof(MUI_Sound));
		AudioSource source = instance.GetComponent(typeof(AudioSource)) as AudioSource;
		if (!source)
			source = instance.gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
		if (instance.sounds != null && (int)s < instance.sounds.Length)
			source.clip = instance.sounds[(int)s];
		source.volume = MUI_data.GetFloat(eSlider.soundVolume);
		source.Play();
	}
}

public enum eSoundMUI
{
	Click1_Down,
	dialogue,
	Defeat
}
