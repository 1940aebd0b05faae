/*
 * Holds the two text meshes of one session-list row.
 */
using UnityEngine;

[System.Serializable]
public class MultiplayerManualSessionLine : MonoBehaviour {
	public TextMesh infoLine1;
	public TextMesh infoLine2;
}
