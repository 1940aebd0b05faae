/*
 * Applies the configured scroll to the Unit on the same object on the first Update, then removes
 * itself, so the scroll is added once; eScroll.none or a missing Unit adds nothing.
 */
using UnityEngine;


[System.Serializable]
public class AddScrollOnStart : MonoBehaviour
{
    public eScroll scroll = eScroll.none;
    public int duration;
    public int param1;
    public virtual void Update()
    {
        OnUnitInitialized((Unit)this.GetComponent(typeof(Unit)));
        UnityEngine.Object.Destroy(this);
    }
    public virtual void OnUnitInitialized(Unit createdUnit)
    {
        if (scroll == eScroll.none)
            return;
        if (createdUnit == null)
            return;
        createdUnit.AddScroll((int)scroll, duration, param1);
    }
}
