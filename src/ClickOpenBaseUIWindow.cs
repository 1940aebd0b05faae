/*
 * Opens the configured base UI window on click, but only while the in-game UI is visible.
 */
using System;
using UnityEngine;

[Serializable]
public class ClickOpenBaseUIWindow : MonoBehaviour
{
	public eBaseUIWindow windowType;

	public virtual void Click()
	{
		if (UI_Ingame.IsVisible())
		{
			UI_Base.ShowUIWindow(this.windowType);
		}
	}
}
