/*
 * Opens a panel that lists the local player's available units for the current teleport, one slot
 * per unit showing how many are still left to send, and fills the capacity bars. Show and Hide are
 * static entry points that reach the instance stored in Awake. ShowNow does nothing when a unit
 * already stands on the teleport's cube. Each CreateButtons call destroys the previous slots, and
 * in multiplayer the previous parameter holder, before it builds new ones.
 */
using UnityEngine;
using UnityScript.Lang;
using System;
using Boo.Lang;

[Serializable]
public class UI_Teleport : MonoBehaviour
{
    static public bool complete=false; 
   
    public GameObject unitSlot;
	public Transform bkg;
    public Renderer progressU;
    public Renderer progressU_multi_armySize2x;
    public GameObject scroller;

    GameObject[] buttons;
	Unit[] army;


    Vector3 buttonScale = new Vector3(1, 2, 1);


    int maxArmy;

    GameObject multiParamsParent;

    static UI_Teleport instance;
	
    public virtual void Awake()
    {
        instance = this;
        // The panel starts hidden, and instance stays set so Show can still reach this inactive
        // object.
        gameObject.SetActive(false);
    }

    public virtual void ShowNow()
    {
        Vector3 p = Map.World2Cube(Teleport.currentTeleport.transform.position);
        var u = UnitManager.GetUnitAt(p);
        if (u) return;

        FightManager.ClearUndoMove();   

        gameObject.SetActive(true);
        CreateButtons();
        if (MultiplayerGame.instance && MultiplayerGame.instance.GetGameConfig().armySize2x)
            progressU_multi_armySize2x.enabled = true;
        else
            progressU_multi_armySize2x.enabled = false;
    }

    public static void Show()
    {
        if (instance)
            instance.ShowNow();
    }
    public static void Hide()
    {
        if (instance)
        {
            if (instance.gameObject.activeSelf)
            {
                 instance.gameObject.SetActive(false);
                 // The in-game UI is brought back only when the panel was actually showing.
                 UI_Ingame.Show();
            }
        }
    }
    


    public virtual void CreateButtons()
    {
        if (buttons != null)
            foreach (var it in buttons) if (it) Destroy(it);
        buttons = null;

        if (MultiplayerGame.instance)
        {
            if (multiParamsParent)
                Destroy(multiParamsParent);
            // A fresh holder is made under this panel and passed to UnitLoader. Outside
            // multiplayer the field is passed as it stands.
            multiParamsParent = new GameObject("UnitOverwrittenParams");
            multiParamsParent.transform.parent = gameObject.transform;
        }
        
		army = UnitLoader.GetAvailablePlayerUnits(multiParamsParent);
        // With no unit list, buttons stays null and the template slot keeps its current state.
        if (army == null) return;

        unitSlot.SetActive(true);

        buttons = new GameObject[army.Length];

        var spacing = 2.5f * MUI_data.scale;
        var p = unitSlot.transform.position;
        // Centers the row on the slot template. With 3 units, halfRow = 1, so the first slot starts
        // one spacing left of the template.
        var halfRow = (army.Length - 1) * 0.5f;
        p.x -= halfRow * spacing;

        var i = 0;
        foreach (var u in army )
        {
                buttons[i] = (GameObject)UnityEngine.Object.Instantiate(unitSlot, p + new Vector3(i, 0, 0) * spacing, unitSlot.transform.rotation);
                // Each slot gets the count still left for its unit's upgrade type (see
                // GetUnitCount).
                buttons[i].GetComponent<UI_UnitSlot>().Setup(army[i], GetUnitCount(u));
                buttons[i].transform.localScale = new Vector3(1, 1, 1) * MUI_data.scale;
                buttons[i].transform.parent = unitSlot.transform.parent;
			    i++;
        }
        // The background grows by 2.5 per slot plus 2 and never drops below 13.5. Five slots give
        // 14.5, while three stay at 13.5.
        var width = Mathf.Max(13.5f, 2f + i * 2.5f);
        var s = bkg.localScale;
        s.x = width;
        bkg.localScale = s;

		unitSlot.SetActive(false);

        // The scroll size is the width beyond four slots. Six slots give 5, and four or fewer give
        // zero or less.
        scroller.SendMessage("SetSize", new Vector2((i - 4) * 2.5f, 0));

        if (MultiplayerGame.instance && MultiplayerGame.instance.GetGameConfig().armySize2x)
        {
            // With a doubled army the capacity is split across two bars of 7 each. A capacity of
            // 10 fills the first bar fully and the second to 3/7.
            progressU.material.SetFloat("_progress", Mathf.Min(Teleport.GetCapacity(), 7) / 7.0f);
            progressU_multi_armySize2x.material.SetFloat("_progress", Mathf.Max(Teleport.GetCapacity() - 7, 0) / 7.0f);
        }
        else
            progressU.material.SetFloat("_progress", Teleport.GetCapacity() / 7.0f);
    }

    

    /// <summary>
    /// Returns the upgrade's unit count minus those already teleported, or -1 when Upgrades has no
    /// param for it.
    /// </summary>
    public virtual int GetUnitCount(Unit u)
    {
        var par = Upgrades.GetParam((int)u.upgrade);
        if (!par) return -1;
        return par.GetUnitsCount()-Teleport.GetTeleportedUnitsCount((int)u.upgrade);
    }

}
