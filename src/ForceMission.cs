/*
 * Holds inspector mission settings: a difficulty, an override race that defaults to human, and an
 * upgrade flag.
 */
using UnityEngine;

[System.Serializable]
public class ForceMission : MonoBehaviour
{
	public bool maxUnitUpgradesInEditor;

	public eDifficulty difficulty;

	public eRace overwriteRace;

	public ForceMission()
	{
		overwriteRace = eRace.human;
	}

	public virtual void Awake()
	{
	}
}
