// Engine stand-in (not Unity): Resources.Load and TextAsset.
//
// Resources.Load(path) looks in the folder Resources/ beside the program (src/Resources/ is copied there):
//   <path>.json  a prefab (format below), loaded once per path into an inactive template object that is kept
//                out of the scene (no Awake; not found by Find/FindObjectsOfType); Instantiate it to use it.
//                Load(path, typeof(SomeComponent)) / Load<SomeComponent> gives that component of the root.
//   <path>.txt   a TextAsset (text; name = last part of the path).
// With no file, a blank placeholder, cached per path and type:
//   Load(path, type) / Load<T>: an empty object of that type (GameObject: an empty template; Material,
//     Texture/Texture2D, AudioClip, Mesh, ...: blank), named after the last part of the path; but null for a
//     TextAsset and for a component type (as Unity gives null for a missing asset).
//   Load(path) (no type): chosen by the start of the path, from how src/ uses the result:
//     Material:  Terrain/, COLOR_STYLE/, Rocks/Rock_, Digit_Materials/, Party/, UI_mission_marker
//     Texture2D: Heads/, FLAGS/
//     AudioClip: Sounds/
//     otherwise: GameObject.
//
// Prefab file format (JSON; every key optional):
//   { "name": "Root",                      default: the last part of the path
//     "active": true, "tag": "Untagged",
//     "layer": 0 or "ground",              a number or a layer name (see Physics.cs)
//     "position": [x,y,z], "rotation": [x,y,z] (Euler degrees) or [x,y,z,w], "scale": [x,y,z]   (local)
//     "components": [ { "type": "BoxCollider", "enabled": true, "fields": { "size": [1,1,1] } } ],
//     "children": [ { ...same shape... } ] }
//   "type" is a class name (global namespace, then UnityEngine., then any namespace). "fields" sets the
//   fields Unity would serialize (public or [SerializeField]), and for engine components their public
//   properties (TextMesh "text", Renderer "material"/"materials", Camera "orthographic", ...). Values:
//   numbers; strings; true/false; enums by name (or number); Vector2/3/4 as [x,y(,z(,w))]; Quaternion as
//   [x,y,z] Euler or [x,y,z,w]; Color as [r,g,b] or [r,g,b,a] (0..1); arrays and lists as JSON arrays;
//   [Serializable] classes as JSON objects of their fields; null. An engine object reference is a string:
//   "res:a/b" loads Resources a/b as the field's type; any other string is a path inside this prefab
//   ("" is the root, "Child/Grandchild" below it), giving that GameObject, its Transform, or its component
//   of the field's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(byte[] data) { this.data = data; }

		public string text { get { return Encoding.UTF8.GetString(data); } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static void Clear() { cache.Clear(); }

		static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, null); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			var type = systemTypeInstance;
			Object asset;
			if (!cache.TryGetValue(path, out asset) || !asset)
			{
				asset = null;
				string file = Path.Combine(Folder, path + ".json");
				if (File.Exists(file)) asset = Prefab.Build(file, Last(path));
				else if (File.Exists(Path.Combine(Folder, path + ".txt")))
					asset = new TextAsset(File.ReadAllBytes(Path.Combine(Folder, path + ".txt"))) { name = Last(path) };
				if (asset) cache[path] = asset;
			}
			if (asset)
			{
				if (type == null || type.IsInstanceOfType(asset)) return asset;
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
				return null;
			}
			return Placeholder(path, type ?? Untyped(path));
		}

		static string Last(string path)
		{
			int slash = path.LastIndexOf('/');
			return slash < 0 ? path : path.Substring(slash + 1);
		}

		static Type Untyped(string path)
		{
			foreach (var p in new[] { "Terrain/", "COLOR_STYLE/", "Rocks/Rock_", "Digit_Materials/", "Party/", "UI_mission_marker" })
				if (path.StartsWith(p, StringComparison.Ordinal)) return typeof(Material);
			if (path.StartsWith("Heads/", StringComparison.Ordinal) || path.StartsWith("FLAGS/", StringComparison.Ordinal)) return typeof(Texture2D);
			if (path.StartsWith("Sounds/", StringComparison.Ordinal)) return typeof(AudioClip);
			return typeof(GameObject);
		}

		static Object Placeholder(string path, Type type)
		{
			if (type == typeof(TextAsset) || typeof(Component).IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type)) return null;
			if (type == typeof(Object) || type == typeof(Texture)) type = type == typeof(Texture) ? typeof(Texture2D) : typeof(GameObject);
			string key = path + "|" + type.FullName;
			Object asset;
			if (cache.TryGetValue(key, out asset) && asset) return asset;
			if (type == typeof(GameObject)) asset = Prefab.Template(Last(path));
			else
			{
				try { asset = (Object)Activator.CreateInstance(type, true); }
				catch (MissingMethodException) { return null; }
				asset.name = Last(path);
			}
			cache[key] = asset;
			return asset;
		}
	}

	internal static class Prefab
	{
		internal static GameObject Template(string name)
		{
			var go = new GameObject(name);
			go.isAsset = true;
			EngineHost.Forget(go);
			return go;
		}

		internal static GameObject Build(string file, string defaultName)
		{
			using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				var pending = new List<KeyValuePair<Component, JsonElement>>();
				var root = Node(doc.RootElement, null, defaultName, pending);
				foreach (var p in pending) SetMembers(p.Key, p.Value, root);
				return root;
			}
		}

		static string Str(JsonElement e, string key, string d)
		{
			JsonElement v;
			return e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : d;
		}

		static GameObject Node(JsonElement e, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> pending)
		{
			var go = Template(Str(e, "name", defaultName));
			JsonElement v;
			if (e.TryGetProperty("active", out v)) go.selfActive = v.GetBoolean();
			go.tag = Str(e, "tag", "Untagged");
			if (e.TryGetProperty("layer", out v))
				go.layer = v.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(v.GetString()) : v.GetInt32();
			if (e.TryGetProperty("position", out v)) go.tf.lp = (Vector3)Value(v, typeof(Vector3), null);
			if (e.TryGetProperty("rotation", out v)) go.tf.lr = (Quaternion)Value(v, typeof(Quaternion), null);
			if (e.TryGetProperty("scale", out v)) go.tf.ls = (Vector3)Value(v, typeof(Vector3), null);
			if (parent != null)
			{
				go.tf.parentT = parent;
				parent.children.Add(go.tf);
			}
			if (e.TryGetProperty("components", out v))
				foreach (var c in v.EnumerateArray())
				{
					string typeName = Str(c, "type", "");
					var type = Messages.FindType(typeName);
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogError("Prefab " + go.name + ": unknown component type '" + typeName + "'");
						continue;
					}
					// An engine component already there (a Transform, or one added by RequireComponent) is reused.
					var comp = type.Assembly == typeof(Object).Assembly ? go.FindComp(type) : null;
					if (comp == null || comp.GetType() != type) comp = Lifecycle.Attach(go, type);
					if (comp == null) continue;
					JsonElement x;
					if (c.TryGetProperty("enabled", out x))
					{
						var en = type.GetProperty("enabled");
						if (en != null) en.SetValue(comp, x.GetBoolean());
					}
					if (c.TryGetProperty("fields", out x)) pending.Add(new KeyValuePair<Component, JsonElement>(comp, x));
				}
			if (e.TryGetProperty("children", out v))
				foreach (var child in v.EnumerateArray()) Node(child, go.tf, "GameObject", pending);
			return go;
		}

		static void SetMembers(object target, JsonElement fields, GameObject root)
		{
			var type = target.GetType();
			foreach (var p in fields.EnumerateObject())
			{
				FieldInfo field = null;
				foreach (var f in Clone.Fields(type))
					if (f.Name == p.Name) { field = f; break; }
				try
				{
					if (field != null) { field.SetValue(target, Value(p.Value, field.FieldType, root)); continue; }
					var prop = type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
					if (prop != null && prop.CanWrite && prop.DeclaringType.Assembly == typeof(Object).Assembly)
						prop.SetValue(target, Value(p.Value, prop.PropertyType, root));
					else Debug.LogError("Prefab: " + type.Name + " has no serialized field '" + p.Name + "'");
				}
				catch (Exception e) when (!(e is OutOfMemoryException))
				{
					Debug.LogError("Prefab: bad value for " + type.Name + "." + p.Name + ": " + e.Message);
				}
			}
		}

		static float F(JsonElement a, int i) { return a.GetArrayLength() > i ? a[i].GetSingle() : 0f; }

		static object Value(JsonElement v, Type t, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum)
				return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
			if (t == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
			if (t == typeof(Vector4)) return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
			if (t == typeof(Quaternion))
				return v.GetArrayLength() == 4 ? new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3)) : Quaternion.Euler(F(v, 0), F(v, 1), F(v, 2));
			if (t == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
			if (t.IsArray)
			{
				var et = t.GetElementType();
				var arr = Array.CreateInstance(et, v.GetArrayLength());
				int i = 0;
				foreach (var item in v.EnumerateArray()) arr.SetValue(Value(item, et, root), i++);
				return arr;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (var item in v.EnumerateArray()) list.Add(Value(item, t.GetGenericArguments()[0], root));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				string s = v.GetString();
				if (s.StartsWith("res:", StringComparison.Ordinal)) return Resources.Load(s.Substring(4), t);
				var found = s == "" || s == "." ? root.tf : root.tf.Find(s);
				if (found == null) throw new ArgumentException("no object '" + s + "' in the prefab");
				if (t == typeof(GameObject)) return found.go;
				return found.go.GetComponent(t);
			}
			var obj = Activator.CreateInstance(t, true);
			SetMembers(obj, v, root);
			return obj;
		}
	}
}
