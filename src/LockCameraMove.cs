/*
 * Raises a static camera-lock flag while enabled; with several instances the last enable or
 * disable wins.
 */
using System;
using UnityEngine;


[Serializable]
public class LockCameraMove : MonoBehaviour
{
    [NonSerialized]
    public static bool activated;
    public virtual void OnEnable() => LockCameraMove.activated = true;
    public virtual void OnDisable() => LockCameraMove.activated = false;
}
