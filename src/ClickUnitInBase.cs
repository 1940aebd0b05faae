/*
 * Opens the unit window when a press and the following release land on the same unit object, and
 * hides it on any other release.
 */
using System;
using UnityEngine;


[Serializable]
public class ClickUnitInBase : MonoBehaviour
{
    GameObject downGO;
    Unit downU;
    public virtual void Start()
    {
        MUI_Input.AddLayer("unit");
        MUI_Input.AddLayer("ground");
    }
    public virtual void Update()
    {
        if (MUI_Input.bUp)
        {
            if (downU && downGO == MUI_Input.hitObjectUp)
                UnitWindow.Show(downU);
            else
                UnitWindow.Hide();
        }
        else if (MUI_Input.hitObject)
        {
            // Remembered on press; downU is null for objects without a Unit, which makes the next
            // release hide the window.
            downU = (Unit)MUI_Input.hitObject.GetComponent(typeof(Unit));
            downGO = MUI_Input.hitObject;
        }
    }
}
