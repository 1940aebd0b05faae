/*
 * Removes its whole game object on start while the tutorial runs.
 */
using System;
using UnityEngine;


[Serializable]
public class DeleteInTutorial : MonoBehaviour
{
    public virtual void Start()
    {
        if (Tutorial.tutorial)
            UnityEngine.Object.Destroy(this.gameObject);
    }
}
