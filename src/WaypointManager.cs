/*
 * Gathers the Waypoint components under this object once at Start. It then turns a unit's position
 * into a move target along the linked waypoint chain. The target depends on the nearest active
 * waypoint and the unit's party.
 */
using System;
using UnityEngine;

[Serializable]
public class WaypointManager : MonoBehaviour
{
	private Waypoint[] waypoints;
	[NonSerialized]
	public static WaypointManager instance;

	public virtual void Awake()
	{
		instance = this;
	}

	public virtual void Start()
	{
		// Passing true includes inactive waypoints. The active check happens later, at query time,
		// so waypoints enabled afterwards still count.
		Component[] wpComps = GetComponentsInChildren(typeof(Waypoint), true);
		waypoints = new Waypoint[wpComps.Length];
		for (int i = 0; i < wpComps.Length; i++)
			waypoints[i] = (Waypoint)wpComps[i];
	}

	public static Waypoint FindBestWaypoint(Unit u)
	{
		Waypoint nearest = null;
		float minDist = float.PositiveInfinity;
		float dist;
		Waypoint waypoint = null;
		int i = 0;
		Waypoint[] all = instance.waypoints;
		for (int count = all.Length; i < count; i++)
		{
			waypoint = all[i];
			if (waypoint == null || !waypoint.gameObject.activeSelf)
				continue;

			// Squared distance orders waypoints the same as true distance without a square root.
			// Returns null when no active waypoint exists.
			dist = (u.transform.position - waypoint.gameObject.transform.position).sqrMagnitude;
			if (dist < minDist)
			{
				nearest = waypoint;
				minDist = dist;
			}
		}

		return nearest;
	}

	public static Vector3 FindBestMovePos(Unit u)
	{
		Waypoint bestWP = FindBestWaypoint(u);
		Vector3 movePos;
		// Friends head to the nearest waypoint's next, and enemies and aggressive creatures head
		// to its prev. Other parties stay at u.pos, as does any unit without a usable link.
		if (bestWP == null)
			movePos = u.pos;
		else if (u.party == eParty.friend && bestWP.next != null)
			movePos = Map.World2Cube(bestWP.next.gameObject.transform.position);
		else if (u.party == eParty.enemy || u.party == eParty.creatureAggressive) 
		{ 
			if (bestWP.prev != null)
				movePos = Map.World2Cube(bestWP.prev.gameObject.transform.position); 
			else
				movePos = u.pos; 
		}
		else movePos = u.pos;

		return movePos;
	}

	public virtual void Main()
	{
	}
}
