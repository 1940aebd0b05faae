using UnityEngine;

/// <summary>
/// Extra parameters of a mission condition or action that do not fit its single id and param:
/// objects to spawn or toggle, unit ids, parties, AI types and scrolls.
/// </summary>
[System.Serializable]
public class LogicComplexData : MonoBehaviour
{
	public GameObject[] objects;
	public int[] integers;
	public eParty[] parties;
	public eAIType[] AItypes;
	public eScroll[] scrolls;
}
