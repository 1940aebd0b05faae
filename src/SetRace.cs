/*
 * Button handler that sets the player's current race to this component's race.
 */
using UnityEngine;

[System.Serializable]
public class SetRace : MonoBehaviour
{
	public eRace race;
	
    public virtual void Click()
    {
		Player.SetCurrentRace( race);
    }
}
