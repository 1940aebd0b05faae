/*
 * One voice set: an ID that VoiceManager matches to a unit's voiceProfileNum, plus clip arrays per
 * voice event.
 */
using System;
using UnityEngine;

[Serializable]
public class VoicePack : MonoBehaviour
{
	public int ID;
	public AudioClip[] select;
	public AudioClip[] selectEnemy;
	public AudioClip[] move;
	public AudioClip[] dead;
	public AudioClip[] hit;
	public AudioClip[] hitBack;
	public AudioClip[] hitWeak;
	public AudioClip[] attack;

	public virtual void Main()
	{
	}
}
