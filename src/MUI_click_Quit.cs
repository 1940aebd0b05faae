using UnityEngine;

/// <summary>
/// The yes of the exit confirm window: a click (a MUI_Button with function "Click" on the same
/// object) quits the game.
/// </summary>
[System.Serializable]
public class MUI_click_Quit : MonoBehaviour
{
	public virtual void Click()
	{
		Application.Quit();
	}
}
