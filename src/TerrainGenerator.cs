using UnityEngine;

/// <summary>
/// Builds the battle map's ground from the map texture that Map hands it (SetHMap): the red
/// channel is the height, so the hexes stand as ground blocks (layer "ground") whose tops are
/// red * heightScale, and Map.GetH reads them by raycast. GenerateRockOnSlopes then puts rocks,
/// hexes no unit can enter, on some of the steep hexes (Map.SetGroundRock), drawn from the
/// generation seed so that every game of a match gets the same rocks. Rocks, roads and shadows
/// are also kept per hex as the terrain's paint.
/// </summary>
[System.Serializable]
public class TerrainGenerator : MonoBehaviour
{
	public float heightScale = 20;
	/// <summary>
	/// A hex whose height differs from a neighbour's by more than this is steep.
	/// </summary>
	public float rockSlope = 5;
	/// <summary>
	/// The share of the steep empty hexes that get a rock.
	/// </summary>
	public float rockChance = 0.5f;

	Texture2D hmap;
	int seed;
	float[] heights;
	float[] shadow;
	bool[] rock;
	bool[] road;

	public void SetHMap(Texture2D t)
	{
		hmap = t;
	}

	public void InitGenerationSeed(int s)
	{
		seed = s;
	}

	public void Init()
	{
		int w = hmap.width;
		int h = hmap.height;
		heights = new float[w * h];
		shadow = new float[w * h];
		rock = new bool[w * h];
		road = new bool[w * h];
		int layer = LayerMask.NameToLayer("ground");
		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
				heights[x + y * w] = hmap.GetPixel(x, y).r * heightScale;
			// Each run of hexes of one height in a row stands as one ground block. It reaches
			// down to -10, under the lowest ground, and its top is the height; it is cellSizeY deep
			// and cellSizeX wide a hex around the hex centres (Map.Cube2World), so the blocks
			// cover the map without gaps.
			for (int x = 0; x < w; )
			{
				int end = x;
				while (end + 1 < w && heights[end + 1 + y * w] == heights[x + y * w])
					end++;
				float top = heights[x + y * w];
				GameObject g = new GameObject("Ground " + x + "-" + end + " " + y);
				g.layer = layer;
				g.transform.parent = transform;
				g.transform.position = new Vector3(Map.cellSizeX * ((x + end) * 0.5f + y * 0.5f), (top - 10) / 2, Map.cellSizeY * y);
				g.transform.localScale = new Vector3(Map.cellSizeX * (end - x + 1), top + 10, Map.cellSizeY);
				g.AddComponent(typeof(BoxCollider));
				x = end + 1;
			}
		}
	}

	public void GenerateRockOnSlopes()
	{
		System.Random rnd = new System.Random(seed);
		int w = hmap.width;
		int h = hmap.height;
		// The border ring is left alone: Map keeps it noMove.
		for (int y = 1; y < h - 1; y++)
		{
			for (int x = 1; x < w - 1; x++)
			{
				float slope = 0;
				foreach (Vector3 nb in Map.Neighbours(new Vector3(x, y, -x - y)))
					slope = Mathf.Max(slope, Mathf.Abs(heights[x + y * w] - heights[(int)nb.x + (int)nb.y * w]));
				// One draw per steep hex, in the same order everywhere.
				if (slope <= rockSlope || rnd.NextDouble() >= rockChance)
					continue;
				if (Map.Get(x, y) != eMapObject.empty)
					continue;
				Map.instance.SetGroundRock(new Vector2(x, y));
				SetRock(new Vector2(x, y));
			}
		}
	}

	public void SetShadow(Vector3 v)
	{
		shadow[(int)v.x + (int)v.y * hmap.width] = v.z;
	}

	public void SetRock(Vector2 p)
	{
		rock[(int)p.x + (int)p.y * hmap.width] = true;
	}

	public void SetRoad(Vector2 p)
	{
		road[(int)p.x + (int)p.y * hmap.width] = true;
	}
}
