/*
 * Runs gates. Each Gate registers in a static 128-slot table. At every turn start, a gate can be
 * captured by a non-rage unit standing on it or just in front of it, and then opens or closes
 * depending on whose turn begins. OpenGate and CloseGate set a state that Update uses to slide the
 * bars up to 2 or down to 0. Captures are announced to the local player, and in multiplayer they
 * are sent to other players, who find the gate by its cube position. Save strings store each
 * gate's party and HP in scene-search order.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Gate : MonoBehaviour
{
	public Transform bars;

	public Unit unit;

	[System.NonSerialized]
	public static Gate[] gates;

	[System.NonSerialized]
	public static int num;

	/// <summary>
	/// Values: 1 means the bars are rising, 2 means they are lowering, and 0 means idle. A value of
	/// 3 makes OpenGate and CloseGate do nothing.
	/// </summary>
	private int state;

	/// <summary>
	/// These are the cells checked for capturing units: the gate's own cell, and two cells 5 units
	/// forward and 2.5 units to either side.
	/// </summary>
	private Vector3[] pos;

	public Gate()
	{
	}

	static Gate()
	{
	}

	/// <summary>
	/// The table is created on the first call. A gate goes into the first empty slot, which
	/// includes slots whose gate was destroyed, because Unity's bool test is false for destroyed
	/// objects. If all 128 slots are taken, the gate is not added.
	/// </summary>
	public static void AddGate(Gate g)
	{
		if (gates == null)
		{
			gates = new Gate[128];
			num = 0;
		}
		int i = 0;
		Gate[] all = gates;
		int length = all.Length;
		while (i < length)
		{
			if (!all[i])
			{
				all[i] = g;
				break;
			}
			i++;
		}
	}

	public static void StartTurn(eParty p)
	{
		if (gates == null)
		{
			return;
		}
		int i = 0;
		Gate[] all = gates;
		int length = all.Length;
		while (i < length)
		{
			if (all[i])
			{
				all[i].StartTurnInternal(p);
			}
			i++;
		}
	}

	/// <summary>
	/// Each gate contributes party@hp@, with HP truncated to an int. Two gates give, for example,
	/// "1@50@0@100@". LoadFromString matches fields to gates by the same search order.
	/// </summary>
	public static string GetSaveString()
	{
		string save = string.Empty;
		Gate[] found = Object.FindObjectsOfType(typeof(Gate)) as Gate[];
		if (found != null)
		{
			int i = 0;
			int length = found.Length;
			while (i < length)
			{
				if (found[i])
				{
					int value = (int)found[i].unit.party;
					save = save + value + "@";
					value = (int)found[i].unit.HP;
					save = save + value + "@";
				}
				i++;
			}
		}
		return save;
	}

	public static void LoadFromString(string str)
	{
		// Strings shorter than 4 characters, including the empty string, are ignored.
		if (str.Length < 4)
		{
			return;
		}
		string[] fields = str.Split('@');
		Gate[] found = Object.FindObjectsOfType(typeof(Gate)) as Gate[];
		if (found == null)
		{
			return;
		}
		for (int i = 0; i < found.Length; i++)
		{
			// The trailing '@' leaves an empty last field, so "1@50@0@100@" splits into five
			// fields and loads two gates. Gates beyond the saved count keep their current state.
			if (i * 2 >= fields.Length - 1)
			{
				break;
			}
			// Loading passes remote as false, so a changed party is announced and, in multiplayer,
			// sent to other players.
			found[i].ChangeParty((eParty)int.Parse(fields[i * 2]), false);
			found[i].unit.HP = float.Parse(fields[i * 2 + 1], NumberStyles.Any, CultureInfo.InvariantCulture);
			Debug.Log("Loaded gate hp: " + found[i].unit.HP + "  from: " + fields[i * 2 + 1]);
		}
	}

	public virtual IEnumerator Start()
	{
		AddGate(this);
		pos = new Vector3[3];
		pos[0] = Map.World2Cube(transform.position);
		pos[1] = Map.World2Cube(transform.position + transform.forward * 5f + transform.right * 2.5f);
		pos[2] = Map.World2Cube(transform.position + transform.forward * 5f - transform.right * 2.5f);
		yield return null;
		StartCoroutine_Auto(CheckHP());
	}

	/// <summary>
	/// A local change to the gate's current party is skipped, while a remote change always applies.
	/// In multiplayer the message reports a local capture or names the capturer. Otherwise it
	/// reports a loss if the gate belonged to the local player, or a capture if the new party is
	/// the local player's. Only local changes are sent, so a received change is not echoed back.
	/// </summary>
	private void ChangeParty(eParty p, bool remote)
	{
		if (!remote && p == unit.party)
		{
			return;
		}
		if (MultiplayerGame.instance)
		{
			if (Party.IsLocalPlayerParty(p))
			{
				Message.Show("tGateCaptured", 10f);
			}
			else if (MultiplayerGame.instance.FindPlayerByParty(p) != null)
			{
				Message.Show(Trl.GetFormat("tNetGateCapturedBy", MultiplayerGame.GetNameWithClan(MultiplayerGame.instance.FindPlayerByParty(p))), 10f);
			}
		}
		else if (Party.IsLocalPlayerParty(unit))
		{
			Message.Show("tGateLost", 10f);
		}
		else if (Party.IsLocalPlayerParty(p))
		{
			Message.Show("tGateCaptured", 10f);
		}
		unit.SetParty(p);
		if (!remote && MultiplayerGame.instance)
		{
			MultiplayerGame.instance.SendGateChangedParty(Map.World2Cube(transform.position), p);
		}
	}

	public virtual void OnRemoteGateChangedParty(eParty party)
	{
		ChangeParty(party, true);
	}

	public static void OnRemoteGateChangedParty(Vector3 pos, eParty party)
	{
		if (gates == null)
		{
			Debug.LogError("No gates");
			return;
		}
		int i = 0;
		Gate[] all = gates;
		int length = all.Length;
		while (i < length)
		{
			// A gate matches when its cube position is within squared distance 0.5 of the sent
			// position. Only the first match is used.
			if (!(all[i] && !(Vector3.SqrMagnitude(Map.World2Cube(all[i].transform.position) - pos) >= 0.5f)))
			{
				i++;
				continue;
			}
			all[i].OnRemoteGateChangedParty(party);
			return;
		}
		Debug.LogError("Gate not fount at " + pos.x.ToString() + "," + pos.y.ToString() + "," + pos.z.ToString());
	}

	/// <summary>
	/// A gate whose unit is dead simply opens. Otherwise the first unit found on the three cells
	/// that is neither the gate's unit nor rage captures it. The gate then opens on its own party's
	/// turn and whenever it is neutral. In multiplayer it closes only to parties that
	/// Party.AreEnemies reports as enemies. In single player it closes when either side is the
	/// enemy party.
	/// </summary>
	private void StartTurnInternal(eParty p)
	{
		if (!unit.IsAlive())
		{
			OpenGate();
			return;
		}
		for (int i = 0; i < pos.Length; i++)
		{
			Unit unitAt = UnitManager.GetUnitAt(pos[i]);
			if (unitAt && unitAt != unit && unitAt.party != eParty.rage)
			{
				ChangeParty(unitAt.party, false);
				break;
			}
		}
		if (MultiplayerGame.instance)
		{
			if (p == unit.party)
			{
				OpenGate();
			}
			else
			{
				if (unit.party == eParty.neutral)
				{
					OpenGate();
				}
				else
				{
					if (!Party.AreEnemies((int)p, (int)unit.party))
					{
						OpenGate();
					}
					else
					{
						CloseGate();
					}
				}
			}
		}
		else if (p == unit.party)
		{
			OpenGate();
		}
		else
		{
			if (unit.party == eParty.neutral)
			{
				OpenGate();
			}
			else
			{
				if (unit.party != eParty.enemy && p != eParty.enemy)
				{
					OpenGate();
				}
				else
				{
					CloseGate();
				}
			}
		}
	}

	private void OpenGate()
	{
		if (state != 3)
		{
			state = 1;
			unit.HideGate();
		}
	}

	/// <summary>
	/// CloseGate first calls OpenGate, so the bars rise if another unit stands on the gate's own
	/// cell. State becomes 2 only when that cell is empty or holds the gate's own unit.
	/// </summary>
	private void CloseGate()
	{
		if (state != 3)
		{
			OpenGate();
			Unit unitAt = UnitManager.GetUnitAt(pos[0]);
			if (!unitAt || unitAt == unit)
			{
				state = 2;
				unit.ShowGate();
			}
		}
	}

	/// <summary>
	/// After a 5-second grace period, checks once a second until the unit is gone or its HP is 0 or
	/// below, then hides the bars.
	/// </summary>
	public virtual IEnumerator CheckHP()
	{
		yield return new WaitForSeconds(5f);
		while (unit && unit.HP > 0)
		{
			yield return new WaitForSeconds(1f);
		}
		bars.renderer.enabled = false;
	}

	/// <summary>
	/// Nothing moves while the unit is missing or its HP is below 1. The bars move one unit per
	/// second. Raising stops once y reaches 2 and lowering stops once y reaches 0, and either one
	/// returns state to 0.
	/// </summary>
	public virtual void Update()
	{
		if (!unit || 1 > unit.HP)
		{
			return;
		}
		if (state == 1)
		{
			if (!(bars.transform.localPosition.y >= 2f))
			{
				float newY = bars.transform.localPosition.y + Time.deltaTime;
				Vector3 localPosition = bars.transform.localPosition;
				localPosition.y = newY;
				bars.transform.localPosition = localPosition;
			}
			else
			{
				state = 0;
			}
		}
		else
		{
			if (state == 2)
			{
				if (!(bars.transform.localPosition.y <= 0f))
				{
					float newY = bars.transform.localPosition.y - Time.deltaTime;
					Vector3 localPosition = bars.transform.localPosition;
					localPosition.y = newY;
					bars.transform.localPosition = localPosition;
				}
				else
				{
					state = 0;
				}
			}
		}
	}
}
