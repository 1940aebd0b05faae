/*
 * Serializable pair of a scroll id and the owned count; CloneFrom copies both.
 */
using UnityEngine;

using Boo.Lang;

[System.Serializable]
public class ScrollData
{
	public eScroll id;		// already sorted
	public int amount;
	
	public virtual void CloneFrom(ScrollData sd)
	{		
		this.id = sd.id;
		this.amount = sd.amount;
	}
}
