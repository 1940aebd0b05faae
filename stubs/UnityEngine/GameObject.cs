// Engine stand-in (not Unity): GameObject, a named holder of components in the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal Transform tf;
		[NonSerialized] internal readonly List<Component> comps = new List<Component>();
		[NonSerialized] internal bool selfActive = true;
		[NonSerialized] internal bool isAsset;      // a Resources prefab template: never in the scene
		[NonSerialized] internal bool dontDestroy;  // set on a root by DontDestroyOnLoad
		[NonSerialized] string tagName = "Untagged";
		[NonSerialized] int layerNum;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			tf = new Transform();
			tf.go = this;
			comps.Add(tf);
			EngineHost.objects.Add(this);
		}

		public Transform transform { get { return tf; } }
		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return tagName; }
			// Any non-empty string becomes the tag in this stub, and null or empty resets it to
			// "Untagged". Unity instead throws for a tag that is not defined in the project's tag
			// list.
			set { tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public int layer
		{
			get { return layerNum; }
			// Any int is stored as the layer in this stub. Unity accepts only layers 0 to 31 and
			// logs an error for other values.
			set { layerNum = value; }
		}

		// ---- activity ----
		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset || !selfActive) return false;
				var p = tf.parentT;
				return p == null || p.go.activeInHierarchy;
			}
		}

		[Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (destroyed || selfActive == value) return;
			selfActive = value;
			Lifecycle.Sync(this);
		}

		// ---- components ----
		public Component AddComponent(Type componentType)
		{
			if (destroyed) return null;
			var c = Lifecycle.Attach(this, componentType);
			if (c != null) Lifecycle.SyncOne(this);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component FindComp(Type type)
		{
			foreach (var c in comps)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		internal Component FindComp(string typeName)
		{
			foreach (var c in comps)
				if (!c.destroyed && (c.GetType().Name == typeName || c.GetType().FullName == typeName)) return c;
			return null;
		}

		public Component GetComponent(Type type) { return FindComp(type); }
		public Component GetComponent(string type) { return FindComp(type); }
		public T GetComponent<T>() { return (T)(object)FindComp(typeof(T)); }

		public Component[] GetComponents(Type type)
		{
			var list = new List<Component>();
			foreach (var c in comps)
				if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in comps)
				if (!c.destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			var c = FindComp(type);
			if (c != null) return c;
			foreach (var child in tf.children)
			{
				c = child.go.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			Collect(type, includeInactive, list);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<Component>();
			Collect(typeof(T), includeInactive, list);
			var arr = new T[list.Count];
			for (int i = 0; i < arr.Length; i++) arr[i] = (T)(object)list[i];
			return arr;
		}

		void Collect(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in comps)
				if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			foreach (var child in tf.children) child.go.Collect(type, includeInactive, list);
		}

		public Component GetComponentInParent(Type type)
		{
			for (var t = tf; t != null; t = t.parentT)
			{
				if (!t.go.activeInHierarchy) continue;
				var c = t.go.FindComp(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		// ---- legacy shortcuts (Unity 4) ----
		public Renderer renderer { get { return (Renderer)FindComp(typeof(Renderer)); } }
		public AudioSource audio { get { return (AudioSource)FindComp(typeof(AudioSource)); } }
		public Animation animation { get { return (Animation)FindComp(typeof(Animation)); } }
		public ParticleSystem particleSystem { get { return (ParticleSystem)FindComp(typeof(ParticleSystem)); } }

		// ---- messages ----
		public void SendMessage(string methodName) { Messages.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Messages.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Messages.SendMessage(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.SendMessage(this, methodName, value, true, options); }

		public void BroadcastMessage(string methodName) { Messages.Broadcast(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { Messages.Broadcast(this, methodName, parameter, true, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Messages.Broadcast(this, methodName, null, false, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Messages.Broadcast(this, methodName, parameter, true, options); }

		public void SendMessageUpwards(string methodName) { Messages.Upwards(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { Messages.Upwards(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Messages.Upwards(this, methodName, null, false, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Messages.Upwards(this, methodName, value, true, options); }

		// ---- find ----
		// Active objects only; "a/b" is a path from a root ("/a/b" too).
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (var go in EngineHost.AllObjects())
				{
					if (go.tf.parentT != null || go.name != rootName || !go.activeInHierarchy) continue;
					if (slash < 0) return go;
					var t = go.tf.Find(path.Substring(slash + 1));
					if (t != null && t.go.activeInHierarchy) return t.go;
				}
				return null;
			}
			foreach (var go in EngineHost.AllObjects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			var all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (var go in EngineHost.AllObjects())
				if (go.tagName == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
