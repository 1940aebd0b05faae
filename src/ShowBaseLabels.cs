/*
 * Turns this object's direct children on or off to follow the labels option, checking it every
 * frame and switching only when the value changes.
 */
using System;
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class ShowBaseLabels : MonoBehaviour
{
	private bool show;

    public virtual  void Start()
    {
		show = MUI_data.Get( eCheck.labels);
        Show(show);
    }

    public virtual  void Update()
    {
		if( show != MUI_data.Get( eCheck.labels))
        {
            show = MUI_data.Get(eCheck.labels);
            Show(show);
        }
    }

    void Show(bool on)
    {
        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(on);
        }
    }
}
