using UnityEngine;
using System.Collections;

[System.Serializable]
public class @ForestBuilder : MonoBehaviour
{
	public eWeather weather;

	public GameObject[] forest;

	public GameObject[] manuallyPlacedForest;

	public Vector2[] manuallyPlacedPos;

	public GameObject[] manuallyPlacedZones;

	[System.NonSerialized]
	public static GameObject[] rock;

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
		// Chunks are parentSize by parentSize cells, so a 64 by 64 map gives 64 chunks with
		// parentX 8; map sizes are assumed to be multiples of parentSize.
		parents = new Transform[Map.sizeX * Map.sizeY / (parentSize * parentSize)];
		parentX = Map.sizeX / parentSize;
		int i = 0;
		while (i < ((System.Array)parents).Length)
		{
			GameObject gameObject = new GameObject();
			gameObject.AddComponent(typeof(MeshFilter));
			gameObject.AddComponent(typeof(MeshRenderer));
			gameObject.AddComponent(typeof(MergeMesh));
			gameObject.name = "Chunk";
			Transform transform = gameObject.transform;
			parents[i] = transform;
			parents[i].parent = base.transform;
			int num = i;
			i = num + 1;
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
		// Two frames pass before merging so the spawned objects are initialised.
		yield return null;
		yield return null;
		i = 0;
		while (i < ((System.Array)parents).Length)
		{
			// After merging, the source children are destroyed; one chunk per frame spreads the
			// cost.
			parents[i].gameObject.SendMessage("MergeMeshNow");
			foreach (Transform transform2 in parents[i])
			{
				UnityEngine.Object.Destroy(transform2.gameObject);
			}
			yield return null;
			int num2 = i;
			i = num2 + 1;
		}
	}

	public virtual void SpawnForest(int x, int y)
	{
		// Picks a variant deterministically from the cell so the same map always looks the same.
		GameObject original = forest[((x + 2 * y) % ((System.Array)forest).Length)];
		if (manuallyPlacedForest != null && ((System.Array)manuallyPlacedForest).Length > 0)
		{
			if (manuallyPlacedPos != null && ((System.Array)manuallyPlacedPos).Length > 0)
			{
				for (int i = 0; i < ((System.Array)manuallyPlacedPos).Length; i++)
				{
					// A cell listed in manuallyPlacedPos or inside a zone radius (half its x
					// scale) uses the manual forest set instead.
					if ((float)x == manuallyPlacedPos[i].x && (float)y == manuallyPlacedPos[i].y)
					{
						original = manuallyPlacedForest[((x + 2 * y) % ((System.Array)manuallyPlacedForest).Length)];
						break;
					}
				}
			}
			if (manuallyPlacedZones != null && ((System.Array)manuallyPlacedZones).Length > 0)
			{
				int j = 0;
				GameObject[] array = manuallyPlacedZones;
				int length = array.Length;
				while (j < length)
				{
					Vector3 vector = Map.Cube2World(new Vector3(x, y, 0));
					if (!((vector - array[j].transform.position).magnitude >= array[j].transform.localScale.x / 2f))
					{
						original = manuallyPlacedForest[((x + 2 * y) % ((System.Array)manuallyPlacedForest).Length)];
						break;
					}
					int num = j;
					j = num + 1;
				}
			}
		}
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(original, Map.Cube2World(new Vector3(x, y, -x - y)), Quaternion.identity);
		// The rotation comes from the coordinates, so it is stable across loads.
		gameObject.transform.Rotate(0f, x * 10 + y * 20, 0f);
		gameObject.transform.parent = parents[x / parentSize + parentX * (y / parentSize)];
	}

	public virtual void SpawnRock(int x, int y)
	{
		// Rocks and materials are static and loaded once per run on first use.
		if (rock == null)
		{
			LoadRocks();
		}
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(rock[((y + 2 * x) % ((System.Array)rock).Length)], Map.Cube2World(new Vector3(x, y, -x - y)), Quaternion.identity);
		FixH(gameObject.transform);
		// mat is indexed by the weather enum value, so it needs at most four values.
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
				// Rock names are zero-padded to two digits: 01 to 09, then 10 to 12.
				rock[i] = Resources.Load("Rocks/WD_Rock_0" + (i + 1)) as GameObject;
			}
			else
			{
				rock[i] = Resources.Load("Rocks/WD_Rock_" + (i + 1)) as GameObject;
			}
		}
	}

	/// <summary>
	/// Lowers the object to the lowest sampled terrain height around it, 2.5 units out, so it
	/// doesn't float on slopes.
	/// </summary>
	public virtual void FixH(Transform t)
	{
		float num = 2.5f;
		float num2 = Map.GetH(t.position + new Vector3(num, 0, 0));
		float num3 = Map.GetH(t.position - new Vector3(num, 0, 0));
		if (num3 < num2)
		{
			num2 = num3;
		}
		num3 = Map.GetH(t.position + new Vector3(0, 0, num));
		if (num3 < num2)
		{
			num2 = num3;
		}
		num3 = Map.GetH(t.position - new Vector3(0, 0, num));
		if (num3 < num2)
		{
			num2 = num3;
		}
		float num4 = num2;
		Vector3 vector = t.position;
		float num5 = (vector.y = num4);
		Vector3 vector2 = (t.position = vector);
	}
}
