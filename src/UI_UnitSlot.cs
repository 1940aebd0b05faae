/*
 * Slot in the teleport hire list that shows a unit's portrait, name, stats and how many are
 * available. Clicking opens the confirmation window and sends it the unit through SetUnit.
 */
using UnityEngine;

[System.Serializable]
public class UI_UnitSlot : MonoBehaviour
{
    public GameObject portrait;
    public GameObject counter;
    public GameObject counterLimit;

    public Color counterlimitColor1;
    public Color counterlimitColor2;

    public TextMesh uName;
    public TextMesh uStats;

    public GameObject confirmWindow;

    private Unit unit;
    private int count;

    public virtual void Setup(Unit u, int c)
    {
        // In multiplayer, vehicles are capped by the remaining vehicle limit when it is 0 or more.
        // With c = 3 and a limit of 1, the slot shows 1 along with the limit counter.
        if ((bool)MultiplayerGame.instance && u.type == eUnitType.vehicle && MultiplayerMission.GetRemainingCreateVehicleLimit() >= 0)
        {
            c = Mathf.Min(c, MultiplayerMission.GetRemainingCreateVehicleLimit());
            counterLimit.SetActive(true);
            counterLimit.SendMessage("Print", MultiplayerMission.GetRemainingCreateVehicleLimit());
            counterLimit.renderer.material.SetColor("_Color1", counterlimitColor1);
            counterLimit.renderer.material.SetColor("_Color2", counterlimitColor2);
        }
        else
            counterLimit.SetActive(false);

        unit = u;
        count = c;
        // With no units left, the collider is disabled so the slot cannot be clicked; nothing here
        // enables it again.
        if (count < 1)
            ((BoxCollider)(gameObject.GetComponent(typeof(BoxCollider)))).enabled = false;
        counter.SendMessage("Print", count);
        portrait.renderer.material = unit.portrait;
        uName.text = Trl.Get(unit.uName);
        uName.gameObject.SendMessage("TextChanged");
        uName.gameObject.SendMessage("Calculate");
        uStats.text = unit.GetTextForUnitSlot();
        confirmWindow.SetActive(false);
    }

    public virtual void CallTeleportConfirmation()
    {
        // Guards against opening the confirmation window with nothing to hire.
        if (count < 1)
            return;
        confirmWindow.SetActive(true);
        confirmWindow.SendMessage("SetUnit", unit);
    }

    public virtual void Main()
    {}
}
