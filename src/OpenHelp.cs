using UnityEngine;
using System.Collections;

[System.Serializable]
public class OpenHelp : MonoBehaviour 
{
	public GameObject helpWindow;
	public GameObject ingame;
	
	
	public virtual IEnumerator Start ()
	{
		// Waits three frames, so the check runs after other objects' Start.
		yield return null;
		yield return null;
		yield return null;
		
		// Il Fenris humans on first mission should see help on first window load
		if(Player.currentRace == (int)eRace.human && MissionManager.GetStars("M_IceHorn") < 1)
		{
			// Help opens only until M_IceHorn has earned a star.
			helpWindow.SetActive(true);
			ingame.SetActive(false);
		}
	}
}
