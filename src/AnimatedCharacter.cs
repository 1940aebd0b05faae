/*
 * Drives a character's body on the map: its animations, movement, facing, step and attack sounds,
 * blood and shadow effects, and how its attacks are delivered. All behaviour runs through the
 * BodyState field, and ChangeState is the one place that switches the animation and the looping
 * step sound. MoveTo sets up a straight-line move that Update then advances each frame until the
 * time runs out and Stop returns the body to state 0. The Attack coroutines play a wind-up, hit
 * and recovery sequence that ends early if anything else changes the state meanwhile. Die plays
 * the death animation and then hides the body or leaves it in place.
 */
using UnityEngine;
using System.Collections;

public class AnimatedCharacter : generic_char
{
 
 /// <summary>
 /// Seconds from the start of the attack animation until missiles are spawned or damage is applied;
 /// the rest of the animation length is then waited out.
 /// </summary>
 public float	attackHitDelay = 0.2f;	
 public float	runSpeed = 3;
 public float	runAnimSpeed = 1.0f;
 public float	attackAnimSpeed = 1.0f;

 public Transform	missilePos;
 public GameObject	missilePrefab;
 public GameObject	missileHealingPrefab;
 public GameObject	bones;
 public GameObject	gunFire;
 /// <summary>
 /// An x component of zero or less means no shadow is created in Start.
 /// </summary>
 public Vector3		shadowScale = new Vector3(1.4f, 1.4f, 1.4f);
 
 private bool	visible = true;
 public BodyState state = BodyState.idle;
 private float	stateChangerCD = 0;	
 

 public string		animIdle = "idle_03";
 public string		animAttack = "attack_01";
 public string		animAttack2 = "";
 public string		animDeath = "death";
 public string		animDeath2 = "";
 public string		animRun = "run_fast";


 public GameObject	wreck; 
 public bool  	useBlood = true;
 /// <summary>
 /// Static, so each prefab is loaded from Resources once and then shared by every character.
 /// </summary>
 static public GameObject	shadowPrefab = null;
 static public GameObject	bloodPrefab = null;
 public bool		leaveBody = true;
 public bool		soundAtStartAtack = false;
 public eSoundFX	fireSound = eSoundFX.attack_sword;
 public eSoundFX	fireSoundInvisible = eSoundFX.none;
 
 public eSoundFX	moveSound = eSoundFX.move_human_ground;
 private AudioSource sound = null;
 
 private Vector3 	targetPos;
 private Vector3 	movePos = Vector3.zero;
 /// <summary>
 /// Positive for surface-specific step sounds; MuteSteps sets it negative, and every moveSound
 /// &gt;= 0 check then skips step audio.
 /// </summary>
 private float 		moveDist = 0.2f;
 private float 		moveTime;
 private Vector3 	moveDirection;
 private bool		raytrace;
 private float		speedMul = 1.0f;	
 private float		delayTime;	
 
 private GameObject	shadow = null; 
 
 private Unit	unit;
 
 public int 		soundOffset = 0;
 
 public override void SetVisible(bool v) { visible = v; }
 
 public override void Awake() {
  // Empty alternate animation names fall back to the main ones, so the random picks in ChangeState
  // always have a valid clip.
  if (animDeath2 == "") animDeath2 = animDeath;
  if (animAttack2 == "") animAttack2 = animAttack;
  if (gunFire)
   gunFire.SetActive(false);
 }
	
	public override void OnDisable() {
  if (sound)
   sound.Stop();
 }

 /// <summary>
 /// Any negative value turns off step sounds, because PlayOneMoveSound and ChangeState only play
 /// them when moveSound &gt;= 0.
 /// </summary>
 public override void MuteSteps() { moveSound = (eSoundFX)(-5); } 

 public override void InitUnit(Unit u) { unit = u; }
 public override Unit GetUnit() { return unit; }

	public override void Start () {
  if (!bones)  
   bones = gameObject;
			
  if (!bloodPrefab)
   bloodPrefab = (GameObject)Resources.Load("FX/FX_BloodHit");
  if (!shadowPrefab)
   shadowPrefab = (GameObject)Resources.Load("FX/FX_shadow_person");  

  if (shadowScale.x > 0) {
   // The shadow is rotated flat with x = 90, scaled, and parented to the character so it follows
   // the body and is removed in Die.
   shadow = (GameObject)Instantiate(shadowPrefab, transform.position + Vector3.up*0.2f, transform.rotation);
   Vector3 shadowAngles = shadow.transform.localEulerAngles;
   shadowAngles.x = 90;
   shadow.transform.localEulerAngles = shadowAngles;
   shadow.transform.localScale = shadowScale;
   shadow.transform.parent = transform;
  }
  
  Vector3 angles = transform.localEulerAngles;
  angles.x = 0;
  transform.localEulerAngles = angles;
  
  bones.animation[animDeath].speed = 1;
  bones.animation[animRun].wrapMode = WrapMode.Loop;
  bones.animation[animIdle].wrapMode = WrapMode.Loop;
  bones.animation[animDeath].wrapMode = WrapMode.ClampForever;
  
  // Dividing by the scale keeps the run animation in step with ground speed: with runAnimSpeed 1
  // and a local x scale of 2, the clip plays at 0.5.
  float scaleMul = 1.0f / transform.localScale.x;
  bones.animation[animRun].speed = runAnimSpeed * scaleMul;
  bones.animation[animAttack].speed = attackAnimSpeed;
  bones.animation[animAttack2].speed = attackAnimSpeed;

  stateChangerCD = 1;
  // The state is set to move first so that ChangeState(0) doesn't return early on an unchanged
  // state and actually starts the state-0 animation.
  state = BodyState.move;
  ChangeState(0);
  
  // Snaps the character onto the map height at its starting position.
  float h = Map.GetH(transform.position);
  Vector3 position = transform.position;
  position.y = h;
  transform.position = position;
 } 
	
	public override void Stop() {
	 if (!IsAlive()) return;
		// Only a moving body is switched to state 0, so an attack in progress is not cut short.
		if (state == BodyState.move) ChangeState(0);
		float h = Map.GetH(transform.position);
		Vector3 position = transform.position;
		position.y = h;
		transform.position = position;
  }  
  
	public override void SetIdle() {
	 if (!IsAlive()) return;
		if (state != BodyState.idle) ChangeState(0);
  }  
        
	public override void MoveTo (Vector3 pos) {
	 MoveTo (pos, 1, 0);
	}
	
	/// <summary>
	/// iSpeedMul scales both travel speed and duration; iDelayTime holds the body in place, still
	/// snapped to the ground, before it starts moving.
	/// </summary>
	public override void MoveTo (Vector3 pos, float iSpeedMul, float iDelayTime) {
  if (!IsAlive()) return;

  delayTime = iDelayTime;
  speedMul = iSpeedMul;

	 pos.y = Map.GetH (pos);

	 // A flying unit aimed at a noMove cube without a teleport there is raised 5 units above the
	 // ground height.
	 if (unit != null && unit.IsFlying() && Map.Get(Map.World2Cube(pos)) == eMapObject.noMove
	  && Teleport.FindTeleportAtPoint(pos) == null) {
	  pos.y += 5.0f; // fix strange problem - get enemy space after teleport
	 }
	 	 
	 Vector3 diff = pos - transform.position;
  float dist = diff.magnitude;
  // Targets under 0.3 units away are ignored, although the delay and speed multiplier set above
  // still take effect.
  if (dist < 0.3f) return;

  // The animated move only runs when the magic_debug check is on and the body is visible;
  // otherwise the unit jumps straight to the target.
  if (MUI_data.Get(eCheck.magic_debug) && visible) {		
   movePos = pos;
   moveDirection = diff / dist;
   // For example, 6 units at runSpeed 3 and speedMul 1 gives a moveTime of 2 seconds.
   moveTime = dist / (runSpeed * speedMul);
   // Faster-than-normal moves always follow the ground height each frame.
   raytrace = (speedMul > 1);
   
   // use 'raytrace' (precision) movement only near stairs/walls - because there is map glitches near them
	  eMapObject mapObject = Map.Get(Map.World2Cube(pos));
   if (mapObject == eMapObject.stairs || mapObject == eMapObject.wall) {
	   mapObject = Map.Get(Map.World2Cube(transform.position));
    if (mapObject == eMapObject.stairs || mapObject == eMapObject.wall) raytrace = true;
   }
   	   
   ChangeState(1);   
  } 
  else {
   transform.position = pos;   
   
   moveTime = 0;         
   ChangeState(0);
  }
 }
 
 public override IEnumerator TurnToDirection(Vector3 dir) { 
  if (!gameObject.activeSelf) {
   transform.rotation = Quaternion.LookRotation(dir, Vector3.up); // coroutines don't wait on inactive units 
   yield break;
  }
 
  // Turning waits until any attack finishes so it doesn't fight the facing that Update applies
  // toward targetPos.
  while (state == BodyState.attack || state == BodyState.beforeAttack)
   yield return null;
  
  if (!transform) yield break; // check if unit destroyed
  
  // Rotation eases toward dir until the dot product reaches 0.99, roughly within 8 degrees.
  while (Vector3.Dot(dir, transform.forward) < 0.99f) {		
   Quaternion targetRotation = Quaternion.LookRotation(dir, Vector3.up);                                    
   transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, Time.deltaTime*5);
   yield return null;
   if (this == null || gameObject == null) yield break; // check if unit destroyed
  }
 }

 
	public override void Update () {
  Vector3 diff;
  Quaternion targetRotation;

  if (state == BodyState.attack || state == BodyState.beforeAttack) {
   // The 0.1 offset on x keeps the look vector non-zero when the target stands on the same spot.
   diff = transform.position - targetPos + new Vector3(0.1f, 0, 0);
   diff.y = 0;
   targetRotation = Quaternion.LookRotation(-diff, Vector3.up);                                    
   transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, Time.deltaTime*5);
  } 
  else if (state == BodyState.move) {
   diff = -moveDirection; 
   diff.y = 0;
   targetRotation = Quaternion.LookRotation(-diff, Vector3.up);                                    
   transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, Time.deltaTime*10);

   delayTime -= Time.deltaTime;
   // While the start delay lasts, the body only follows the ground height and doesn't advance.
   if (delayTime > 0) {
    float h = Map.GetH(transform.position);
    Vector3 position = transform.position;
    position.y = h;
    transform.position = position;    
    return;
   }
    
   moveTime -= Time.deltaTime;
   // The step per frame uses the same runSpeed * speedMul as moveTime, so the body covers about
   // the full distance when moveTime reaches zero.
   transform.position += moveDirection * runSpeed*Time.deltaTime * speedMul;
   if (raytrace) {
    float h = Map.GetH(transform.position);
    Vector3 position = transform.position;
    position.y = h;
    transform.position = position;
   }   
   
   if (moveTime > 0) return;
   // The final snap to movePos removes the frame-rate overshoot, then Stop leaves the move state
   // and grounds the body.
   transform.position = movePos;
			Stop();
  }
 }  
 
 public override void ChangeMissilePrefab(GameObject newMissilePrefab, eSoundFX newFireSound) {
  missilePrefab = newMissilePrefab;
  // A negative sound value keeps the current fire sound.
  if (newFireSound >= 0) fireSound = newFireSound;
 }
	
	public override IEnumerator Die () {
  // Characters with a wreck prefab are replaced by it and destroyed, with no death animation.
  if (wreck) {
   Instantiate(wreck, transform.position, transform.rotation);
   Destroy(gameObject);
   yield break;
  }
  
	 if (state == BodyState.dead) yield break;
		// Blood and shadow removal happen before the state turns dead, because after that
		// ChangeState ignores every request.
		Hit();
	
	 if (shadow) Destroy(shadow);

			// Integer Random.Range excludes the upper bound, so the body is turned by -90 to 89
			// degrees for variety.
			transform.Rotate(0,Random.Range(-90,90), 0);
			ChangeState((int)BodyState.dead);
			
			yield return new WaitForSeconds(bones.animation[animDeath].length);
			// After the death clip ends the body stays visible only if leaveBody is set and the
			// bodies check is on.
			gameObject.SetActive(leaveBody && MUI_data.Get(eCheck.bodies));
  }
	
	public override void OnEnable () {
  if (!bones) bones = gameObject;

	 // Re-enabling restores the pose: a dead body jumps to 0.1 seconds before the end of its death
	 // clip, and an idle one starts at a random point so idle characters don't animate in sync.
	 if (state == BodyState.dead) {
	  bones.animation.Play(animDeath);
	  bones.animation[animDeath].time = bones.animation[animDeath].length-0.1f;
	 }
  else if (state == BodyState.idle) {
	  bones.animation.Play(animIdle);
	  bones.animation[animIdle].time = Random.Range(0,bones.animation[animIdle].length-0.1f);
	 }
 
	}
	
	public override bool IsAlive() {
		return state != BodyState.dead;
	}
		
	public override void Hit() { 
	 if (useBlood)
	  Destroy((GameObject)Instantiate(bloodPrefab, transform.position + new Vector3(0, 1, 0), transform.rotation), 0.5f);
	}
	
	public override void PlayOneMoveSound(float delay) {	 
	 // playsound only if moveSound >= 0, otherwise movement sound muted
  if (moveSound >= 0) {
   int soundType = Map.GetSoundType(Map.World2Cube(transform.position));		
   // The surface type from the map is added to the base sound value to pick the matching step
   // sound, which is faded out after the given delay.
   AudioSource stepSound = SoundManager.PlayLooped((eSoundFX)(moveSound + soundType), gameObject);
		 SoundManager.FadeOutDelayed(stepSound, 0.7f, delay);
  }
 }
	 
	public override void ChangeState (int newState) {
					
  // Re-entering move while already moving keeps the loop running and only swaps it when the
  // surface sound type under the body has changed.
  if (newState == (int)BodyState.move && state == (BodyState)newState && sound && moveSound >= 0) {
   int oldSoundOffset = soundOffset;
	  soundOffset = Map.GetSoundType(Map.World2Cube(transform.position));
	    
	  if (soundOffset != oldSoundOffset) {
			 sound.Stop();
	   sound = SoundManager.PlayLooped((eSoundFX)(moveSound + soundOffset), gameObject);
   }
   return;
  }
			
  // A dead body never changes state again, and a request for the current state does nothing.
  if (state == (BodyState)newState || state == BodyState.dead) return;
		
	 // Any looping step sound fades out on every real state change; only the move case starts a
	 // new one.
	 if (sound)
	  SoundManager.FadeOut(sound, 0.7f);
	 sound = null;
			
  state = (BodyState)newState;
			
		switch (state) {
			 case BodyState.idle :
			  		 bones.animation.CrossFade(animIdle, 0.3f);					  
					 break;
			 			    
			 case BodyState.afterAttack :			    
					 bones.animation.Play(animIdle);
					 break;
					 			    
			 case BodyState.move :
			  		 bones.animation.CrossFade(animRun, 0.3f);			  		 
			  		 if (moveSound >= 0 && visible) {
						  soundOffset = Map.GetSoundType(Map.World2Cube(transform.position));
					   sound = SoundManager.PlayLooped((eSoundFX)(moveSound + soundOffset), gameObject);
					  }
					  break;
			
 		 case BodyState.attack :
		   if (Random.Range(0, 100) < 50)
		    bones.animation.CrossFade(animAttack, 0.1f);
			  else 
			   bones.animation.CrossFade(animAttack2, 0.1f);
			  break;
			  
			 case BodyState.dead :
		   // In 40% of deaths animDeath itself is replaced, so the wait in Die and the pose in
		   // OnEnable use the same clip that was chosen.
		   if (Random.Range(0, 100) < 40) animDeath = animDeath2;
					 bones.animation.CrossFade(animDeath, 0.3f);
					 break;				   			    
		}		
	}					

	/// <summary>
	/// damageArray is read at the same index as defenderArray, and defenderArray[0] sets the
	/// facing, so at least one defender is expected.
	/// </summary>
	public override IEnumerator Attack (Unit attacker, Unit[] defenderArray, float[] damageArray, bool healing, bool remote) {
	 // Only attack and dead block a new attack; a call during beforeAttack starts a second
	 // sequence.
	 if (state == BodyState.attack || state == BodyState.dead) yield break;

	 Unit firstDefender = defenderArray[0];
	 targetPos = firstDefender.transform.position;
  GameObject misPrefab = missilePrefab;
  if (healing && missileHealingPrefab) misPrefab = missileHealingPrefab;
	 
	 // When the magic_debug check is off and the body is visible, the attack resolves at once with
	 // no animation or state change.
	 if (!MUI_data.Get(eCheck.magic_debug) && visible) {
	  Vector3 diff = transform.position - targetPos + new Vector3(0.1f, 0, 0);
	  diff.y = 0;
	  transform.rotation = Quaternion.LookRotation(-diff, Vector3.up);		

   PlayAttackSound();
   if (gunFire) {
    gunFire.SetActive(true);
    gunFire.SendMessage("Fire", SendMessageOptions.DontRequireReceiver);
   }

   if (misPrefab) {	  
    for (int i = 0; i < defenderArray.Length; i++) {
     if (!defenderArray[i] || !attacker) continue;
    
		   GameObject missileObject = (GameObject)Instantiate(misPrefab, missilePos.position, missilePos.rotation);
     if (missileObject) {
			    Missile missile = (Missile)missileObject.GetComponent(typeof(Missile));
			    missile.SetData(attacker, attacker, defenderArray[i], damageArray[i], remote);
			   }
    }
   }
   else {
    for (int i = 0; i < defenderArray.Length; i++)
     defenderArray[i].Hit(damageArray[i], attacker, attacker, remote);
   }
   
   yield break; // skip animation in debug mode
  }
  
  // The sequence is a 0.5 second wind-up, then attackHitDelay until the hit, then the rest of the
  // attack clip before returning to idle.
  ChangeState((int)BodyState.beforeAttack);
  yield return new WaitForSeconds(0.5f);
  ChangeState((int)BodyState.attack);  
  if (soundAtStartAtack)  PlayAttackSound();
  yield return new WaitForSeconds(attackHitDelay);
 	 // Any state change during the waits, such as TurnTo, a move or death, ends the attack without
 	 // dealing damage.
 	 if (state != BodyState.attack) yield break;

	 if (unit && attacker) {
	 
   if (!soundAtStartAtack) PlayAttackSound();
	  if (gunFire) {
	   gunFire.SetActive(true);
    gunFire.SendMessage("Fire", SendMessageOptions.DontRequireReceiver);
	  }
   
   if (misPrefab) {
	  
 		 for (int i = 0; i < defenderArray.Length; i++)
 		 if (!defenderArray[i] || !attacker) {
 		  continue;
 		 } else {
				 GameObject missileObject = (GameObject)Instantiate(misPrefab, missilePos.position, missilePos.rotation);
				 if (missileObject) {			  			
					 Missile missile = (Missile)missileObject.GetComponent(typeof(Missile));
					 missile.SetData(attacker, attacker, defenderArray[i], damageArray[i], remote);
					 // Missiles are spawned 10 ms apart, so defenders are not all hit by
					 // overlapping projectiles.
					 yield return new WaitForSeconds(0.010f); // add shoot procedure
				 }
		  }
	  } else {

	   for (int i = 0; i < defenderArray.Length; i++)
     if (defenderArray[i]) defenderArray[i].Hit(damageArray[i], attacker, attacker, remote);
	  }

  }

  // The recovery wait uses the length of animAttack even when animAttack2 was played; with a 1.0
  // second clip and a 0.2 delay it waits 0.8 seconds.
  float afterHitTime = bones.animation[animAttack].length - attackHitDelay;
  yield return new WaitForSeconds(afterHitTime);
 	if (state != BodyState.attack) yield break;

	ChangeState((int)BodyState.idle);
  
	}
	
 /// <summary>
 /// Single-target form of the sequence above, with one damage value and no per-missile spacing.
 /// </summary>
 public override IEnumerator Attack (Unit attacker, Unit target, float damage, bool healing, bool remote) {	
	 if (state == BodyState.attack || state == BodyState.dead) yield break;

	 targetPos = target.transform.position;
  GameObject misPrefab = missilePrefab;
  if (healing && missileHealingPrefab) misPrefab = missileHealingPrefab;
	 	 
	 if (!MUI_data.Get(eCheck.magic_debug) && visible) {
	  Vector3 diff = transform.position - targetPos + new Vector3(0.1f, 0, 0);
	  diff.y = 0;
	  transform.rotation = Quaternion.LookRotation(-diff, Vector3.up);		

   PlayAttackSound();
   if (gunFire) {
    gunFire.SetActive(true);
    gunFire.SendMessage("Fire", SendMessageOptions.DontRequireReceiver);
   }

   if (misPrefab) {	  
		  GameObject missileObject = (GameObject)Instantiate(misPrefab, missilePos.position, missilePos.rotation);
    if (missileObject) {
		    Missile missile = (Missile)missileObject.GetComponent(typeof(Missile));
		    missile.SetData(attacker, attacker, target, damage, remote);
		   }
   }
   else {	      
     target.Hit(damage, attacker, attacker, remote); // damage immediately
	   }
   
   yield break; // skip animation in debug mode
  }
  
  ChangeState((int)BodyState.beforeAttack);
  yield return new WaitForSeconds(0.5f);
  ChangeState((int)BodyState.attack);  
  if (soundAtStartAtack)  PlayAttackSound();
  yield return new WaitForSeconds(attackHitDelay);
 	 if (state != BodyState.attack) yield break; // unit was interrupted during attack

	 // If the target or attacker was destroyed during the wind-up, no hit is dealt but the
	 // recovery wait still runs.
	 if (target && attacker) {
	 
   if (!soundAtStartAtack) PlayAttackSound();
	  if (gunFire) {
	   gunFire.SetActive(true);
    gunFire.SendMessage("Fire", SendMessageOptions.DontRequireReceiver);
	  }
   
   if (misPrefab) {
	  		 
		  GameObject missileObject = (GameObject)Instantiate(misPrefab, missilePos.position, missilePos.rotation);
			 if (missileObject) {			  			
				 Missile missile = (Missile)missileObject.GetComponent(typeof(Missile));
				 missile.SetData(attacker, attacker, target, damage, remote);
			 }
	  } else {	      
      target.Hit(damage, attacker, attacker, remote); // damage immediately
	  }

  }
  
  float afterHitTime = bones.animation[animAttack].length - attackHitDelay; // play hit animation till end
  yield return new WaitForSeconds(afterHitTime);
 	if (state != BodyState.attack) yield break; 

	ChangeState((int)BodyState.idle);
  }
	
 public override void PlayAttackSound() {
  // An inactive object uses fireSoundInvisible when one is set, and fireSound otherwise.
  if (!gameObject.activeSelf && fireSoundInvisible != eSoundFX.none)
   SoundManager.Play(fireSoundInvisible, gameObject);
  else 
   SoundManager.Play(fireSound, gameObject);
 }
	
	public override void Show(bool b) {
	 bones.renderer.enabled = b;
	}
	
	public override float GetMissileTime(float dist) {
		// Flight time is distance over the missile prefab's speed, e.g. 10 units at speed 20 gives
		// 0.5 seconds; with no missile prefab it is 0.
		return (missilePrefab == null) ? 0 : dist/((Missile)missilePrefab.GetComponent(typeof(Missile))).speed;
	}
	
	public override float GetAttackTime() {
		// This covers only the delay to the hit, not the 0.5 second wind-up before it.
		return attackHitDelay;
	}
 
	public override void TurnTo(Vector3 pos)
	{
		if (state == BodyState.dead) return;
		
	 // Forcing idle first also ends a running Attack coroutine at its next state check, then the
	 // body snaps to face pos.
	 ChangeState((int)BodyState.idle);			

		Vector3 diff = transform.position - pos + new Vector3(0.1f, 0, 0);
		diff.y = 0;
		transform.rotation = Quaternion.LookRotation(-diff, Vector3.up);						
	}
}
