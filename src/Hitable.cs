/*
 * Holds a party and hit points. Hit subtracts the damage and sets anything below 1 to zero, so a
 * hit that leaves 0.5 HP makes the unit dead.
 */
using UnityEngine;

[System.Serializable]
public class Hitable : MonoBehaviour
{
	public eParty party;

	public float maxHP;

	public float HP;

	public Hitable()
	{
	}

	public virtual void Hit(float damage)
	{
		HP -= damage;
		if (!(HP >= 1f))
		{
			HP = 0f;
		}
	}

	public virtual bool IsAlive()
	{
		return HP > 0f;
	}
}
