using UnityEngine;

/// <summary>
/// The team (colour set) of a unit, soldier, house or flag; TeamColors looks it up on the object
/// or its parents.
/// </summary>
[System.Serializable]
public class Team : MonoBehaviour
{
	public eTeam team;
}
