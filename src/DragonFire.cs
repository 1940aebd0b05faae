/*
 * Fire restarts the particle effect as if it had already run for half a second, then deactivates
 * the object 5.2 seconds later.
 */
using System;
using System.Collections;
using UnityEngine;


[Serializable]
public class DragonFire : MonoBehaviour
{
    public virtual void Fire()
    {
        particleSystem.Clear();
        particleSystem.Simulate(0.5f);
        particleSystem.Play();
        StartCoroutine(SwitchOff());
    }
    public virtual System.Collections.IEnumerator SwitchOff()
    {
        yield return new WaitForSeconds(5.2f);
        this.gameObject.SetActive(false);
    }
}
