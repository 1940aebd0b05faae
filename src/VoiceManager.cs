/*
 * Plays unit voice lines and single UI clips through one persistent manager created lazily from a
 * prefab. Play filters each request several ways before choosing a clip. It checks the unit's
 * party, the sound slider and per-party tables indexed by eVO. It finds the VoicePack whose ID
 * equals the unit's voiceProfileNum. It applies a shared cooldown for each voice category. It then
 * plays a random clip on the first idle AudioSource from audioUnit, placed at the unit.
 * PlayDelayed routes through a coroutine on the manager.
 */
using System;
using UnityEngine;

[Serializable]
public class VoiceProfile
{
	public AudioClip[] select;
	public AudioClip[] move;
	public AudioClip[] dead;
	public AudioClip[] hit;
	public AudioClip[] hitBack;
	public AudioClip[] hitWeak;
	public AudioClip[] attack;
}

[Serializable]
public class VoiceManager : MonoBehaviour
{
	[NonSerialized]
	public static VoiceManager instance;
	public float selectDelaySec = 1f;
	public float moveDelaySec = 5f;
	public float hitDelaySec = 5f;
	public float attackDelaySec = 5f;
	/// <summary>
	/// Cooldown end times start at -1, so the first request of each kind passes the Time.time
	/// check.
	/// </summary>
	private float selectTime = -1f;
	private float moveTime = -1f;
	private float hitTime = -1f;
	private float attackTime = -1f;
	public AudioSource[] audioUnit;
	private VoicePack[] pack;
	[NonSerialized]
	private static bool destroyed;
	[NonSerialized]
	public static bool[] playHero = new bool[] { true, true, true, true, true, true, true, false };
	[NonSerialized]
	public static bool[] playPlayer = new bool[] { true, true, false, false, false, true, true, false };
	[NonSerialized]
	public static bool[] playFriend = new bool[] { true, true, false, false, false, true, true, false };
	[NonSerialized]
	public static bool[] playEnemy = new bool[] { true, true, false, false, true, false, false, true };

	public virtual void OnDestroy()
	{
	}
	
	public static bool IsDestroyed()
	{
		return destroyed;
	}

	public static void Init()
	{
		if (instance)
			return;
	
		if (IsDestroyed())
			Debug.LogError("VoiceManager.Init called after destroyed");
		else
		{
			GameObject prefab = Resources.Load("_PARAMETERS/VoiceManager") as GameObject;
			VoiceManager voiceManagerComponent = (VoiceManager)((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent(typeof(VoiceManager));
			DontDestroyOnLoad(voiceManagerComponent);
			instance = voiceManagerComponent;
			instance.InitLocal();
		}
	}

	private void InitLocal()
	{
		int cnt = 0;
		// Only direct children are searched for VoicePack, not deeper descendants.
		foreach (Transform childTran in transform)
			if ((VoicePack)childTran.GetComponent(typeof(VoicePack)))
				cnt++;

		if (cnt == 0)
			Debug.LogError("Missing VoicePack  children in VoiceManager object");

		pack = new VoicePack[cnt];
		cnt = 0;
		foreach (Transform childTran in transform)
			if ((VoicePack)childTran.GetComponent(typeof(VoicePack)))
			{
				pack[cnt] = (VoicePack)childTran.GetComponent(typeof(VoicePack));
				cnt++;
			}
	}

	public virtual void GenerateObjects()
	{
	}

	/// <summary>
	/// Returns the first source in audioUnit that is not playing. It returns null when every source
	/// is busy, and Play then drops the voice line.
	/// </summary>
	public virtual AudioSource GetFreeSource()
	{
		AudioSource audioSource;
		int i = 0;
		AudioSource[] sources = audioUnit;
		for (int count = sources.Length; i < count; i++)
		{
			audioSource = sources[i];
			if (!audioSource.isPlaying)
			{
				return audioSource;
			}
		}

		return null;
	}

	/// <summary>
	/// Uses the manager's own AudioSource, so a new clip replaces whatever that source was playing.
	/// A sound slider below 0.1 mutes it.
	/// </summary>
	public static void PlayClip(AudioClip clip)
	{
		if (MUI_data.GetFloat(eSlider.Sound) < 0.1f)
			return;

		if (!instance)
			Init();

		instance.audio.clip = clip;
		instance.audio.volume = MUI_data.GetFloat(eSlider.Sound);
		instance.audio.Play();
	}

	public static void PlayDelayed(Unit u, eVO type, float delay)
	{
		if (!instance)
			Init();

		instance.PlayDelayedI(u, type, delay);
	}

	private void PlayDelayedI(Unit u, eVO type, float delay)
	{
		StartCoroutine(PlayDelayedC(u, type, delay));
	}

	/// <summary>
	/// Runs on the manager, so the delayed Play does not depend on the caller staying enabled.
	/// </summary>
	private System.Collections.IEnumerator PlayDelayedC(Unit u, eVO type, float delay)
	{
		yield return new WaitForSeconds(delay);
		Play(u, type);
	}

	public static void Play(Unit u, eVO type)
	{
		// Units outside the local player's party never play attack or move lines.
		if (u && !Party.IsLocalPlayerParty(u))
			if (type == eVO.attack || type == eVO.move)
				return;

		if (MUI_data.GetFloat(eSlider.Sound) < 0.1f)
			return;

		if (!instance)
			Init();

		bool play = false;
		eParty party = Party.GetNetPlayerPartyForUI(u.party);
		if (party == eParty.player)
		{
			if (u.hero)
				play = playHero[(int)type];
			else
				play = playPlayer[(int)type];
		}
		else if (party == eParty.friend)
			play = playFriend[(int)type];
		else if (party == eParty.enemy)
			play = playEnemy[(int)type];

		if (!play)
			return;

		int voiceProfileNum = u.voiceProfileNum;
		int index = -1;
		// The first pack whose ID equals the unit's voiceProfileNum is used. With no match,
		// nothing plays.
		for (int i = 0; i < instance.pack.Length; i++)
			if (instance.pack[i].ID == voiceProfileNum)
			{
				index = i;
				break;
			}

		if (index < 0)
			return;

		// Each category has one cooldown shared by all units. For example, with attackDelaySec 5,
		// an attack line at Time.time 10 blocks further attack lines until 15. The cooldown is set
		// before the free-source and clip checks, so a request that then finds nothing to play
		// still starts it.
		if (type == eVO.attack)
		{
			if (instance.attackTime > Time.time)
				return;
			
			instance.attackTime = Time.time + instance.attackDelaySec;
		}

		if (type == eVO.select || type == eVO.selectEnemy)
		{
			if (instance.selectTime > Time.time)
				return;
			
			instance.selectTime = Time.time + instance.selectDelaySec;
		}

		if (type == eVO.move)
		{
			if (instance.moveTime > Time.time)
				return;

			instance.moveTime = Time.time + instance.moveDelaySec;
		}

		// hit, hitWeak and hitBack share one cooldown.
		if (type == eVO.hit || type == eVO.hitWeak || type == eVO.hitBack)
		{
			if (instance.hitTime > Time.time)
				return;

			instance.hitTime = Time.time + instance.hitDelaySec;
		}

		AudioSource audioSource = instance.GetFreeSource();
		if (!audioSource)
			return;
	
		AudioClip[] clips = null;
		if (type == eVO.dead)
			clips = instance.pack[index].dead;
		else if (type == eVO.hit)
			clips = instance.pack[index].hit;
		else if (type == eVO.hitBack)
		{
			// hitBack and hitWeak fall back to the pack's hit clips when their own array is null
			// or empty.
			clips = instance.pack[index].hitBack;
			if (clips == null || clips.Length == 0)
				clips = instance.pack[index].hit;
		}
		else if (type == eVO.hitWeak)
		{
			clips = instance.pack[index].hitWeak;
			if (clips == null || clips.Length == 0)
				clips = instance.pack[index].hit;
		}
		else if (type == eVO.select)
			clips = instance.pack[index].select;
		else if (type == eVO.selectEnemy)
			clips = instance.pack[index].selectEnemy;
		else if (type == eVO.attack)
			clips = instance.pack[index].attack;
		else if (type == eVO.move)
			clips = instance.pack[index].move;

		if (clips == null || clips.Length < 1)
			return;

		// The integer Random.Range excludes its upper bound, so any clip index from 0 to Length-1
		// can be chosen.
		audioSource.clip = clips[UnityEngine.Random.Range(0, clips.Length)];
		audioSource.transform.position = u.transform.position;
		audioSource.volume = MUI_data.GetFloat(eSlider.Sound);
		audioSource.Play();
	}

	public virtual void Main()
	{
	}
}
