using UnityEngine;

[System.Serializable]
public class PulseWhenSkirmisz : MonoBehaviour
{
	public int difficulty = -1;
	public eRace race = eRace.all;
	
	public Transform select;
	
	private Vector3 scale;
	
	// Use this for initialization
	public virtual void Start ()
	{
		scale = transform.localScale;
	}
	
	// Update is called once per frame
	public virtual void Update ()
	{
		// The selection marker moves here, offset 0.1 on z, when either difficulty or race
		// matches.
		if (Skirmish.difficulty == difficulty || Skirmish.race == race)
			select.position = transform.position+new Vector3(0,0,0.1f);
	}
}
