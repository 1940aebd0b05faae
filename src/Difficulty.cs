/*
 * Destroys its object at Start when the player's difficulty is below dif, or differs from it when
 * requireExactDif is set.
 */
using UnityEngine;

[System.Serializable]
public class Difficulty : MonoBehaviour {
	public bool requireExactDif;
	public eDifficulty dif = eDifficulty.medium;
	public void Start () {
		var difficulty = Player.GetDifficulty();
		if (difficulty<(int)dif || (requireExactDif && (int)dif!=difficulty)) Destroy(gameObject);
	}
}
