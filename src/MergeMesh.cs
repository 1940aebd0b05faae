using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A chunk of forest and rocks: on "MergeMeshNow" the meshes of its children are merged into this
/// object's one mesh (ForestBuilder then destroys the children).
/// </summary>
[System.Serializable]
public class MergeMesh : MonoBehaviour
{
	public void MergeMeshNow()
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> triangles = new List<int>();
		Material mat = null;
		foreach (Component c in GetComponentsInChildren(typeof(MeshFilter), true))
		{
			MeshFilter mf = (MeshFilter)c;
			if (mf.gameObject == gameObject || !mf.sharedMesh)
				continue;
			Mesh m = mf.sharedMesh;
			Vector3[] v = m.vertices;
			Vector2[] t = m.uv;
			int first = vertices.Count;
			for (int i = 0; i < v.Length; i++)
			{
				vertices.Add(ToChunk(mf.transform, v[i]));
				uv.Add(i < t.Length ? t[i] : new Vector2(0, 0));
			}
			foreach (int i in m.triangles)
				triangles.Add(first + i);
			// The chunk is drawn with one material, the first child's.
			if (!mat && mf.renderer)
				mat = mf.renderer.sharedMaterial;
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		((MeshFilter)GetComponent(typeof(MeshFilter))).mesh = mesh;
		if (mat)
			renderer.material = mat;
	}

	/// <summary>
	/// A vertex of a child's mesh in this chunk's space, through each transform up to the chunk.
	/// </summary>
	Vector3 ToChunk(Transform t, Vector3 v)
	{
		for (; t && t != transform; t = t.parent)
		{
			Vector3 s = t.localScale;
			v = t.localPosition + Quaternion.Euler(t.localEulerAngles.x, t.localEulerAngles.y, t.localEulerAngles.z) * new Vector3(v.x * s.x, v.y * s.y, v.z * s.z);
		}
		return v;
	}
}
