/*
 * Shows the teleport confirmation text with the unit's translated name and cost, and TeleportNow
 * passes the stored unit to Teleport.CreateUnit.
 */
using UnityEngine;

[System.Serializable]
public class TeleportConfirmWindow : MonoBehaviour
{
    private Unit unit;

    public TextMesh text;

    public virtual void SetUnit(Unit u)
    {
        unit = u;
        text.text = Trl.GetFormat("tTeleportConfirm", Trl.Get(unit.uName), "" + u.TeleportCost());
    }

    public virtual void TeleportNow() { Teleport.CreateUnit(unit); }
    public virtual void Main()
    {}
}
