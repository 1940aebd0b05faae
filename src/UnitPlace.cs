using UnityEngine;

/// <summary>
/// Empty component, used only as a marker on a GameObject.
/// </summary>
[System.Serializable]
public class UnitPlace : MonoBehaviour {

	// Use this for initialization
	public void Start () {
	}
	
	// Update is called once per frame
	public void Update () {
	
	}
}
