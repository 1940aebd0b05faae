/*
 * Fills an action window with a text and the local nation's icon, then fits a background behind
 * it; Init is a coroutine that waits one frame before doing the layout.
 */
using System;
using UnityEngine;


[Serializable]
public class ActionWindow : MonoBehaviour
{
    public TextMesh text;
    public Transform bkg;
    public Transform icon;
    public Material[] icons;
    public virtual System.Collections.IEnumerator Init(string t)
    {
        yield return null;
        icon.renderer.material = icons[(int)WorldManager.GetOurNation()];
        text.text = t;
        text.gameObject.SendMessage("BreakNow");
        Vector3 size = text.renderer.bounds.size / MUI_data.scale;
        // Two units of margin: text 4 tall gives a background scale of 6 centred at 3, with the
        // icon at 4.7.
        float h = size.y + 2.0f;
        var bkgScale = bkg.transform.localScale; bkgScale.y = h; bkg.transform.localScale = bkgScale;
        var bkgPosition = bkg.transform.localPosition; bkgPosition.y = h / 2; bkg.transform.localPosition = bkgPosition;
        bkg.gameObject.SendMessage("Calculate");
        var iconPosition = icon.localPosition; iconPosition.y = h - 1.3f; icon.localPosition = iconPosition;

    }
}
