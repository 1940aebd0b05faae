/*
 * Hides this renderer while a living unit stands on its hex, checking every 2.5 seconds after a 3
 * second start delay.
 */
using System;
using System.Collections;
using UnityEngine;


[Serializable]
public class HideWhenUnit : MonoBehaviour
{
    public virtual void Start() => StartCoroutine(Idle());
    public virtual System.Collections.IEnumerator Idle()
    {
        yield return new WaitForSeconds(3);
        while (true)
        {
            yield return new WaitForSeconds(2.5f);
            Unit u = UnitManager.GetUnitAt(Map.World2Cube(transform.position));
            // Dead units count as absent.
            if (u && u.IsAlive()) renderer.enabled = false; else renderer.enabled = true;
        }
    }
}
