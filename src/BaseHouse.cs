/*
 * Makes a base building clickable to open its house screen and fills the ground in front of it
 * with unit models for its upgrade. Start loads the level-1 prefab and the upgrade params and
 * reads extra spawn offsets from the spawnUnitPos children. Update then either handles a press and
 * release on the house or, when idle, spawns one unit per frame until uCount reaches the param's
 * unit count.
 */
using System;
using UnityEngine;


[Serializable]
public class BaseHouse : MonoBehaviour
{
    public eUpgrade upgrade;
    bool clicked = false;
    public Transform spawnUnitPos;
    GameObject[] units;
    int uCount = 0;
    GameObject unitPrefab;
    UParam uParam;
    public eSoundMUI soundDown = eSoundMUI.Click1_Down;
    public virtual void Start()
    {
        unitPrefab = Resources.Load(UnitLoader.GetPathByUpgrade(this.upgrade, 1)) as GameObject;
        uParam = Upgrades.GetParam((int)this.upgrade);
        // Sized from the upgrade's maximum value plus 16 extra slots.
        units = new GameObject[uParam.maxVal + 16];
        this.gameObject.layer = LayerMask.NameToLayer("house");
        // Slot 0 of unitOffsets stays at the spawn point; child offsets overwrite slots from 1 upward.
        int index = 1;
        if (spawnUnitPos)
        {
            foreach (Transform child in spawnUnitPos)
            {
                unitOffsets[index++] = child.position - spawnUnitPos.position;
            }
        }
    }
    public virtual void Update()
    {
        // A drag after the press cancels the click before the release is checked.
        if (MUI_Input.drag && clicked)
            clicked = false;
        if (MUI_Input.bUp && clicked)
        {
            // Opens the house screen only when the release also lands on this house.
            if (MUI_Input.hitObjectUp == this.gameObject)
            {
                UI_Ingame.Hide();
                UI_House.Open(this.upgrade);
            }
            clicked = false;
        }
        else if (MUI_Input.hitObject && MUI_Input.hitObject == this.gameObject)
        {
            clicked = true;
            MUI_Sound.Play(this.soundDown);
        }
        else
        {
            // Spawning happens only in frames without a click on this house, at most one unit per
            // frame.
            if (uParam.unit && uCount < uParam.GetUnitsCount())
                AddNextUnit();
        }
    }
    Vector3[] unitOffsets = new Vector3[]{
    new Vector3(0, 0, 0),
    new Vector3(-5, 0, 0),
    new Vector3(-2.5f, 0, -5),
    new Vector3(2.5f, 0, -5),
    new Vector3(5, 0, 0),
    new Vector3(0, 0, -10)
};
    public virtual void AddNextUnit()
    {
        if (!spawnUnitPos)
            return;
        // unitOffsets has 6 slots, so uCount must stay below 6 unless spawnUnitPos has more children.
        units[uCount] = (GameObject)Instantiate(unitPrefab, spawnUnitPos.position + unitOffsets[uCount], Quaternion.identity);
        units[uCount].transform.Rotate(0, 150, 0);
        if (units[uCount].GetComponent(typeof(Team)))
            ((Team)units[uCount].GetComponent(typeof(Team))).team = (eTeam)((int)((Team)units[uCount].GetComponent(typeof(Team))).team + 1);
        if (units[uCount].GetComponent(typeof(Unit)))
            ((Unit)units[uCount].GetComponent(typeof(Unit))).party = Party.GetLocalPlayerParty();
        uCount++;
        CameraMove.UpdateBoundaries();
    }
}
