/*
 * Once a second tints a construct button green or grey depending on whether its upgrade can be
 * bought, and removes the button once the upgrade has any value.
 */
using System;
using UnityEngine;


[Serializable]
public class ConstructHouseButton : MonoBehaviour
{
    public eUpgrade upgrade;
    UParam par;
    float time;
    public virtual void Awake()
    {
        // Without an upgrade only this component is removed, not the object.
        if (this.upgrade == eUpgrade.none)
            UnityEngine.Object.Destroy(this);
    }
    public virtual void Update()
    {
        if (time > Time.time)
            return;
        time = Time.time + 1.0f;
        // The param is fetched lazily and retried each second until it is found.
        if (!par)
            par = Upgrades.GetParam((int)this.upgrade);
        if (par)
        {
            if (par.GetVal() > 0)
            {
                UnityEngine.Object.Destroy(this.gameObject);
            }
            else if (par.CanUpgrade())
            {
                this.renderer.material.SetColor("_TintColor", new Color(0.0f, 1.0f, 0.1f, 0.5f));
            }
            else
            {
                this.renderer.material.SetColor("_TintColor", new Color(0.7f, 0.7f, 0.7f, 0.5f));
            }
        }
    }
}
