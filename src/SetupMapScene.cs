/*
 * On Start, sends SetSceneToLoad with the map scene name for the set race, or the current race
 * when race is num.
 */
using UnityEngine;

[System.Serializable]
public class SetupMapScene : MonoBehaviour
{	
	[Tooltip("race=num -> currentRace")] public eRace race;
	
	public SetupMapScene()
    {
        race = eRace.num;
    }

    public virtual void Start()
    {		
		SendMessage("SetSceneToLoad", Player.GetMapSceneName( (race == eRace.num ? (eRace)Player.currentRace : race) ));
    }
}
