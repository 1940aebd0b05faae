// Engine stand-in (not Unity): rendering data holders, nothing is drawn. Renderer, MeshRenderer, Material
// (named colours, floats, textures, offsets), Shader and its globals, Texture, Texture2D (pixels kept in
// memory, clear until set; a blank placeholder's are all clear), RenderTexture, Mesh, MeshFilter, TextMesh,
// Light, RenderSettings, Gizmos.
// Renderer.material gives this renderer its own copy of the shared material on first use, as in Unity;
// a renderer given no material has a blank one.
// The bounds of a TextMesh's renderer are estimated from its text: a line is 1.3 * characterSize high
// (a font of size 13), a character 0.6 of that wide, scaled by the object's scale.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds rendering state without drawing anything. Materials keep named properties in a
	/// dictionary, a renderer copies a shared material into its own on first material access, and
	/// textures and meshes keep their data in arrays.
	/// </summary>
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public class Shader : Object
	{
		/// <summary>
		/// Globals are only stored here and nothing reads them, whereas Unity feeds them to every
		/// shader.
		/// </summary>
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		public static void SetGlobalFloat(string propertyName, float value) { globals[propertyName] = value; }
		public static void SetGlobalColor(string propertyName, Color value) { globals[propertyName] = value; }
		public static void SetGlobalTexture(string propertyName, Texture tex) { globals[propertyName] = tex; }
	}

	public class Material : Object
	{
		[SerializeField] internal Dictionary<string, object> props = new Dictionary<string, object>();

		internal Material(Material source)
		{
			props = new Dictionary<string, object>(source.props);
			name = source.name;
		}

		internal Material() { }

		T Get<T>(string n, T d) { object v; return props.TryGetValue(n, out v) && v is T t ? t : d; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string propertyName, Color value) { props[propertyName] = value; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public void SetTexture(string propertyName, Texture value) { props[propertyName] = value; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { props[propertyName + "_ST.offset"] = offset; }
	}

	public class Renderer : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		[SerializeField] internal Material[] mats = new Material[0];
		[NonSerialized] internal readonly List<Material> owned = new List<Material>();

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		// A renderer given no material has a blank one (the missing art's placeholder).
		Material Shared(int i)
		{
			if (mats.Length == 0) mats = new Material[1];
			if (mats[i] == null) mats[i] = new Material { name = "Default-Material" };
			return mats[i];
		}

		// The renderer's own copy of a shared material, made on first use.
		Material Own(int i)
		{
			var m = Shared(i);
			if (owned.Contains(m)) return m;
			var copy = new Material(m) { name = m.name + " (Instance)" };
			owned.Add(copy);
			mats[i] = copy;
			return copy;
		}

		public Material sharedMaterial
		{
			get { return Shared(0); }
			set
			{
				if (mats.Length == 0) mats = new Material[1];
				mats[0] = value;
			}
		}

		public Material material
		{
			get { return Own(0); }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < Math.Max(1, mats.Length); i++) Own(i);
				return (Material[])mats.Clone();
			}
			set { mats = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		public Bounds bounds
		{
			get
			{
				var t = transform;
				var tm = GetComponent<TextMesh>();
				if (tm != null)
				{
					var s = tm.Size();
					var ls = t.lossyScale;
					return new Bounds(t.position, new Vector3(s.x * Math.Abs(ls.x), s.y * Math.Abs(ls.y), 0f));
				}
				var mf = GetComponent<MeshFilter>();
				if (mf != null && mf.sharedMesh != null)
				{
					var lb = mf.sharedMesh.bounds;
					Vector3 lo = lb.min, hi = lb.max;
					var b = new Bounds(t.TransformPoint(lo), Vector3.zero);
					for (int i = 1; i < 8; i++)
						b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
					return b;
				}
				return new Bounds(t.position, Vector3.zero);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Texture : Object
	{
		[SerializeField] internal int w = 1, h = 1;
		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	// Pixels start clear; coordinates outside the texture repeat (Unity's default wrap mode).
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) { w = width; h = height; }
		internal Texture2D() { }

		int Index(int x, int y)
		{
			x %= w; y %= h;
			return (y < 0 ? y + h : y) * w + (x < 0 ? x + w : x);
		}

		public Color GetPixel(int x, int y) { return pixels == null || w <= 0 || h <= 0 ? Color.clear : pixels[Index(x, y)]; }

		public void SetPixel(int x, int y, Color color)
		{
			if (w <= 0 || h <= 0) return;
			if (pixels == null) pixels = new Color[w * h];
			pixels[Index(x, y)] = color;
		}

		/// <summary>
		/// Does nothing, while Unity uploads the set pixels to the GPU here; in this stub GetPixel
		/// already sees SetPixel's changes without it.
		/// </summary>
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { w = width; h = height; }
		/// <summary>
		/// Frees nothing, unlike Unity, which releases the texture's GPU memory.
		/// </summary>
		public void Release() { }
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Vector4[] tans = new Vector4[0];
		int[] tris = new int[0];

		public Bounds bounds { get; set; }

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])tans.Clone(); } set { tans = (Vector4[])(value ?? new Vector4[0]).Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])(value ?? new int[0]).Clone(); } }
		public int vertexCount { get { return verts.Length; } }

		public void Clear()
		{
			verts = new Vector3[0];
			norms = new Vector3[0];
			uvs = new Vector2[0];
			tans = new Vector4[0];
			tris = new int[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts) b.Encapsulate(v);
			bounds = b;
		}

		// Each vertex gets the normalized sum of the normals of the triangles it is in.
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				int a = tris[i], b = tris[i + 1], c = tris[i + 2];
				var f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
				n[a] += f;
				n[b] += f;
				n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get
			{
				// Hands back the shared mesh itself, creating one if absent, whereas Unity gives
				// the filter its own copy of the shared mesh on first access; here, edits made
				// through it reach every filter that shares that mesh.
				if (sharedMesh == null) sharedMesh = new Mesh();
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public TextAlignment alignment = TextAlignment.Left;
		public FontStyle fontStyle = FontStyle.Normal;
		public float characterSize = 1f;

		internal Vector2 Size()
		{
			if (string.IsNullOrEmpty(text)) return Vector2.zero;
			var lines = text.Replace("\r", "").Split('\n');
			int longest = 0;
			foreach (var l in lines) longest = Math.Max(longest, l.Length);
			float lineH = 1.3f * characterSize;
			return new Vector2(longest * lineH * 0.6f, lineH * lines.Length);
		}
	}

	public sealed class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
