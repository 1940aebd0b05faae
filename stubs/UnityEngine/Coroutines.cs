// Engine stand-in (not Unity): coroutines and Invoke, stepped by the player loop (see EngineHost.cs).
// A coroutine's first step runs inside StartCoroutine. It may yield null (next frame), WaitForSeconds (scaled
// time), WaitForEndOfFrame, a Coroutine (resumes when that one ends), an IEnumerator (runs as a nested
// coroutine), or a WWW (resumes when the request is done). Coroutines stop when their object is destroyed or
// deactivated (not when the script is only disabled).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal int steppedFrame = -1;
		internal object waitFor;     // null: next frame
		internal float resumeAt;
		internal Coroutine parent;   // a coroutine waiting for this one
		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static void Clear() { running.Clear(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner ? owner.name : "null") + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (var c in running.ToArray())
				if (c.owner == (object)owner && which(c)) c.done = true;
			running.RemoveAll(c => c.done);
		}

		static void Step(Coroutine c)
		{
			c.steppedFrame = Time.frameCount;
			c.waitFor = null;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e)
			{
				EngineHost.LogException(e);
				more = false;
			}
			if (c.done) return;   // stopped from inside itself
			if (!more)
			{
				Finish(c);
				return;
			}
			object y = c.routine.Current;
			if (y is WaitForSeconds w)
			{
				c.waitFor = w;
				c.resumeAt = Time.time + w.seconds;
			}
			else if (y is IEnumerator e)
			{
				var child = Start(c.owner, e, null);
				if (child != null && !child.done) { child.parent = c; c.waitFor = child; }
			}
			else if (y is Coroutine child)
			{
				if (!child.done) { child.parent = c; c.waitFor = child; }
			}
			else if (y is WaitForEndOfFrame || y is WWW) c.waitFor = y;
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			running.Remove(c);
			var p = c.parent;
			if (p != null && !p.done && p.waitFor == c && Alive(p)) Step(p);
		}

		static bool Alive(Coroutine c)
		{
			return c.owner && c.owner.gameObject.activeInHierarchy;
		}

		// endOfFrame false: the pass after Update; true: the WaitForEndOfFrame pass.
		internal static void Run(bool endOfFrame)
		{
			foreach (var c in running.ToArray())
			{
				if (c.done) continue;
				if (!Alive(c)) { c.done = true; continue; }
				var w = c.waitFor;
				bool ready;
				if (endOfFrame) ready = w is WaitForEndOfFrame;
				else if (w is WaitForEndOfFrame || c.steppedFrame == Time.frameCount) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= c.resumeAt;
				else if (w is Coroutine child) ready = child.done;
				else if (w is WWW www) ready = www.isDone;
				else ready = true;
				if (ready) Step(c);
			}
			running.RemoveAll(c => c.done);
		}
	}

	internal static class Invoker
	{
		class Call { public MonoBehaviour mb; public string name; public float at, rate; }
		static readonly List<Call> calls = new List<Call>();

		internal static void Clear() { calls.Clear(); }

		internal static void Add(MonoBehaviour mb, string name, float time, float rate)
		{
			if (Messages.Find(mb.GetType(), name, 0) == null)
			{
				Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			calls.Add(new Call { mb = mb, name = name, at = Time.time + time, rate = rate });
		}

		internal static void Cancel(MonoBehaviour mb, string name)
		{
			calls.RemoveAll(c => c.mb == (object)mb && (name == null || c.name == name));
		}

		internal static bool Has(MonoBehaviour mb, string name)
		{
			return calls.Exists(c => c.mb == (object)mb && (name == null || c.name == name));
		}

		internal static void Run()
		{
			foreach (var c in calls.ToArray())
			{
				if (!calls.Contains(c) || c.at > Time.time) continue;
				if (!c.mb) { calls.Remove(c); continue; }
				if (c.rate >= 0) c.at += Mathf.Max(c.rate, 0.0001f);
				else calls.Remove(c);
				Messages.Send(c.mb, c.name);
			}
		}
	}
}
