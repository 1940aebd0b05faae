// Engine stand-in (not Unity): attaching and destroying components, Awake/OnEnable/OnDisable/OnDestroy,
// and the reflection that finds script messages (any access level, declared in the class or a base class)
// and SendMessage/BroadcastMessage/SendMessageUpwards.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		internal static Component Attach(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if (type == typeof(Transform)) return go.tf;
			// Only the first type of each RequireComponent attribute is added here; Unity also
			// adds the second and third types an attribute can name.
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.m_Type0 != null && go.FindComp(r.m_Type0) == null) Attach(go, r.m_Type0);
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (Exception e) { EngineHost.LogException(e); return null; }
			c.go = go;
			go.comps.Add(c);
			return c;
		}

		// Brings the scripts of go and its children in line with their activity: Awake on first activity,
		// OnEnable/OnDisable as enabled-and-active changes; coroutines and Invokes stop when inactive.
		internal static void Sync(GameObject go)
		{
			SyncOne(go);
			foreach (var child in go.tf.children.ToArray())
				if (!child.go.destroyed) Sync(child.go);
		}

		internal static void SyncOne(GameObject go)
		{
			if (go.isAsset || EngineHost.Deferring(go)) return;
			foreach (var c in go.comps.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || mb.go != go) continue;
				if (go.activeInHierarchy && !mb.awoken)
				{
					mb.awoken = true;
					Messages.Send(mb, "Awake");
				}
				bool on = go.activeInHierarchy && mb.m_Enabled && !mb.destroyed;
				if (on && !mb.onEnabled)
				{
					mb.onEnabled = true;
					Messages.Send(mb, "OnEnable");
				}
				else if (!on && mb.onEnabled)
				{
					mb.onEnabled = false;
					Messages.Send(mb, "OnDisable");
				}
				if (!go.activeInHierarchy) StopAll(mb);
			}
		}

		static void StopAll(MonoBehaviour mb)
		{
			Coroutines.Stop(mb, c => true);
			Invoker.Cancel(mb, null);
		}

		static void Hierarchy(Transform t, List<GameObject> list)
		{
			list.Add(t.go);
			foreach (var child in t.children) Hierarchy(child, list);
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.destroyed) return;
			var all = new List<GameObject>();
			Hierarchy(go.tf, all);
			foreach (var g in all)
				foreach (var c in g.comps.ToArray())
					if (c is MonoBehaviour mb && mb.onEnabled)
					{
						mb.onEnabled = false;
						Messages.Send(mb, "OnDisable");
					}
			foreach (var g in all)
				foreach (var c in g.comps.ToArray())
					if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
			foreach (var g in all)
			{
				foreach (var c in g.comps)
				{
					if (c is MonoBehaviour mb) StopAll(mb);
					c.destroyed = true;
				}
				g.destroyed = true;
				EngineHost.Forget(g);
			}
			var p = go.tf.parentT;
			if (p != null) p.children.Remove(go.tf);
		}

		internal static void DestroyComponent(Component c)
		{
			// A Transform is skipped here without any message, whereas Unity logs an error when
			// asked to destroy a Transform component and points to destroying the GameObject
			// instead.
			if (c.destroyed || c is Transform) return;
			if (c is MonoBehaviour mb)
			{
				if (mb.onEnabled)
				{
					mb.onEnabled = false;
					Messages.Send(mb, "OnDisable");
				}
				if (mb.awoken) Messages.Send(mb, "OnDestroy");
				StopAll(mb);
			}
			c.destroyed = true;
			if (c.go != null) c.go.comps.Remove(c);
		}
	}

	internal static class Messages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static bool loadedReferences;

		// A method of the script's class or its base classes (not the engine's own), with argc parameters.
		internal static MethodInfo Find(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			MethodInfo found;
			if (cache.TryGetValue(key, out found)) return found;
			for (var t = type; t != null && t.Assembly != typeof(MonoBehaviour).Assembly && found == null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == name && !m.IsAbstract && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc)
					{
						found = m;
						break;
					}
			cache[key] = found;
			return found;
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try { return m.Invoke(mb, args); }
			catch (Exception e) { EngineHost.LogException(e); return null; }
		}

		// Life cycle messages: calls the method if the script has it.
		internal static object Send(MonoBehaviour mb, string name, params object[] args)
		{
			var m = Find(mb.GetType(), name, args.Length);
			return m == null ? null : Call(mb, m, args.Length == 0 ? null : args);
		}

		// One object's scripts (disabled ones too); a 0-parameter method takes the message with the value ignored.
		static bool Deliver(GameObject go, string name, object value, bool hasValue)
		{
			bool received = false;
			if (!go.activeInHierarchy) return false;
			foreach (var c in go.comps.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				var m = Find(mb.GetType(), name, hasValue ? 1 : 0) ?? Find(mb.GetType(), name, hasValue ? 0 : 1);
				if (m == null) continue;
				received = true;
				object[] args = null;
				if (m.GetParameters().Length == 1)
				{
					var pt = m.GetParameters()[0].ParameterType;
					if (value == null ? pt.IsValueType : !pt.IsInstanceOfType(value))
					{
						Debug.LogError("Failed to call function " + name + " of class " + mb.GetType().Name
							+ (hasValue ? ": the parameter does not fit" : ": calling function " + name + " with no parameters but the function requires 1."));
						continue;
					}
					args = new object[] { value };
				}
				// Like Unity, a message method that returns an IEnumerator runs as a coroutine.
				var routine = Call(mb, m, args) as System.Collections.IEnumerator;
				if (routine != null) mb.StartCoroutine(routine);
			}
			return received;
		}

		internal static void SendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			if (!Deliver(go, name, value, hasValue) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Broadcast(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			if (!BroadcastTo(go, name, value, hasValue) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + name + " has no receiver!");
		}

		static bool BroadcastTo(GameObject go, string name, object value, bool hasValue)
		{
			bool received = Deliver(go, name, value, hasValue);
			foreach (var child in go.tf.children.ToArray())
				received |= BroadcastTo(child.go, name, value, hasValue);
			return received;
		}

		internal static void Upwards(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			for (var t = go.tf; t != null; t = t.parentT) received |= Deliver(t.go, name, value, hasValue);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessageUpwards " + name + " has no receiver!");
		}

		// A class by its name (global namespace first, then UnityEngine, then any), over the loaded assemblies.
		// The assemblies of the engine's own load context (a test may load a second copy of the game).
		static IEnumerable<System.Reflection.Assembly> Assemblies()
		{
			return System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Messages).Assembly).Assemblies;
		}

		internal static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found)) return found;
			foreach (var prefix in new[] { "", "UnityEngine." })
			{
				foreach (var asm in Assemblies())
				{
					found = asm.GetType(prefix + name, false);
					if (found != null) break;
				}
				if (found != null) break;
			}
			if (found == null && !loadedReferences)
			{
				// Assemblies load lazily: load what the program references (e.g. Game) and look again.
				loadedReferences = true;
				foreach (var asm in Assemblies())
					foreach (var r in asm.GetReferencedAssemblies())
						try { System.Reflection.Assembly.Load(r); } catch (Exception) { }
				return FindType(name);
			}
			if (found == null)
				foreach (var asm in Assemblies())
				{
					try
					{
						foreach (var t in asm.GetTypes())
							if (t.Name == name) { found = t; break; }
					}
					catch (ReflectionTypeLoadException) { }
					if (found != null) break;
				}
			if (found != null) types[name] = found;
			return found;
		}
	}
}
