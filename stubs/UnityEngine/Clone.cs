// Engine stand-in (not Unity): Object.Instantiate. Copies a whole hierarchy and its components the way Unity
// serializes them: for scripts, public and [SerializeField] instance fields that are not [NonSerialized]
// (values, strings, enums, engine structs, [Serializable] classes copied deep, arrays and List<T> copied
// element by element); references to objects inside the copied hierarchy point at the copies, others are kept.
// Other fields keep what the new script's constructor gave them. Engine components copy all their data.
// The copy is named original + "(Clone)", put at the scene root, then gets Awake/OnEnable if active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Clone
	{
		internal static Object Copy(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original)
			{
				Debug.LogError("The Object you want to instantiate is null.");
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) return CopyAsset(original);

			var map = new Dictionary<Object, Object>();
			EngineHost.BeginDefer();
			GameObject copy;
			try
			{
				copy = CopyTree(srcGo.tf, null, map);
				copy.name = srcGo.name + "(Clone)";
				copy.tf.lp = position ?? srcGo.tf.position;
				copy.tf.lr = rotation ?? srcGo.tf.rotation;
				foreach (var pair in map)
					if (pair.Key is Component c && !(c is Transform))
						CopyFields(c, (Component)pair.Value, map);
			}
			finally { EngineHost.EndDefer(); }
			return original is Component oc ? map[oc] : copy;
		}

		static GameObject CopyTree(Transform src, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.go.name);
			g.selfActive = src.go.selfActive;
			g.tag = src.go.tag;
			g.layer = src.go.layer;
			g.tf.lp = src.lp;
			g.tf.lr = src.lr;
			g.tf.ls = src.ls;
			if (parent != null)
			{
				g.tf.parentT = parent;
				parent.children.Add(g.tf);
			}
			map[src.go] = g;
			map[src] = g.tf;
			foreach (var c in src.go.comps)
			{
				if (c is Transform || c.destroyed) continue;
				var nc = Lifecycle.Attach(g, c.GetType());
				if (nc != null) map[c] = nc;
			}
			EngineHost.Deferring(g);
			foreach (var child in src.children) CopyTree(child, g.tf, map);
			return g;
		}

		static Object CopyAsset(Object original)
		{
			Object copy;
			if (original is Material m) return new Material(m) { name = m.name + "(Clone)" };
			try { copy = (Object)Activator.CreateInstance(original.GetType(), true); }
			catch (MissingMethodException) { return original; }
			for (var t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Copyable(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(original), f.FieldType, null, 0));
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static bool EngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		internal static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (EngineType(f.DeclaringType)) return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (Serialized(f)) yield return f;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (var f in Fields(src.GetType()))
			{
				if (!Copyable(f.FieldType)) continue;
				f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, 0));
			}
		}

		// What Unity's serializer keeps: values, strings, engine objects, [Serializable] classes of the game,
		// arrays and List<T> of those. Dictionaries, delegates, interfaces and the like are not kept.
		internal static bool Copyable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
			if (t.IsValueType) return EngineType(t) || t.IsDefined(typeof(SerializableAttribute), false);
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || typeof(IEnumerable).IsAssignableFrom(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.Assembly.FullName.StartsWith("System") && t.Assembly != typeof(object).Assembly;
		}

		static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o)
			{
				Object mapped;
				if (map != null && map.TryGetValue(o, out mapped)) return mapped;
				return o;
			}
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
			if (depth > 10) return null;
			if (v is Array a)
			{
				var et = t.GetElementType();
				var na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1), i);
				return na;
			}
			if (v is IList list && t.IsGenericType)
			{
				var et = t.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var item in list) nl.Add(CopyValue(item, et, map, depth + 1));
				return nl;
			}
			if (t.IsValueType && EngineType(t)) return v;
			if (!Copyable(t)) return null;
			object copy;
			try { copy = Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return v; }
			foreach (var f in Fields(t))
				if (Copyable(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, map, depth + 1));
			return copy;
		}
	}
}
