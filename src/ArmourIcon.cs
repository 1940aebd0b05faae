/*
 * Shows one armour icon per 10 armour of the hex under this object, cloned from a prefab, and
 * destroys them again on disable.
 */
using System;
using UnityEngine;


[Serializable]
public class ArmourIcon : MonoBehaviour
{
    public GameObject prefab;
    public GameObject[] a;
    public virtual void OnEnable()
    {
        int count = Map.GetArmor(Map.World2Cube(this.transform.position)) / 10;
        // The prefab is active only while cloning, so the copies start active, and it is hidden
        // again afterwards.
        prefab.SetActive(true);
        a = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            // Offsets centre the row: armour 35 gives 3 icons at -0.8, 0 and 0.8 along the right
            // axis.
            a[i] = (GameObject)UnityEngine.Object.Instantiate(prefab, prefab.transform.position + (Vector3.right * 0.8f) * ((i - count / 2)), prefab.transform.rotation);
            a[i].transform.parent = this.transform;
        }
        prefab.SetActive(false);
    }
    public virtual void OnDisable()
    {
        if (a == null)
            return;
        GameObject iconObject;
        int i = 0;
        GameObject[] iconObjects = a;
        int length = iconObjects.Length;
        for (; i < length; i++)
        {
            iconObject = iconObjects[i];
            if (iconObject)
                UnityEngine.Object.Destroy(iconObject);
        }
        a = null;
    }
}
