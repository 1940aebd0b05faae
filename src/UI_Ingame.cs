/*
 * Gives static access to the in-game panel. The first instance to wake becomes the shared one.
 * Show, Hide, IsVisible and GetWindow act on its GameObject, and with no instance they do nothing
 * or return false or null.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class UI_Ingame : MonoBehaviour
{
    [NonSerialized]
    public static UI_Ingame instance;

    virtual public void Awake()
    {
        if (instance == null)
            instance = this;
    }

    virtual public void Destroy()
    {
        if (instance == this)
            instance = null;
    }

    public static bool IsVisible()
    {
        return instance && instance.gameObject.activeSelf;
    }

    public static void Show()
    {
        if (instance)
            instance.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        if (instance)
            instance.gameObject.SetActive(false);
    }

    public static GameObject GetWindow()
    {
        if (!instance)
            return null;
        return instance.gameObject;
    }	

    virtual public void Main(){}
}
