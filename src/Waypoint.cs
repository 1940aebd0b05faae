/*
 * Draws a green sphere of radius one at each waypoint in the editor, with lines to its linked
 * previous and next waypoints.
 */
using System;
using UnityEngine;

[Serializable]
public class Waypoint : MonoBehaviour
{
	public GameObject prev;
	public GameObject next;

	public virtual void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(transform.position, 1);
		if (prev)
			Gizmos.DrawLine(transform.position, prev.transform.position);
		if (next)
			Gizmos.DrawLine(transform.position, next.transform.position);
	}

	public virtual void Main()
	{
	}
}
