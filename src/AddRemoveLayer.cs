/*
 * Adds its input layer on enable; Disable is not a Unity callback, so only an explicit call
 * removes the layer.
 */
using System;
using UnityEngine;


[Serializable]
public class AddRemoveLayer : MonoBehaviour
{
    public string layerName = "house";
    public virtual void OnEnable() => MUI_Input.AddLayer(layerName);
    public virtual void Disable() => MUI_Input.RemoveLayer(layerName);
}
