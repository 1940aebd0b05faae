// Engine stand-in (not Unity): sound, animation and particle data holders; nothing is heard or shown.
// AudioSource.isPlaying is true from Play for the clip's length (a blank clip is 0 s long), or until Stop
// when looping. Animation states are made on demand, 1 s long; IsPlaying is true from Play for that length
// (over speed), or until Stop for Loop, PingPong and ClampForever. CrossFade plays without blending.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		[NonSerialized] bool playing;
		[NonSerialized] float since;

		public bool isPlaying
		{
			get
			{
				if (!playing) return false;
				if (loop) return true;
				return clip != null && time < clip.length;
			}
		}

		public float time
		{
			get { return playing ? (Time.time - since) * Math.Abs(pitch) : 0f; }
			set { since = Time.time - value / Math.Max(Math.Abs(pitch), 1e-4f); }
		}

		public void Play()
		{
			playing = true;
			since = Time.time;
		}

		public void Stop() { playing = false; }
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public sealed class AnimationState
	{
		internal bool playing;
		float baseTime, since;

		public float length { get { return 1f; } }
		public float speed = 1f;
		public WrapMode wrapMode = WrapMode.Default;

		public float time
		{
			get { return playing ? baseTime + (Time.time - since) * speed : baseTime; }
			set { baseTime = value; since = Time.time; }
		}

		internal bool Running
		{
			get
			{
				if (!playing) return false;
				if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever) return true;
				float t = time;
				return speed >= 0 ? t < length : t > 0;
			}
		}
	}

	public sealed class Animation : Behaviour
	{
		[NonSerialized] readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!states.TryGetValue(name, out s))
				{
					s = new AnimationState();
					states[name] = s;
				}
				return s;
			}
		}

		// Other states stop; a state already playing is not rewound.
		public bool Play(string animation)
		{
			var s = this[animation];
			foreach (var o in states.Values)
				if (o != s) o.playing = false;
			if (!s.playing)
			{
				s.time = 0f;
				s.playing = true;
			}
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public bool IsPlaying(string name)
		{
			AnimationState s;
			return states.TryGetValue(name, out s) && s.Running;
		}
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
		public void Stop() { }
		public void Clear() { }
		public void Simulate(float t) { }
	}
}
