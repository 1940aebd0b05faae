/*
 * On enable, shows the button only after the first turn, outside the tutorial, and when a save
 * exists.
 */
using UnityEngine;

[System.Serializable]
public class RestartTurnButton : MonoBehaviour
{
	public GameObject button;
	
	public virtual void OnEnable()
	{
		if (button)
			button.SetActive(Mission.turn > 0 && !Tutorial.tutorial && SaveLoadManager.HasSave());
	}
}
