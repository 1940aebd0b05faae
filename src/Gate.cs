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

	private int state;

	private Vector3[] pos;

	public Gate()
	{
	}

	static Gate()
	{
	}

	/// <summary>
	/// Fills the first empty slot of a fixed 128 array; further gates are silently not registered.
	/// </summary>
	public static void AddGate(Gate g)
	{
		if (gates == null)
		{
			gates = new Gate[128];
			num = 0;
		}
		int i = 0;
		Gate[] array = gates;
		int length = array.Length;
		while (i < length)
		{
			if (!(bool)array[i])
			{
				array[i] = g;
				break;
			}
			int num2 = i;
			i = num2 + 1;
		}
	}

	public static void StartTurn(eParty p)
	{
		if (gates == null)
		{
			return;
		}
		int i = 0;
		Gate[] array = gates;
		int length = array.Length;
		while (i < length)
		{
			if ((bool)array[i])
			{
				array[i].StartTurnInternal(p);
			}
			int num = i;
			i = num + 1;
		}
	}

	/// <summary>
	/// Two '@'-terminated fields per gate, party then HP truncated to int, e.g. "2@150@0@80@".
	/// </summary>
	public static string GetSaveString()
	{
		string text = string.Empty;
		Gate[] array = Object.FindObjectsOfType(typeof(Gate)) as Gate[];
		if (array != null)
		{
			int i = 0;
			Gate[] array2 = array;
			int length = array2.Length;
			while (i < length)
			{
				if ((bool)array2[i])
				{
					int value = (int)array2[i].unit.party;
					text = text + value + "@";
					value = (int)array2[i].unit.HP;
					text = text + value + "@";
				}
				int num = i;
				i = num + 1;
			}
		}
		return text;
	}

	/// <summary>
	/// Gates are matched by FindObjectsOfType order, so save and load rely on that order staying
	/// the same.
	/// </summary>
	public static void LoadFromString(string str)
	{
		if (str.Length < 4)
		{
			return;
		}
		string[] array = str.Split(new char[1] { "@"[0] });
		Gate[] array2 = Object.FindObjectsOfType(typeof(Gate)) as Gate[];
		if (array2 == null)
		{
			return;
		}
		for (int i = 0; i < ((System.Array)array2).Length; i++)
		{
			// The trailing '@' leaves an empty last element, so a pair is read only while both
			// fields exist.
			if (i * 2 >= array.Length - 1)
			{
				break;
			}
			array2[i].ChangeParty((eParty)int.Parse(array[i * 2]), false);
			array2[i].unit.HP = float.Parse(array[i * 2 + 1], NumberStyles.Any, CultureInfo.InvariantCulture);
			Debug.Log("Loaded gate hp: " + array2[i].unit.HP + "  from: " + array[i * 2 + 1]);
		}
	}

	public virtual IEnumerator Start()
	{
		AddGate(this);
		pos = new Vector3[3];
		pos[0] = Map.World2Cube(transform.position);
		// Samples the gate cell and the two cells ahead of it to the left and right; a unit
		// standing on any of these captures the gate.
		pos[1] = Map.World2Cube(transform.position + transform.forward * 5f + transform.right * 2.5f);
		pos[2] = Map.World2Cube(transform.position + transform.forward * 5f - transform.right * 2.5f);
		yield return null;
		StartCoroutine_Auto(CheckHP());
	}

	private void ChangeParty(eParty p, bool remote)
	{
		// Remote changes always apply; local ones are skipped if the party is unchanged, so
		// nothing is re-broadcast.
		if (!remote && p == unit.party)
		{
			return;
		}
		if ((bool)MultiplayerGame.instance)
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
		if (!remote && (bool)MultiplayerGame.instance)
		{
			// Only local changes are sent, so remote echoes don't loop.
			MultiplayerGame.instance.SendGateChangedParty(Map.World2Cube(transform.position), p);
		}
	}

	public virtual void OnRemoteGateChangedParty(eParty party)
	{
		Gate gate = this;
		gate.ChangeParty(party, true);
	}

	public static void OnRemoteGateChangedParty(Vector3 pos, eParty party)
	{
		if (gates == null)
		{
			Debug.LogError("No gates");
			return;
		}
		int i = 0;
		Gate[] array = gates;
		int length = array.Length;
		while (i < length)
		{
			// Matches by cube position with a squared tolerance of 0.5.
			if (!((bool)array[i] && !(Vector3.SqrMagnitude(Map.World2Cube(array[i].transform.position) - pos) >= 0.5f)))
			{
				int num = i;
				i = num + 1;
				continue;
			}
			array[i].OnRemoteGateChangedParty(party);
			return;
		}
		Debug.LogError("Gate not fount at " + pos.x.ToString() + "," + pos.y.ToString() + "," + pos.z.ToString());
	}

	private void StartTurnInternal(eParty p)
	{
		Gate gate = this;
		// A destroyed gate stays open permanently.
		if (!unit.IsAlive())
		{
			gate.OpenGate();
			return;
		}
		for (int i = 0; i < pos.Length; i++)
		{
			Unit unitAt = UnitManager.GetUnitAt(pos[i]);
			// The rage party never captures gates.
			if ((bool)unitAt && unitAt != unit && unitAt.party != eParty.rage)
			{
				gate.ChangeParty(unitAt.party, false);
				break;
			}
		}
		// In multiplayer the gate closes only for enemies of its owner; in single player it closes
		// only when the enemy party is on one side.
		if ((bool)MultiplayerGame.instance)
		{
			if (p == unit.party)
			{
				gate.OpenGate();
			}
			else
			{
				if (unit.party == eParty.neutral)
				{
					gate.OpenGate();
				}
				else
				{
					if (!Party.AreEnemies((int)p, (int)unit.party))
					{
						gate.OpenGate();
					}
					else
					{
						gate.CloseGate();
					}
				}
			}
		}
		else if (p == unit.party)
		{
			gate.OpenGate();
		}
		else
		{
			if (unit.party == eParty.neutral)
			{
				gate.OpenGate();
			}
			else
			{
				if (unit.party != eParty.enemy && p != eParty.enemy)
				{
					gate.OpenGate();
				}
				else
				{
					gate.CloseGate();
				}
			}
		}
	}

	private void OpenGate()
	{
		// State 3 locks the gate; 1 is opening, 2 is closing, 0 is idle.
		if (state != 3)
		{
			state = 1;
			unit.HideGate();
		}
	}

	private void CloseGate()
	{
		Gate gate = this;
		if (state != 3)
		{
			// Opens first, then closes only if the gate cell is free, so a unit standing in the
			// gateway is never trapped under the bars.
			gate.OpenGate();
			Unit unitAt = UnitManager.GetUnitAt(pos[0]);
			if (!(bool)unitAt || unitAt == unit)
			{
				state = 2;
				unit.ShowGate();
			}
		}
	}

	public virtual IEnumerator CheckHP()
	{
		// The initial delay gives HP time to be restored by loading before polling starts.
		yield return new WaitForSeconds(5f);
		while ((bool)unit && unit.HP > 0)
		{
			yield return new WaitForSeconds(1f);
		}
		bars.renderer.enabled = false;
	}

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
				// The bars move at one unit per second between y 0 and y 2.
				float num = bars.transform.localPosition.y + Time.deltaTime;
				Vector3 localPosition = bars.transform.localPosition;
				float num2 = (localPosition.y = num);
				Vector3 vector = (bars.transform.localPosition = localPosition);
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
					float num3 = bars.transform.localPosition.y - Time.deltaTime;
					Vector3 localPosition2 = bars.transform.localPosition;
					float num4 = (localPosition2.y = num3);
					Vector3 vector2 = (bars.transform.localPosition = localPosition2);
				}
				else
				{
					state = 0;
				}
			}
		}
	}
}
