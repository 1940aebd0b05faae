/*
 * Flies in a straight line to a fixed point given to SetData. Once the flight time of distance
 * over speed has passed, it hits the unit in the map cell where it lands. It registers in
 * Missile's active list, so Missile.HaveActiveMissiles counts it until it is disabled or
 * destroyed.
 */
using UnityEngine;
using System;
[System.Serializable]
public class MissileVertical : MonoBehaviour 
{
	public float speed = 100f;
	
	public GameObject explPrefab;

    public eSoundFX hitSound = eSoundFX.none;

	Unit shooter;
	
	Vector3 vspeed;
	float time;
	
	float flyTime;
	
	float damage;
	bool remote;

    public virtual void Start()
    {
		Missile.AddActiveMissile (this);
    }
	
	public virtual void Update() 
	{
		this.transform.position += vspeed * Time.deltaTime;
		time += Time.deltaTime;
		if (time >= flyTime)
			Bum ();
	}
	
	public virtual void SetData  (Unit s, Vector3 tPos, float d, bool r)
	{
		shooter = s;
		damage = d;
		remote = r;
		
		// Example: a distance of 50 at speed 100 gives a flight of 0.5 seconds.
		float dist = Vector3.Magnitude (this.transform.position - tPos);
		flyTime = dist / speed;
		time = 0;
		this.transform.LookAt (tPos);
		vspeed = this.transform.forward * speed;
	}
	
	public virtual void Bum ()
	{
        SoundManager.Play(hitSound, gameObject);
           
        Unit u = UnitManager.GetUnitAt (Map.World2Cube (this.transform.position));
		if (u)
			u.Hit (damage, null, shooter, remote);
		
		if (explPrefab)
			Destroy ((Instantiate (explPrefab, this.transform.position, Quaternion.identity) as GameObject), 5f);
		Destroy (this.gameObject);
	}
    
	public virtual void  OnDestroy() 
	{
		Missile.RemoveActiveMissile(this.gameObject);
	}
	
	public virtual void  OnDisable() 
	{
		Missile.RemoveActiveMissile(this.gameObject);
	}
}
