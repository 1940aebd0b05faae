/*
 * On Start, sends SetSceneToLoad to this GameObject with the base-or-map scene name for the set
 * race, or the current race when race is num.
 */
using UnityEngine;

[System.Serializable]
public class SetupBaseScene : MonoBehaviour
{	
	[Tooltip("race=num -> currentRace")] public eRace race;
	public bool fromMap;
	
	public SetupBaseScene()
    {
        race = eRace.num;
    }

	public virtual void Start()
    {
		SendMessage("SetSceneToLoad", Player.GetLoadBaseOrMapSceneName( (race == eRace.num ? (eRace)Player.currentRace : race), fromMap));
    }
}
