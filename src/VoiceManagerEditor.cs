/*
 * Empty MonoBehaviour with no fields; only an empty Main method.
 */
using System;
using UnityEngine;

[Serializable]
public class VoiceManagerEditor : MonoBehaviour
{
	public virtual void Main()
	{
	}
}
