using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The icon that floats over a unit (Resources/Units/Unit_Icon): the unit's picture in its party's
/// icon colour, dimmed once a unit of the local player has done its turn, and an HP bar.
/// </summary>
[System.Serializable]
public class UnitIcon_Floating_New : MonoBehaviour
{
	public float height = 5;
	/// <summary>
	/// The pictures are a grid of iconsPerRow x iconsPerRow cells in the upper half of the
	/// texture, indexed by Unit.iconIndex; the lower half holds the same pictures dimmed.
	/// </summary>
	public int iconsPerRow = 8;

	Unit unit;
	float condition = -1;

	public void InitUnit(Unit u)
	{
		unit = u;
	}

	public void SetUnit(Unit u)
	{
		unit = u;
		BuildMesh();
	}

	public void OnEnable()
	{
		if (unit)
			BuildMesh();
	}

	public void LateUpdate()
	{
		if (!unit)
			return;
		transform.position = unit.transform.position + Vector3.up * height;
		// Hits and heals change the HP bar.
		if (unit.GetCondition() != condition)
			BuildMesh();
	}

	public void BuildMesh()
	{
		if (!unit)
			return;
		condition = unit.GetCondition();
		bool done = Party.IsLocalPlayerParty(unit) && !unit.CanDoSomething();

		List<Vector3> v = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> tr = new List<int>();
		float c = 1f / iconsPerRow;
		float u0 = (unit.iconIndex % iconsPerRow) * c;
		float v0 = (done ? 0.5f : 1f) - (unit.iconIndex / iconsPerRow + 1) * c * 0.5f;
		AddQuad(v, uv, tr, -1, 0, 1, 2, u0, v0, u0 + c, v0 + c * 0.5f);
		// The bar's uv is the first cell's corner, a plain pixel.
		AddQuad(v, uv, tr, -1, -0.4f, -1 + 2 * condition, -0.1f, 0, 0, 0, 0);

		Mesh mesh = new Mesh();
		mesh.vertices = v.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = tr.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		((MeshFilter)GetComponent(typeof(MeshFilter))).mesh = mesh;
		if (renderer)
			renderer.material.color = Party.GetIconColor((int)unit.party, unit.hero);
	}

	static void AddQuad(List<Vector3> v, List<Vector2> uv, List<int> tr, float x0, float y0, float x1, float y1, float u0, float v0, float u1, float v1)
	{
		int i = v.Count;
		v.Add(new Vector3(x0, y0, 0)); uv.Add(new Vector2(u0, v0));
		v.Add(new Vector3(x0, y1, 0)); uv.Add(new Vector2(u0, v1));
		v.Add(new Vector3(x1, y1, 0)); uv.Add(new Vector2(u1, v1));
		v.Add(new Vector3(x1, y0, 0)); uv.Add(new Vector2(u1, v0));
		tr.Add(i); tr.Add(i + 1); tr.Add(i + 2);
		tr.Add(i); tr.Add(i + 2); tr.Add(i + 3);
	}
}
