// Engine stand-in (not Unity): Camera, colliders, Physics raycasts and LayerMask.
// Camera: plain perspective/orthographic projection from the camera's transform and the screen size
// (or its targetTexture's size). Camera.main is the first enabled camera on an active object tagged
// "MainCamera", else the first enabled camera if none is tagged.
// Physics.Raycast/SphereCast test against the world bounds (the box/sphere/mesh bounds transformed by the
// object's transform, as an axis-aligned box) of enabled colliders on active objects; nearest hit wins;
// the layer mask and the maximum distance are honoured; a ray starting inside a collider does not hit it.
// Layers: Unity's built-in names, then the game's names at fixed numbers (9 stays unnamed: FightManager
// puts its render-texture hexes there by number):
//   0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI, 8 ground, 10 wall, 11 house, 12 hex, 13 unit,
//   14 MUI (the game's own UI layer, MUI_Input)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's cameras, colliders, raycasts and layer masks on plain data. Cameras project
	/// through their transform, colliders give world boxes that stay cached until any transform
	/// changes, and Physics scans every enabled collider for the nearest box hit.
	/// </summary>
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public int cullingMask = -1;
		public float depth;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;

		public int pixelWidth { get { return targetTexture ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture ? targetTexture.height : Screen.height; } }
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach (Camera c in Object.FindObjectsOfType(typeof(Camera)))
					if (c.enabled) list.Add(c);
				return list.ToArray();
			}
		}

		public static Camera main
		{
			get
			{
				var all = allCameras;
				foreach (var c in all)
					if (c.gameObject.tag == "MainCamera") return c;
				// When no enabled camera is tagged MainCamera, this returns the first enabled
				// camera, unlike Unity, which returns null.
				return all.Length > 0 ? all[0] : null;
			}
		}

		// Half sizes of the view at distance 1 (perspective) or of the view (orthographic).
		void Half(out float hx, out float hy)
		{
			hy = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			hx = hy * aspect;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hx, hy;
			Half(out hx, out hy);
			float sx = local.x, sy = local.y;
			if (!orthographic)
			{
				float z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
				sx /= z;
				sy /= z;
			}
			return new Vector3((sx / hx + 1f) * 0.5f * pixelWidth, (sy / hy + 1f) * 0.5f * pixelHeight, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var ray = ScreenPointToRay(position);
			if (orthographic) return ray.origin + ray.direction * (position.z - nearClipPlane);
			var local = Quaternion.Inverse(transform.rotation) * ray.direction;
			return transform.position + ray.direction * (position.z / local.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float hx, hy;
			Half(out hx, out hy);
			float nx = (position.x / pixelWidth * 2f - 1f) * hx, ny = (position.y / pixelHeight * 2f - 1f) * hy;
			var rot = transform.rotation;
			if (orthographic)
				return new Ray(transform.position + rot * new Vector3(nx, ny, nearClipPlane), rot * Vector3.forward);
			var dir = rot * new Vector3(nx, ny, 1f);
			return new Ray(transform.position + dir * nearClipPlane, dir);
		}
	}

	public class Collider : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

		[NonSerialized] Bounds cachedBounds, cachedLocal;
		[NonSerialized] int cachedVersion = -1;

		// The local bounds' corners through the transform, as an axis-aligned box.
		public Bounds bounds
		{
			get
			{
				var lb = LocalBounds();
				if (cachedVersion == Transform.version && lb.center == cachedLocal.center && lb.size == cachedLocal.size) return cachedBounds;
				Vector3 lo = lb.min, hi = lb.max;
				var b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
				cachedVersion = Transform.version;
				cachedLocal = lb;
				cachedBounds = b;
				return b;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBounds() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * radius * 2f); }
	}

	// With no mesh (the art is missing) it stands for a unit cube, the blank placeholder of its shape.
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		internal override Bounds LocalBounds()
		{
			var mesh = sharedMesh;
			if (mesh == null)
			{
				var mf = GetComponent<MeshFilter>();
				if (mf != null) mesh = mf.sharedMesh;
			}
			return mesh != null && mesh.vertexCount > 0 ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
		}
	}

	public struct RaycastHit
	{
		internal Collider col;
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return col; } }
		public Transform transform { get { return col != null ? col.transform : null; } }
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		static Vector3 Normal(Bounds b, Vector3 p)
		{
			var d = p - b.center;
			var e = b.extents;
			float bx = e.x > 0 ? Math.Abs(d.x) / e.x : 0, by = e.y > 0 ? Math.Abs(d.y) / e.y : 0, bz = e.z > 0 ? Math.Abs(d.z) / e.z : 0;
			if (bx >= by && bx >= bz) return new Vector3(Math.Sign(d.x), 0, 0);
			if (by >= bz) return new Vector3(0, Math.Sign(d.y), 0);
			return new Vector3(0, 0, Math.Sign(d.z));
		}

		static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			var ray = new Ray(origin, direction);
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				// Hits are tested against the collider's world axis-aligned box rather than its
				// true shape as in Unity, so a rotated box or a sphere is hit on its bounding
				// box's faces and can be hit where Unity's ray would miss.
				var b = c.bounds;
				// A sphere cast grows the box by the radius on every side and casts a line against
				// it, while Unity sweeps a real sphere against the shape, so corner hits and the
				// reported point differ.
				if (radius > 0) b.Expand(radius * 2f);
				float d;
				if (b.Contains(origin) || !b.IntersectRay(ray, out d) || d > maxDistance) continue;
				if (found && d >= hitInfo.distance) continue;
				found = true;
				var p = ray.GetPoint(d);
				if (radius > 0) p -= Normal(b, p) * radius;
				hitInfo = new RaycastHit { col = c, distance = d, point = p };
			}
			return found;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction)
		{
			RaycastHit h;
			return Cast(origin, 0, direction, out h, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
		{
			RaycastHit h;
			return Cast(origin, 0, direction, out h, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit h;
			return Cast(origin, 0, direction, out h, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			return Cast(origin, 0, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return Cast(origin, 0, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(origin, 0, direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray)
		{
			RaycastHit h;
			return Cast(ray.origin, 0, ray.direction, out h, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, float maxDistance)
		{
			RaycastHit h;
			return Cast(ray.origin, 0, ray.direction, out h, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			RaycastHit h;
			return Cast(ray.origin, 0, ray.direction, out h, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Cast(ray.origin, 0, ray.direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Cast(ray.origin, 0, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(ray.origin, 0, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask);
		}
	}

	public struct LayerMask
	{
		static readonly string[] names = new string[32];

		static LayerMask()
		{
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			names[8] = "ground";
			names[10] = "wall";
			names[11] = "house";
			names[12] = "hex";
			names[13] = "unit";
			names[14] = "MUI";
		}

		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] ?? "" : ""; }

		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (var n in layerNames)
			{
				int l = NameToLayer(n);
				if (l >= 0) m |= 1 << l;
			}
			return m;
		}
	}
}
