/*
 * Holds the single UpgradesParam instance and a flat array of every UParam found anywhere under
 * it. That array answers id lookups and save/load. Init runs lazily from most public methods. It
 * instantiates the prefab, keeps it across scene loads and builds the array in InitLocal. Saves
 * store only upgrades with a level above zero, keyed by enum name. ClearAllMembers rebuilds
 * everything from a fresh prefab copy.
 */
using System;
using JSON;
using UnityEngine;

[Serializable]
public class Upgrades : MonoBehaviour
{
	[NonSerialized]
	public static UParam[] up;
	[NonSerialized]
	private static Upgrades instance;
	[NonSerialized]
	private static bool destroyed;

	public virtual void OnDestroy()
	{
	}

	public static bool IsDestroyed()
	{
		return destroyed;
	}

	public static void Init()
	{
		// Returns early when an instance exists, so repeated calls reuse the same object and
		// array.
		if (instance)
			return;

		if (IsDestroyed())
			Debug.LogError("Upgrades.Init called after destroyed");
		else
		{
			GameObject prefab = Resources.Load("_PARAMETERS/UpgradesParam") as GameObject;
			Upgrades upgradesComponent = (Upgrades)((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent(typeof(Upgrades));
			DontDestroyOnLoad(upgradesComponent);
			instance = upgradesComponent;
			instance.InitLocal();
		}
	}

	private void InitLocal()
	{
		// Counting first lets the array be allocated at its exact size. CountUParams and
		// AddUParams visit the same transforms, so the filled count matches.
		int cnt = CountUParams(transform);
		if (cnt == 0)
			Debug.LogError("Missing UParam children in UpgradesParam object");

		up = new UParam[cnt];
		AddUParams(transform, 0);
	}

	private int CountUParams(Transform tran)
	{
		int cnt = 0;
		foreach (Transform childTran in tran)
			if (((UParam)childTran.GetComponent(typeof(UParam))))
				cnt++;
				
		foreach (Transform childTran in tran)
			cnt += CountUParams(childTran);

		return cnt;
	}

	/// <summary>
	/// Fills the array level by level: first this transform's direct UParam children in sibling
	/// order, then each child's subtree. The next free index is returned each time. For example,
	/// root children A, B with A1 under A give up[0]=A, up[1]=B, up[2]=A1, and A1.previous is set
	/// to A.id. A child whose parent has no UParam keeps its previous value.
	/// </summary>
	private int AddUParams(Transform tran, int index)
	{
		UParam param;
		foreach (Transform childTran in tran)
		{
			param = ((UParam)childTran.GetComponent(typeof(UParam)));
			if (param)
			{
				if (childTran.parent)
				{
					UParam parentParam = ((UParam)childTran.parent.GetComponent(typeof(UParam)));
					if (parentParam)
						param.previous = parentParam.id;
				}

				up[index++] = param;
			}
		}

		foreach (Transform childTran in tran)
			index = AddUParams(childTran, index);

		return index;
	}

	public static UParam[] GetParams()
	{
		if (!instance)
			Init();

		return up;
	}

	/// <summary>
	/// Returns the first match's startVal, or 0 when no UParam has that id.
	/// </summary>
	public static int GetStartVal(int id)
	{
		if (!instance)
			Init();

		UParam param;
		int i = 0;
		UParam[] all = up;
		for (int count = all.Length; i < count; i++)
		{
			param = all[i];
			if ((int)param.id == id)
				return param.startVal;
		}

		return 0;
	}

	/// <summary>
	/// Linear search over the array; the first UParam with the id wins. Returns null when there is
	/// none.
	/// </summary>
	public static UParam GetParam(int id)
	{
		if (!instance)
			Init();

		UParam param;
		int i = 0;
		UParam[] all = up;
		for (int count = all.Length; i < count; i++)
		{
			param = all[i];
			if ((int)param.id == id)
				return param;
		}

		return null;
	}

	public virtual void GenerateObjects()
	{
	}

	/// <summary>
	/// Unlike the other static methods, this does not call Init, so it relies on up already being
	/// built.
	/// </summary>
	public static void ClearAll()
	{
		UParam param;
		int i = 0;
		UParam[] all = up;
		for (int count = all.Length; i < count; i++)
		{
			param = all[i];
			if (param)
				param.Reset();
		}
	}

	public static void ClearAllMembers()
	{
		if (!instance)
			return;

		// Destroying the object discards the levels held in its UParam components. Init then loads
		// a clean copy from the prefab.
		GameObject gameObject = instance.gameObject;
		up = null;
		instance = null;
		UnityEngine.Object.Destroy(gameObject);
		Init();
	}

	public static JSONObject GetSave()
	{
		if (!instance)
			Init();

		JSONObject upgradesPart = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
		UParam param;
		eUpgrade id;
		int level, unitsCount;
		JSONObject entry;
		int i = 0;
		UParam[] all = up;
		for (int count = all.Length; i < count; i++)
		{
			param = all[i];
			id = param.id;
			level = param.GetVal();
			unitsCount = param.GetUnitsCount();
			// Upgrades at level 0 are left out, so loading relies on the prefab's defaults for
			// them.
			if (level > 0)
			{
				entry = new JSONObject(JSONObject.Type.OBJECT);
				entry.AddField("e", id.ToString());
				entry.AddField("v", level);
				entry.AddField("c", unitsCount);
				list.Add(entry);
			}
		}

		upgradesPart.AddField("u", list);
		return upgradesPart;
	}

	public static void LoadSave(JSONObject jsonSave)
	{
		if (!instance)
			Init();

		if (!jsonSave)
			return;

		JSONObject upgradesPart = jsonSave.GetField("u");
		if (upgradesPart && upgradesPart.type == JSONObject.Type.ARRAY)
		{
			string name;
			int level, unitsCount;
			eUpgrade id;
			UParam param;
			foreach (JSONObject entry in upgradesPart.list)
			{
				name = null;
				level = default(int);
				unitsCount = default(int);

				entry.GetField(ref name, "e");
				entry.GetField(ref level, "v");
				entry.GetField(ref unitsCount, "c");
				// Entries whose name is not an eUpgrade member, or that have no registered UParam,
				// are skipped.
				if (Enum.IsDefined(typeof(eUpgrade), name))
				{
					id = (eUpgrade)Enum.Parse(typeof(eUpgrade), name);
					param = GetParam((int)id);
					if (param)
					{
						// A saved elf_Sword with a units count of 0 is loaded as 1.
						if (id == eUpgrade.elf_Sword && unitsCount == 0)
							unitsCount = 1;

						param.SetVal(level, true);
						param.SetUnitsCount(unitsCount, true);
					}
				}
			}
		}
	}

	public static int GetNumOfUpgradesWithoutStartValInSave(JSONObject jsonSave)
	{
		if (!instance)
			Init();

		if (!jsonSave)
			return 0;

		int cnt = 0;
		JSONObject upgradesPart = jsonSave.GetField("u");
		if (upgradesPart && upgradesPart.type == JSONObject.Type.ARRAY)
		{
			string name;
			int level;
			object id;
			foreach (JSONObject entry in upgradesPart.list)
			{
				name = null;
				level = default(int);

				entry.GetField(ref name, "e");
				entry.GetField(ref level, "v");
				if (Enum.IsDefined(typeof(eUpgrade), name))
				{
					id = Enum.Parse(typeof(eUpgrade), name);
					// Counts only the levels above each upgrade's start value, clamped at zero.
					// For example, level 3 with start 1 adds 2, and level 0 with start 1 adds 0.
					// Unknown names add nothing.
					cnt += Mathf.Max(level - GetStartVal((int)(eUpgrade)id), 0);
				}
			}
		}

		return cnt;
	}

	public virtual void Main()
	{
	}
}
