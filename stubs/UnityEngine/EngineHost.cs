// Engine stand-in (not Unity): the host's side of the player loop. Not a Unity class.
//
// Fixed API:
//   frameTime, dataFolder, RegisterScene(name, build), Frame(), Frames(n), Wait(seconds), Reset(), log,
//   SetMousePosition(pos), SetMouseButton(button, down), PressKey(key), TypeText(text), AllObjects().
// Added for the host:
//   SetAxis(name, value)   Input.GetAxis(name) returns value for the next frame only (e.g. "Mouse ScrollWheel").
//   quitRequested          set by Application.Quit (after OnApplicationQuit was sent); the host then exits.
//   Shutdown()             sends OnApplicationQuit to every script and saves PlayerPrefs (host exit).
//   PrefsEntries()         the PlayerPrefs keys and values (the host's `prefs` command).
//   speedHack              game time per unit of real time (1): above 1, Time.time runs ahead of
//                          Time.realtimeSinceStartup as under a speed-hack tool (tests, the host's
//                          --speed-hack N); Reset sets 1.
//
// One frame: Time advances by frameTime; the input set since the last frame takes effect; Start for
// scripts not yet started; Update; due Invokes; coroutines (yield null, WaitForSeconds, WWW, finished
// nested coroutines); LateUpdate; due Destroy calls; a level load asked for during the frame;
// WaitForEndOfFrame coroutines; destroys asked for by those.
// While a WWW request is in flight, a frame waits up to frameTime of real time for it, so game time does not
// run far ahead of the network. Time.realtimeSinceStartup is the unscaled game clock (deterministic).
// Application.LoadLevel asked for during a frame happens at the end of that frame; asked for outside a frame
// (host, tests) it happens at once. The scene builder runs with Awake/OnEnable held back, like a scene being
// deserialized: the objects it makes get Awake and OnEnable after it returns (so the builder can set their
// inspector fields first), then OnLevelWasLoaded goes to every active script (not for the first scene
// loaded after the start or Reset, as in a player), then Start comes with the next frame.
// Exceptions thrown by scripts are caught per call and logged ("ERROR: Type: message" plus stack lines).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static float frameTime = 1f / 30f;
		public static float speedHack = 1f;
		public static Action<string> log = Console.WriteLine;
		public static bool quitRequested;

		static string folder;
		public static string dataFolder
		{
			get
			{
				if (folder == null)
					folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameHost");
				return folder;
			}
			set { folder = value; PlayerPrefs.Unload(); }
		}

		// ---- scenes ----
		internal static readonly List<string> sceneNames = new List<string>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static string pendingLevel;

		public static void RegisterScene(string name, Action build)
		{
			if (!builders.ContainsKey(name)) sceneNames.Add(name);
			builders[name] = build;
		}

		static bool loading;

		internal static void LoadLevel(string name)
		{
			if (inFrame || loading) { pendingLevel = name; return; }
			DoLoadLevel(name);
			while (pendingLevel != null)
			{
				name = pendingLevel;
				pendingLevel = null;
				DoLoadLevel(name);
			}
		}

		// A level asked for while this one loads (say from an Awake) loads after it.
		static void DoLoadLevel(string name)
		{
			loading = true;
			try { Load(name); }
			finally { loading = false; }
		}

		static void Load(string name)
		{
			// Every scene object goes, except DontDestroyOnLoad roots with their children.
			foreach (var go in new List<GameObject>(objects))
				if (!go.destroyed && go.tf.parentT == null && !go.dontDestroy) Object.DestroyNow(go);
			pendingDestroy.RemoveAll(p => !p.obj);
			bool first = Application.level == "";
			Application.level = name;
			Action build;
			if (!builders.TryGetValue(name, out build))
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			else
			{
				BeginDefer();
				try { build(); }
				catch (Exception e) { LogException(e); }
				finally { EndDefer(); }
			}
			if (first) return;   // as at a player's start, the first scene gets no OnLevelWasLoaded
			int index = sceneNames.IndexOf(name);
			foreach (var mb in Behaviours())
				if (mb.gameObject.activeInHierarchy) Messages.Send(mb, "OnLevelWasLoaded", index);
		}

		// ---- objects ----
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static int deferDepth;
		static readonly List<GameObject> deferred = new List<GameObject>();

		internal static void BeginDefer() { deferDepth++; }

		internal static void EndDefer()
		{
			if (--deferDepth > 0) return;
			var list = new List<GameObject>(deferred);
			deferred.Clear();
			foreach (var go in list)
				if (!go.destroyed) Lifecycle.SyncOne(go);
		}

		internal static bool Deferring(GameObject go)
		{
			if (deferDepth == 0) return false;
			if (!deferred.Contains(go)) deferred.Add(go);
			return true;
		}

		internal static void Forget(GameObject go) { deferred.Remove(go); objects.Remove(go); }

		public static IEnumerable<GameObject> AllObjects()
		{
			foreach (var go in objects.ToArray())
				if (!go.destroyed) yield return go;
		}

		internal static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in objects.ToArray())
			{
				if (go.destroyed) continue;
				foreach (var c in go.comps.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
			}
			return list;
		}

		// ---- destroy queue ----
		internal struct PendingDestroy { public Object obj; public float at; }
		internal static readonly List<PendingDestroy> pendingDestroy = new List<PendingDestroy>();

		static void RunDestroys()
		{
			for (int guard = 0; guard < 10; guard++)
			{
				var due = pendingDestroy.FindAll(p => p.at <= Time.time);
				if (due.Count == 0) return;
				pendingDestroy.RemoveAll(p => p.at <= Time.time);
				foreach (var p in due) Object.DestroyNow(p.obj);
			}
		}

		// ---- the loop ----
		static bool inFrame;

		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

		public static void Wait(float seconds)
		{
			float end = Time.unscaledTime + seconds - frameTime * 0.5f;
			while (Time.unscaledTime < end && !quitRequested) Frame();
		}

		public static void Frame()
		{
			if (inFrame) throw new InvalidOperationException("EngineHost.Frame called inside a frame");
			inFrame = true;
			try
			{
				Time.frameCount++;
				Time.unscaledDeltaTime = frameTime;
				Time.unscaledTime += frameTime;
				Time.deltaTime = frameTime * speedHack;
				Time.time += Time.deltaTime;
				Input.NextFrame();
				WWW.WaitForRequests(frameTime);

				foreach (var mb in Behaviours())
					if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
					{
						mb.started = true;
						object r = Messages.Send(mb, "Start");
						if (r is System.Collections.IEnumerator e) mb.StartCoroutine(e);
					}
				foreach (var mb in Behaviours())
					if (mb.started && mb.isActiveAndEnabled) Messages.Send(mb, "Update");
				Invoker.Run();
				Coroutines.Run(false);
				foreach (var mb in Behaviours())
					if (mb.started && mb.isActiveAndEnabled) Messages.Send(mb, "LateUpdate");
				RunDestroys();
				if (pendingLevel != null)
				{
					string name = pendingLevel;
					pendingLevel = null;
					DoLoadLevel(name);
				}
				Coroutines.Run(true);
				RunDestroys();
			}
			finally { inFrame = false; }
		}

		public static void Reset()
		{
			for (int pass = 0; pass < 3 && objects.Count > 0; pass++)
				foreach (var go in objects.ToArray())
					if (!go.destroyed && go.tf.parentT == null) Object.DestroyNow(go);
			objects.Clear();
			deferred.Clear();
			deferDepth = 0;
			pendingDestroy.Clear();
			pendingLevel = null;
			quitRequested = false;
			speedHack = 1f;
			Coroutines.Clear();
			Invoker.Clear();
			Resources.Clear();
			PlayerPrefs.Unload();
			Time.ResetClock();
			Input.Clear();
			Application.level = "";
			WWW.Clear();
		}

		public static IEnumerable<KeyValuePair<string, object>> PrefsEntries() { return PlayerPrefs.All(); }

		public static void Shutdown()
		{
			foreach (var mb in Behaviours()) Messages.Send(mb, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		// ---- input (takes effect with the next frame) ----
		public static void SetMousePosition(Vector3 screenPos) { Input.nextMouse = screenPos; }
		public static void SetMouseButton(int button, bool down) { Input.nextButtons[button] = down; }
		public static void PressKey(KeyCode key) { Input.nextKeys.Add(key); }
		public static void TypeText(string text) { Input.nextText += text; }
		public static void SetAxis(string name, float value) { Input.nextAxes[name] = value; }

		// ---- logging ----
		internal static void Log(string line) { (log ?? Console.WriteLine)(line); }

		internal static void LogException(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Log("ERROR: " + e.GetType().Name + ": " + e.Message);
			if (e.StackTrace == null) return;
			int n = 0;
			foreach (var line in e.StackTrace.Split('\n'))
			{
				if (line.Contains(" System.Reflection.") || line.Contains(" System.RuntimeMethodHandle")) continue;
				Log("  " + line.Trim());
				if (++n == 4) break;
			}
		}
	}
}
