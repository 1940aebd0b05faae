using UnityEngine;

/// <summary>
/// One window of the base screen, opened by its type (UI_Base.uiWindows).
/// </summary>
[System.Serializable]
public class BaseUIWindow
{
	public eBaseUIWindow type;
	public GameObject window;
}
