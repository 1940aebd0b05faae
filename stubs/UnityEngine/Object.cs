// Engine stand-in (not Unity): UnityEngine.Object, the base of every engine object.
// A destroyed object compares equal to null and converts to false, like Unity's.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		[NonSerialized] internal int id = ++lastId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objName = "";

		public string name
		{
			get
			{
				if (this is Component c) return c.gameObject != null ? c.gameObject.name : objName;
				return objName;
			}
			set
			{
				if (this is Component c && c.gameObject != null) c.gameObject.name = value;
				else objName = value ?? "";
			}
		}

		public int GetInstanceID() { return id; }

		public override string ToString()
		{
			if (destroyed) return "null";
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return id; }

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			if (ReferenceEquals(x, y)) return true;
			if (ReferenceEquals(x, null)) return !Alive(y);
			if (ReferenceEquals(y, null)) return !Alive(x);
			return false;
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object o) { return Alive(o); }

		// ---- destroy ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!obj) return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			EngineHost.pendingDestroy.Add(new EngineHost.PendingDestroy { obj = obj, at = Time.time + Mathf.Max(0f, t) });
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!obj || obj is Transform) return;
			DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go) Lifecycle.DestroyGameObject(go);
			else if (obj is Component c) Lifecycle.DestroyComponent(c);
			else obj.destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (target is Component c) go = c.gameObject;
			if (!go) return;
			// For a child object, this stub marks its root as kept across loads. Unity instead
			// logs a warning that DontDestroyOnLoad only works for root GameObjects.
			go.transform.root.gameObject.dontDestroy = true;
		}

		// ---- instantiate (see Clone.cs) ----
		public static Object Instantiate(Object original)
		{
			return Clone.Copy(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone.Copy(original, position, rotation);
		}

		// ---- find ----
		public static Object FindObjectOfType(Type type)
		{
			var all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		// The array is made with the asked element type, so `as Chest[]` works as in Unity.
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in EngineHost.AllObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.comps)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			Type element = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
			var arr = (Object[])Array.CreateInstance(element, found.Count);
			for (int i = 0; i < arr.Length; i++) arr[i] = found[i];
			return arr;
		}
	}
}
