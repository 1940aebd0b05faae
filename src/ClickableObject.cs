/*
 * Sends "Click" to its own object when a press and the following release both hit it with no drag
 * in between; Start puts the object on the house layer.
 */
using System;
using UnityEngine;


[Serializable]
public class ClickableObject : MonoBehaviour
{
    bool clicked = false;
    public bool setHouseLayer = true;
    public virtual void Start() => this.gameObject.layer = LayerMask.NameToLayer("house");
    public virtual void Update()
    {
        // A drag drops the pending click.
        if (MUI_Input.drag && clicked)
            clicked = false;
        if (MUI_Input.bUp && clicked)
        {
            if (MUI_Input.hitObjectUp == this.gameObject)
                this.gameObject.SendMessage("Click");
            clicked = false;
        }
        else if (MUI_Input.hitObject)
        {
            if (MUI_Input.hitObject == this.gameObject)
                clicked = true;
        }
    }
}
