/*
 * Applies its damage on its first Update. It hits whatever unit occupies the map cell under its
 * position, passing no attacker, spawns its explosion for 5 seconds and its sound effect for 4,
 * and destroys itself.
 */
using UnityEngine;
[System.Serializable]
public class MissileDirect : MonoBehaviour 
{
	public GameObject explPrefab;
	public GameObject sfxPrefab;
	public float damage;
	public bool remote;
	Unit shooter;
	
	public virtual   void  Update() 
	{
		Bum ();
	}
	
	public virtual void SetData (Unit s, float d, bool r)
	{		
		shooter = s;
		damage = d;
        remote = r;
	}
	
	public virtual void Bum ()
	{
		Unit u = UnitManager.GetUnitAt (Map.World2Cube (this.transform.position));
		if (u)
			u.Hit (damage, null, shooter, remote);
		
		if (explPrefab)
			Destroy ((Instantiate (explPrefab, this.transform.position, Quaternion.identity) as GameObject), 5f);
		if (sfxPrefab)
			Destroy ((Instantiate (sfxPrefab, this.transform.position, Quaternion.identity) as GameObject), 4);
		Destroy (this.gameObject);
	}
}
