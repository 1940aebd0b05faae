using UnityEngine;

/// <summary>
/// The base building window; while something is dragged in it the camera does not pan.
/// </summary>
[System.Serializable]
public class BuildBaseWindow : MonoBehaviour
{
	[System.NonSerialized]
	public static bool drag;
}
