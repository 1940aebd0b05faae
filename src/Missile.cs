/*
 * Drives a projectile from shooter to target and applies damage when it lands. SetData must run
 * before Start, because Start reads the attacker for hideCaster; SetData sets the flight time and
 * arc height. Update then moves the missile straight or in a zigzag, lifts it on a sine arc, and
 * starts Bum once the flight time is up. Bum plays the hit effects, waits hitDelay if set, hits
 * the target and destroys the missile. A static list tracks live missiles, MissileVertical ones
 * included, so callers can ask whether any are still flying.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
[System.Serializable]
public class Missile : MonoBehaviour 
{
	public float speed = 100.0f;
	
	public GameObject explPrefab;
	public float explosionDuration = 5.0f;
	
	public float H = 1.0f;

    public eSoundFX hitSound = eSoundFX.none;
    public bool immediate = false;
    public bool explAtGround = false;
    public float hitDelay = 0;
		
	public bool zigzag;
	public float zigZagTimeMultiplier = 1.6f;

    public bool explosionAtCaster = false;
    public GameObject explosionCasterPrefab;
    public float explosionCasterDuration = 5.0f;
    public bool hideCaster = false;

	bool delayedBum;
	Vector3 vspeed;
	float time;
	Vector3 pos;
	float h = 0, hMul = 0,
		flyTime = 0;

    Unit attacker, shooter,
         target;
    float damage;
    bool remote;


   	[System.NonSerialized]
	private static List<GameObject> activeMissiles = new List<GameObject>();
	public static bool HaveActiveMissiles()
	{
		// Passing null only purges entries whose objects Unity has destroyed, since those compare
		// equal to null.
		RemoveActiveMissile(null);
		return activeMissiles.Count > 0;
	}

    static void AddActiveMissile(Missile m)
    {
        activeMissiles.Add(m.gameObject);
    }

	public static void AddActiveMissile(MissileVertical m)
	{
		activeMissiles.Add(m.gameObject);
	}
	
	public static void RemoveActiveMissile(GameObject m)
	{
		var i = 0;
		// The index advances only when nothing was removed, so the entry shifted into slot i is
		// checked too.
		while (i < activeMissiles.Count)
			if (activeMissiles[i] == null || activeMissiles[i] == m)
				activeMissiles.RemoveAt(i);
			else
				i ++;
	}

    public virtual void Start()
    {
        AddActiveMissile(this);
        if (explosionAtCaster) Destroy((Instantiate(explosionCasterPrefab, this.transform.position, Quaternion.identity) as GameObject), explosionCasterDuration);
        if (attacker && hideCaster) attacker.HideSoldiers();
    }
	
	public virtual  void  OnDestroy() 
	{
		RemoveActiveMissile(this.gameObject);
	}
	
	public virtual void  OnDisable() 
	{
		RemoveActiveMissile(this.gameObject);
	}
	
	public virtual  void  Update() 
	{
		// Set while Bum waits out hitDelay, so Update neither moves the missile nor starts Bum
		// again.
		if (delayedBum)
			return;

        Vector3 oldPos = this.transform.position;

		// A zigzag missile whose target is gone flies on straight.
		if (zigzag && target)
			ZigZag();
		else
			this.transform.position += vspeed * Time.deltaTime;
		time += Time.deltaTime;

        float y;
		if (hMul > 0.1f) 
		{
            // Removing last frame's lift before adding the new one keeps the underlying straight
            // path intact; aiming at position*2-oldPos then faces the missile along this frame's
            // motion.
            y = this.transform.position.y - h;
            Vector3 straightPos = this.transform.position; straightPos.y = y;
            this.transform.position = straightPos;

			// Example: dist 25 and speed 100 give flyTime 0.25 and hMul 6, so h peaks at 6*H at
			// time 0.125 and is back to 0 at landing.
			h = Mathf.Sin(Mathf.PI * time / flyTime) * hMul * H;

            y = this.transform.position.y + h;
            Vector3 arcPos = this.transform.position; arcPos.y = y;
            this.transform.position = arcPos;
			this.transform.LookAt (this.transform.position * 2 -oldPos);
		}
		if (immediate && target) {
            this.transform.position = target.transform.position;

            y = this.transform.position.y + 1;
            Vector3 abovePos = this.transform.position; abovePos.y = y;
            this.transform.position = abovePos;
		}
		
		if (time >= flyTime || immediate)
			StartCoroutine(Bum());
	}
	
	void  ZigZag() 
	{
		var tPos = target.transform.position;
		tPos.y ++;
		var d = (tPos - this.transform.position).normalized;
		
		// Thresholds are divided by the multiplier because SetData multiplied flyTime by it. With
		// 1.6, the first -60 degree leg lasts until time/flyTime reaches 0.125, and the missile
		// heads straight at the target after 0.875.
		if (time/flyTime < 0.2f / zigZagTimeMultiplier)
			this.transform.forward = Quaternion.Euler(0, -60, 0) * d;
		else
			if (time/flyTime < 0.4f / zigZagTimeMultiplier)
				this.transform.forward = Quaternion.Euler(0, 45, 0) * d;
			else
				if (time/flyTime < 0.6f / zigZagTimeMultiplier)
					this.transform.forward = Quaternion.Euler(0, -45, 0) * d;
				else
					if (time/flyTime < 0.8f / zigZagTimeMultiplier)
						this.transform.forward = Quaternion.Euler(0, 60, 0) * d;
					else
						if (time/flyTime < 1.0f / zigZagTimeMultiplier)
							this.transform.forward = Quaternion.Euler(0, -45, 0) * d;
						else
							if (time/flyTime < 1.1f / zigZagTimeMultiplier)
								this.transform.forward = Quaternion.Euler(0, 45, 0) * d;
							else
								if (time/flyTime < 1.2f / zigZagTimeMultiplier)
									this.transform.forward = Quaternion.Euler(0, -45, 0) * d;
								else
									if (time/flyTime < 1.3f / zigZagTimeMultiplier)
										this.transform.forward = Quaternion.Euler(0, 45, 0) * d;
									else
										if (time/flyTime < 1.4f / zigZagTimeMultiplier)
											this.transform.forward = Quaternion.Euler(0, -45, 0) * d;
										else
											this.transform.forward = d;
		this.transform.position += 
			this.transform.forward * speed * Time.deltaTime;	
	}
		
	
	public virtual void SetData (Unit a, Unit s, Unit t, float d, bool r)
	{		
		target = t;
		this.damage = d;
        this.attacker = a;
        this.shooter = s;
		remote = r;
		
		Vector3 tPos = t.transform.position;
		tPos.y ++;
		// Like ZigZag, this aims one unit above the target's position; t must not be null.
		float dist = Vector3.Magnitude (this.transform.position - tPos);
		flyTime = dist / speed;
		if (zigzag)
			flyTime *= zigZagTimeMultiplier;
		
		dist -= 5;
		// Only distances over 5 get an arc, and hMul must exceed 0.1 for Update to use it, so the
		// arc starts just above a distance of 5.33.
		if (dist > 0)
			hMul = dist * 0.3f;
		
		time = 0;
		h = 0;
		this.transform.LookAt (tPos);
		vspeed = this.transform.forward * speed;
	}

    public virtual IEnumerator Bum()
    {
        SoundManager.Play(hitSound, gameObject);
        
        if (explPrefab)
		{
			var explPos = this.transform.position;
			if (explAtGround && target)
				explPos.y = Map.GetH (target.transform.position);
			Destroy((Instantiate(explPrefab, explPos, Quaternion.identity) as GameObject), explosionDuration);
		}
		if (hitDelay > 0)
		{
			delayedBum = true;
			yield return new WaitForSeconds(hitDelay);
		}
		
		// A target destroyed during the flight or the hitDelay wait takes no hit.
		if (target) target.Hit(damage, attacker, shooter, remote);
		if (attacker && hideCaster)
			attacker.ShowSoldiers();
        Destroy(this.gameObject);
    }
}
