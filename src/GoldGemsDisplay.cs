/*
 * Refreshes the gold and gem counters once a second; time starts at 0, so the first Update prints
 * at once, and a missing text mesh is skipped.
 */
using System;
using UnityEngine;


[Serializable]
public class GoldGemsDisplay : MonoBehaviour
{
    float time;
    public TextMesh textGold;
    public TextMesh textGems;
    public virtual void Start() => time = 0;
    public virtual void Update()
    {
        if (time < Time.time)
        {
            time = Time.time + 1;
            Print();
        }
    }
    public virtual void Print()
    {
        if (textGold) textGold.text = string.Empty + Player.GetGold();
        if (textGems) textGems.text = string.Empty + Player.GetGems();
    }
}
