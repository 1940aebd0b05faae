using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a mission's cutscenes. The mission script picks one (Action PlayCutscene: its number in
/// cutscenes and the clip to play) and it plays when the next turn starts (Mission.Work); the
/// player can't end the turn while it plays.
/// </summary>
[System.Serializable]
public class CutsceneManager : MonoBehaviour
{
	[System.NonSerialized]
	public static CutsceneManager instance;

	public Animation[] cutscenes;

	private int cutscene = -1;
	private string clip;
	private bool playing;

	public virtual void Awake()
	{
		instance = this;
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public static bool HasInstance()
	{
		return instance;
	}

	public static bool IsPlaying()
	{
		return instance && instance.playing;
	}

	public virtual void SetCutscene(int id, string clipName)
	{
		cutscene = id;
		clip = clipName;
	}

	/// <summary>
	/// Plays the picked cutscene, if any, and waits for its clip to end.
	/// </summary>
	public virtual IEnumerator Play()
	{
		if (cutscene < 0 || playing)
			yield break;

		int id = cutscene;
		cutscene = -1;
		if (cutscenes == null || id >= cutscenes.Length || !cutscenes[id])
		{
			Debug.LogError("No cutscene " + id);
			yield break;
		}

		playing = true;
		Animation anim = cutscenes[id];
		anim.gameObject.SetActive(true);
		anim.Play(clip);
		yield return new WaitForSeconds(anim[clip].length);
		playing = false;
	}
}
