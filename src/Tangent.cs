/*
 * Computes a tangent for each vertex of a mesh from its positions, normals, uvs and triangles,
 * then writes the tangents back to the mesh. Each triangle's tangent direction is added to its
 * three vertices. The summed tangents are then orthonormalized against the normals, and a
 * handedness sign is taken from the summed bitangents. BorderGenerator is an empty component.
 */
using UnityEngine;

[System.Serializable]
public class BorderGenerator : MonoBehaviour
{
	public BorderGenerator()
	{
	}
}

[System.Serializable]
public class Tangent : MonoBehaviour
{
	public Tangent()
	{
	}

	public virtual void CreateTangent(Mesh theMesh)
	{
		int vertexCount = theMesh.vertexCount;
		Vector3[] vertices = theMesh.vertices;
		Vector3[] normals = theMesh.normals;
		Vector2[] uv = theMesh.uv;
		int[] triangles = theMesh.triangles;
		int triangleCount = triangles.Length / 3;
		Vector4[] tangents = new Vector4[vertexCount];
		Vector3[] tangentSums = new Vector3[vertexCount];
		Vector3[] bitangentSums = new Vector3[vertexCount];
		int triangleStart = 0;
		for (int i = 0; i <= triangleCount - 1; i++)
		{
			int index1 = triangles[triangleStart];
			int index2 = triangles[triangleStart + 1];
			int index3 = triangles[triangleStart + 2];
			Vector3 v1 = vertices[index1];
			Vector3 v2 = vertices[index2];
			Vector3 v3 = vertices[index3];
			Vector2 uv1 = uv[index1];
			Vector2 uv2 = uv[index2];
			Vector2 uv3 = uv[index3];
			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;
			float s1 = uv2.x - uv1.x;
			float s2 = uv3.x - uv1.x;
			float t1 = uv2.y - uv1.y;
			float t2 = uv3.y - uv1.y;
			// The edge vectors and uv differences form a 2x2 system for the directions in which u
			// and v increase, and dividing by the uv determinant s1*t2 - s2*t1 solves it. If a
			// triangle's uvs lie on one line, the determinant is zero and the components become
			// infinite or NaN.
			float inverseDeterminant = 1f / (s1 * t2 - s2 * t1);
			Vector3 tangentDir = new Vector3((t2 * x1 - t1 * x2) * inverseDeterminant, (t2 * y1 - t1 * y2) * inverseDeterminant, (t2 * z1 - t1 * z2) * inverseDeterminant);
			Vector3 bitangentDir = new Vector3((s1 * x2 - s2 * x1) * inverseDeterminant, (s1 * y2 - s2 * y1) * inverseDeterminant, (s1 * z2 - s2 * z1) * inverseDeterminant);
			// Directions are added without normalizing, so a vertex shared by several triangles
			// gets their unweighted sum.
			tangentSums[index1] = tangentSums[index1] + tangentDir;
			tangentSums[index2] = tangentSums[index2] + tangentDir;
			tangentSums[index3] = tangentSums[index3] + tangentDir;
			bitangentSums[index1] = bitangentSums[index1] + bitangentDir;
			bitangentSums[index2] = bitangentSums[index2] + bitangentDir;
			bitangentSums[index3] = bitangentSums[index3] + bitangentDir;
			triangleStart += 3;
		}
		for (int j = 0; j <= vertexCount - 1; j++)
		{
			Vector3 normal = normals[j];
			Vector3 tangent = tangentSums[j];
			// OrthoNormalize normalizes the normal, then makes the tangent perpendicular to it
			// with unit length.
			Vector3.OrthoNormalize(ref normal, ref tangent);
			tangents[j].x = tangent.x;
			tangents[j].y = tangent.y;
			tangents[j].z = tangent.z;
			// w is the handedness. It is -1 when the cross product of normal and tangent points
			// away from the summed bitangent, which happens where the uv layout is mirrored, and 1
			// otherwise.
			tangents[j].w = ((!(Vector3.Dot(Vector3.Cross(normal, tangent), bitangentSums[j]) >= 0f)) ? (-1) : 1);
		}
		theMesh.tangents = tangents;
	}
}
