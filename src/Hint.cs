/*
 * Shows a random translated hint on every fourth turn (turns 3, 7, 11 and so on) and clears it on
 * other turns; in the tutorial the object is destroyed.
 */
using System;
using UnityEngine;


[Serializable]
public class Hint : MonoBehaviour
{
    public virtual void OnEnable()
    {
        if (Tutorial.tutorial)
            UnityEngine.Object.Destroy(this.gameObject);
        else
            if (Mission.turn % 4 == 3)
        {
            ((TextMesh)this.GetComponent(typeof(TextMesh))).text = Trl.Get("tHint") + ":  " + Trl.Get("tHint_" + (string.Empty + UnityEngine.Random.Range(0, 21)));
            this.gameObject.SendMessage("BreakNow");
            // Child renderers follow the text's visibility.
            foreach (Transform child in this.transform)
            {
                child.renderer.enabled = true;
            }
        }
        else
        {
            ((TextMesh)this.GetComponent(typeof(TextMesh))).text = string.Empty;
            foreach (Transform child in this.transform)
            {
                child.renderer.enabled = false;
            }
        }
    }
}
