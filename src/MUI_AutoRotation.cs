/*
 * Keeps the screen orientation in line with the device, limited to the orientations whose flags
 * are set. It survives scene loads, polls Input.deviceOrientation every frame and calls
 * AdjustOrientation only when that value changes.
 */
using System;
using UnityEngine;


[Serializable]
public class MUI_AutoRotation : MonoBehaviour
{
    DeviceOrientation orientation;
    public bool landscapeRight = true;
    public bool landscapeLeft = true;
    public bool portrait = false;
    public bool portraitUpsideDown = false;
    public virtual void Start()
    {
        UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
        AdjustOrientation();
    }
    public virtual void Update()
    {
        if (orientation != Input.deviceOrientation)
            AdjustOrientation();
    }
    public virtual void AdjustOrientation()
    {
        // Cached first, so a disallowed orientation is not retried every frame.
        orientation = Input.deviceOrientation;
        // Face up, face down and unknown match no case and leave the screen as it is; e.g. turning
        // the device to portrait while portrait is false keeps the current landscape.
        switch ((orientation))
        {
            case DeviceOrientation.LandscapeLeft:
                if (landscapeLeft && Screen.orientation != ScreenOrientation.LandscapeLeft)
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                break;
            case DeviceOrientation.LandscapeRight:
                if (landscapeRight && Screen.orientation != ScreenOrientation.LandscapeRight)
                    Screen.orientation = ScreenOrientation.LandscapeRight;
                break;
            case DeviceOrientation.Portrait:
                if (portrait && Screen.orientation != ScreenOrientation.Portrait)
                    Screen.orientation = ScreenOrientation.Portrait;
                break;
            case DeviceOrientation.PortraitUpsideDown:
                if (portraitUpsideDown && Screen.orientation != ScreenOrientation.PortraitUpsideDown)
                    Screen.orientation = ScreenOrientation.PortraitUpsideDown;
                break;
        }
    }
}
