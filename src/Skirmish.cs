using UnityEngine;

/// <summary>
/// The skirmish settings chosen on the skirmish map (difficulty, race, the map's random seed).
/// A skirmish mission's scene holds this component: while it is there, skirmish is true and the
/// random numbers follow the seed, so one seed gives one map.
/// </summary>
[System.Serializable]
public class Skirmish : MonoBehaviour
{
	[System.NonSerialized]
	public static bool skirmish;
	[System.NonSerialized]
	public static int difficulty = 1;
	[System.NonSerialized]
	public static int seed;
	[System.NonSerialized]
	public static eRace race = eRace.human;

	public virtual void Awake()
	{
		skirmish = true;
		Random.seed = seed;
	}

	public virtual void OnDestroy()
	{
		skirmish = false;
	}

	/// <summary>
	/// "difficulty;seed;race" (race as its number), kept in the mission save.
	/// </summary>
	public static string GetSaveString()
	{
		return difficulty + ";" + seed + ";" + (int)race;
	}

	public static void LoadFromString(string s)
	{
		string[] p = s.Split(';');
		if (p.Length < 3)
			return;
		difficulty = int.Parse(p[0]);
		seed = int.Parse(p[1]);
		race = (eRace)int.Parse(p[2]);
	}
}
