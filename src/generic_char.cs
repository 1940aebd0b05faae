using UnityEngine;
using System.Collections;

/// <summary>
/// A soldier's body on the map: what a Unit asks of each of its soldiers (move, turn, attack, die,
/// show). AnimatedCharacter is the one kind of body there is.
/// </summary>
[System.Serializable]
public abstract class generic_char : MonoBehaviour
{
	public abstract void Awake();
	public abstract void Start();
	public abstract void OnEnable();
	public abstract void OnDisable();
	public abstract void Update();

	public abstract void InitUnit(Unit u);
	public abstract Unit GetUnit();
	public abstract void SetVisible(bool v);
	public abstract void Show(bool b);
	public abstract bool IsAlive();
	public abstract void ChangeState(int newState);
	public abstract void SetIdle();
	public abstract void Stop();

	public abstract void MoveTo(Vector3 pos);
	public abstract void MoveTo(Vector3 pos, float speedMul, float delayTime);
	public abstract void MuteSteps();
	public abstract void PlayOneMoveSound(float delay);
	public abstract void TurnTo(Vector3 pos);
	public abstract IEnumerator TurnToDirection(Vector3 dir);

	public abstract IEnumerator Attack(Unit attacker, Unit target, float damage, bool healing, bool remote);
	public abstract IEnumerator Attack(Unit attacker, Unit[] defenders, float[] damages, bool healing, bool remote);
	public abstract float GetAttackTime();
	public abstract float GetMissileTime(float dist);
	public abstract void ChangeMissilePrefab(GameObject missilePrefab, eSoundFX fireSound);
	public abstract void PlayAttackSound();
	public abstract void Hit();
	public abstract IEnumerator Die();
}
