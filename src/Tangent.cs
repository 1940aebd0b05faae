using UnityEngine;

[System.Serializable]
public class @BorderGenerator : MonoBehaviour
{
	public BorderGenerator()
	{
	}
}

[System.Serializable]
public class @Tangent : MonoBehaviour
{
	public Tangent()
	{
	}

	/// <summary>
	/// Computes per-vertex tangents from UV gradients. It needs uv and normals set and the same
	/// number of them as vertices.
	/// </summary>
	public virtual void CreateTangent(Mesh theMesh)
	{
		int num = theMesh.vertexCount;
		Vector3[] vertices = theMesh.vertices;
		Vector3[] normals = theMesh.normals;
		Vector2[] uv = theMesh.uv;
		int[] triangles = theMesh.triangles;
		int num2 = triangles.Length / 3;
		Vector4[] array = new Vector4[num];
		Vector3[] array2 = new Vector3[num];
		Vector3[] array3 = new Vector3[num];
		int num3 = 0;
		for (int i = 0; i <= num2 - 1; i++)
		{
			int num4 = triangles[num3];
			int num5 = triangles[num3 + 1];
			int num6 = triangles[num3 + 2];
			Vector3 vector = vertices[num4];
			Vector3 vector2 = vertices[num5];
			Vector3 vector3 = vertices[num6];
			Vector2 vector4 = uv[num4];
			Vector2 vector5 = uv[num5];
			Vector2 vector6 = uv[num6];
			float num7 = vector2.x - vector.x;
			float num8 = vector3.x - vector.x;
			float num9 = vector2.y - vector.y;
			float num10 = vector3.y - vector.y;
			float num11 = vector2.z - vector.z;
			float num12 = vector3.z - vector.z;
			float num13 = vector5.x - vector4.x;
			float num14 = vector6.x - vector4.x;
			float num15 = vector5.y - vector4.y;
			float num16 = vector6.y - vector4.y;
			// A triangle whose UVs are degenerate gives a zero determinant, and this division then
			// yields infinity or NaN.
			float num17 = 1f / (num13 * num16 - num14 * num15);
			Vector3 vector7 = new Vector3((num16 * num7 - num15 * num8) * num17, (num16 * num9 - num15 * num10) * num17, (num16 * num11 - num15 * num12) * num17);
			Vector3 vector8 = new Vector3((num13 * num8 - num14 * num7) * num17, (num13 * num10 - num14 * num9) * num17, (num13 * num12 - num14 * num11) * num17);
			// Contributions are summed over shared triangles; they are normalised later against
			// the normal.
			array2[num4] = array2[num4] + vector7;
			array2[num5] = array2[num5] + vector7;
			array2[num6] = array2[num6] + vector7;
			array3[num4] = array3[num4] + vector8;
			array3[num5] = array3[num5] + vector8;
			array3[num6] = array3[num6] + vector8;
			num3 += 3;
		}
		for (int j = 0; j <= num - 1; j++)
		{
			Vector3 vector10 = normals[j];
			Vector3 vector11 = array2[j];
			// Gram-Schmidt makes the tangent perpendicular to the normal.
			Vector3.OrthoNormalize(ref vector10, ref vector11);
			array[j].x = vector11.x;
			array[j].y = vector11.y;
			array[j].z = vector11.z;
			// w stores handedness, -1 where UVs are mirrored, so shaders can rebuild the
			// bitangent.
			int num18 = ((!(Vector3.Dot(Vector3.Cross(vector10, vector11), array3[j]) >= 0f)) ? (-1) : 1);
			array[j].w = num18;
		}
		theMesh.tangents = array;
	}
}
