/*
 * Holds inspector values: a scroll to add, defaulting to none, and a victory flag.
 */
using UnityEngine;

[System.Serializable]
public class GAME_HELPER : MonoBehaviour
{
	public eScroll addScroll;

	public bool victory;

	public GAME_HELPER()
	{
		addScroll = eScroll.none;
	}
}
