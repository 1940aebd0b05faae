/*
 * Lays out one icon per unit in the local player's party, in columns of four, as children of this
 * object, and rebuilds them on request after a short delay. Start waits one frame before the first
 * build.
 */
using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using System;
using Boo.Lang;

[Serializable]
public class UI_UnitsWindow : MonoBehaviour {

    public GameObject iconPrefab;
    GameObject[] buttons;

    static public UI_UnitsWindow instance;

    static public int updateNow = -1;

    public virtual IEnumerator Start()
    {
        instance = this;
        iconPrefab.SetActive(false);
        yield return null;
        CreateButtons();
    }

    public virtual void CreateButtons()
    {

        if (buttons != null)
            foreach (var it in buttons) Destroy(it);
        buttons = null;

        var all = UnitManager.GetUnits(Party.GetLocalPlayerParty());
        if (all == null) return;

        buttons = new GameObject[all.Length];
        var i = 0;
        iconPrefab.SetActive(true);
        foreach (var u in all)
        {
            // i / 4 picks the column and i % 4 the row, with rows 1.2 apart. For example, i = 5
            // gives column 1, row 1.
            buttons[i] = (GameObject)Instantiate(iconPrefab, iconPrefab.transform.position + new Vector3((i / 4), 1.2f * (i % 4), 0) * 1.3f * MUI_data.scale, iconPrefab.transform.rotation);
            buttons[i].SendMessage("SetUnit", u);
            buttons[i].transform.localScale = buttons[i].transform.localScale * MUI_data.scale;
            buttons[i].transform.parent = transform;
            i++;
        }

        iconPrefab.SetActive(false);
    }

    public static void UpdateButtons()
    {
        updateNow = 3;
    }

    public virtual void Update()
    {
        // The counter runs 3, 2, 1, 0, so the rebuild happens on the third Update after
        // UpdateButtons, and then it rests at -1. Repeated requests only restart the count, so
        // they collapse into one rebuild.
        if (updateNow > -1) updateNow--;
        if (updateNow == 0)
            CreateButtons();
    }
}
