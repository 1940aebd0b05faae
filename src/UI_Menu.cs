/*
 * Multiplayer games that allow exiting without a warning return to base at once. Otherwise the
 * menu hides and the confirmation window opens.
 */
using System;
using UnityEngine;

[Serializable]
public class UI_Menu : MonoBehaviour
{
    public GameObject exitConfirmWindow;

	virtual public void OnExit()
	{
		if(MultiplayerGame.instance && MultiplayerGame.instance.IsExitGameWithoutWarning())
		{
			UI_Multiplayer.BackFromMissionToBase(eBackFromMulti.Exit);
			return;
		}
		
		gameObject.SetActive(false);
		exitConfirmWindow.SetActive(true);
	}

	virtual public void Main(){}
}
