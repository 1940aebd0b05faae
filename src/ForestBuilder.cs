/*
 * Builds the map's forest and rock scenery from map cells. Init creates one MergeMesh chunk per
 * 8x8 block of cells. It spawns a forest prefab on forest cells and a rock on noMoveNoShoot cells,
 * and parents each into its chunk. Two frames later it sends each chunk MergeMeshNow and destroys
 * that chunk's children, handling one chunk per frame. Prefab choice and rotation come from the
 * cell coordinates, so the same map and settings give the same scenery. Rock prefabs and materials
 * are loaded once into static arrays.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ForestBuilder : MonoBehaviour
{
	public eWeather weather;

	public GameObject[] forest;

	public GameObject[] manuallyPlacedForest;

	public Vector2[] manuallyPlacedPos;

	public GameObject[] manuallyPlacedZones;

	[System.NonSerialized]
	public static GameObject[] rock;

	/// <summary>
	/// Chunks are parentSize by parentSize cells. parentX, set in Init, is the number of chunks per
	/// row.
	/// </summary>
	private int parentSize;

	private int parentX;

	private Transform[] parents;

	[System.NonSerialized]
	private static Material[] mat;

	public ForestBuilder()
	{
		parentSize = 8;
		parentX = 1;
	}

	public virtual void Start()
	{
	}

	public virtual IEnumerator Init()
	{
		// For example, a 64x32 map gives 64*32/64 = 32 chunks, with parentX = 64/8 = 8.
		parents = new Transform[Map.sizeX * Map.sizeY / (parentSize * parentSize)];
		parentX = Map.sizeX / parentSize;
		int i = 0;
		while (i < parents.Length)
		{
			GameObject gameObject = new GameObject();
			gameObject.AddComponent(typeof(MeshFilter));
			gameObject.AddComponent(typeof(MeshRenderer));
			gameObject.AddComponent(typeof(MergeMesh));
			gameObject.name = "Chunk";
			parents[i] = gameObject.transform;
			parents[i].parent = base.transform;
			i++;
		}
		for (int j = 0; j < Map.sizeX; j++)
		{
			for (int k = 0; k < Map.sizeY; k++)
			{
				if (Map.Get(j, k) == eMapObject.noMoveNoShoot)
				{
					SpawnRock(j, k);
				}
				else if (Map.Get(j, k) == eMapObject.forest)
				{
					SpawnForest(j, k);
				}
			}
		}
		yield return null;
		yield return null;
		i = 0;
		while (i < parents.Length)
		{
			// Children are destroyed right after MergeMeshNow is sent. Yielding after each chunk
			// spreads the work across frames.
			parents[i].gameObject.SendMessage("MergeMeshNow");
			foreach (Transform child in parents[i])
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
			yield return null;
			i++;
		}
	}

	public virtual void SpawnForest(int x, int y)
	{
		// The default prefab cycles with x + 2y: cell (3,1) with 4 prefabs picks index 5 % 4 = 1.
		// A manual prefab replaces it in two cases: the cell matches an entry of
		// manuallyPlacedPos, or the cell's world centre lies closer to a zone than half that
		// zone's x scale. Both cases use the same x + 2y index into manuallyPlacedForest.
		GameObject original = forest[((x + 2 * y) % forest.Length)];
		if (manuallyPlacedForest != null && manuallyPlacedForest.Length > 0)
		{
			if (manuallyPlacedPos != null && manuallyPlacedPos.Length > 0)
			{
				for (int i = 0; i < manuallyPlacedPos.Length; i++)
				{
					if (x == manuallyPlacedPos[i].x && y == manuallyPlacedPos[i].y)
					{
						original = manuallyPlacedForest[((x + 2 * y) % manuallyPlacedForest.Length)];
						break;
					}
				}
			}
			if (manuallyPlacedZones != null && manuallyPlacedZones.Length > 0)
			{
				int j = 0;
				int length = manuallyPlacedZones.Length;
				while (j < length)
				{
					Vector3 cellPos = Map.Cube2World(new Vector3(x, y, 0));
					if (!((cellPos - manuallyPlacedZones[j].transform.position).magnitude >= manuallyPlacedZones[j].transform.localScale.x / 2f))
					{
						original = manuallyPlacedForest[((x + 2 * y) % manuallyPlacedForest.Length)];
						break;
					}
					j++;
				}
			}
		}
		// The third coordinate is -x - y, so the three coordinates sum to zero.
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(original, Map.Cube2World(new Vector3(x, y, -x - y)), Quaternion.identity);
		gameObject.transform.Rotate(0f, x * 10 + y * 20, 0f);
		// The chunk index is the chunk column x/8 plus parentX times the chunk row y/8. For
		// example, cell (17,9) on a 64-wide map goes to chunk 2 + 8*1 = 10.
		gameObject.transform.parent = parents[x / parentSize + parentX * (y / parentSize)];
	}

	public virtual void SpawnRock(int x, int y)
	{
		// Rocks are loaded on the first rock spawn. Because rock and mat are static, later
		// builders reuse them.
		if (rock == null)
		{
			LoadRocks();
		}
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(rock[((y + 2 * x) % rock.Length)], Map.Cube2World(new Vector3(x, y, -x - y)), Quaternion.identity);
		FixH(gameObject.transform);
		// weather is cast to an int that picks one of four materials, so it must be 0 to 3.
		gameObject.renderer.material = mat[(int)weather];
		gameObject.transform.Rotate(0f, x * 15 + y * 20, 0f);
		gameObject.transform.parent = base.transform;
		gameObject.transform.parent = parents[x / parentSize + parentX * (y / parentSize)];
	}

	public virtual void LoadRocks()
	{
		mat = new Material[4];
		mat[0] = Resources.Load("Rocks/Rock_Grass") as Material;
		mat[1] = Resources.Load("Rocks/Rock_Snow") as Material;
		mat[2] = Resources.Load("Rocks/Rock_Desert") as Material;
		mat[3] = Resources.Load("Rocks/Rock_Scorched") as Material;
		rock = new GameObject[12];
		for (int i = 0; i < rock.Length; i++)
		{
			if (i < 9)
			{
				// File names use two digits: indices 0 to 8 load WD_Rock_01 to WD_Rock_09, and
				// indices 9 to 11 load WD_Rock_10 to WD_Rock_12.
				rock[i] = Resources.Load("Rocks/WD_Rock_0" + (i + 1)) as GameObject;
			}
			else
			{
				rock[i] = Resources.Load("Rocks/WD_Rock_" + (i + 1)) as GameObject;
			}
		}
	}

	/// <summary>
	/// Sets the height to the lowest map height sampled 2.5 units away in each of the four axis
	/// directions, which seats the object on the low side of a slope. The centre point itself is
	/// not sampled.
	/// </summary>
	public virtual void FixH(Transform t)
	{
		float distance = 2.5f;
		float lowest = Map.GetH(t.position + new Vector3(distance, 0, 0));
		float h = Map.GetH(t.position - new Vector3(distance, 0, 0));
		if (h < lowest)
		{
			lowest = h;
		}
		h = Map.GetH(t.position + new Vector3(0, 0, distance));
		if (h < lowest)
		{
			lowest = h;
		}
		h = Map.GetH(t.position - new Vector3(0, 0, distance));
		if (h < lowest)
		{
			lowest = h;
		}
		Vector3 position = t.position;
		position.y = lowest;
		t.position = position;
	}
}
