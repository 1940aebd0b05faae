/*
 * Keeps a static table of lifts, marks each platform's hex as a lift on the map and moves
 * platforms vertically. Each lift registers in Start into the first free of 32 slots. GetLift
 * finds a lift by horizontal distance, and the Move coroutine slides the platform to a given
 * height.
 */
using System;
using System.Collections;
using UnityEngine;


[Serializable]
public class Lift : MonoBehaviour
{
    public Transform platform;
    [NonSerialized]
    public static Lift[] lifts;
    public virtual void Start()
    {
        Register(this);
        // The lift's hex carries units up and down whatever the height (Map.MoveHeightDiff).
        Map.Set(Map.World2Cube(platform.position), eMapObject.lift);
    }
    public static void Register(Lift lift)
    {
        if (lifts == null)
            lifts = new Lift[32];
        int i = 0;
        Lift[] all = lifts;
        int length = all.Length;
        for (; i < length; i++)
        {
            // A full table leaves the lift unregistered, so GetLift never finds it.
            if (!all[i])
            {
                all[i] = lift;
                break;
            }
        }
    }
    public static Lift GetLift(Vector3 pos)
    {
        Lift candidate;
        Vector3 offset;
        int i = 0;
        Lift[] all = lifts;
        int length = all.Length;
        for (; i < length; i++)
        {
            if ((bool)(candidate = all[i]))
            {
                offset = candidate.platform.position - pos;
                offset.y = 0;
                // A squared distance under 64 means within 8 units horizontally; height is
                // ignored, and the first match in slot order wins.
                if (offset.sqrMagnitude < 64)
                {
                    return candidate;
                }
            }
        }
        return null;
    }
    public virtual float GetH() => platform.position.y;
    public virtual System.Collections.IEnumerator Move(float h)
    {
        // The target sits 0.1 above h, and at 15 units per second the last frame may pass it; e.g.
        // going from 0 to h 3 takes about 0.21 seconds.
        h += 0.1f;
        if (platform.position.y < h)
        {
            while (platform.position.y < h)
            {
                {
                    float newY = platform.position.y + Time.deltaTime * 15;
                    Vector3 position = platform.position;
                    position.y = newY;
                    platform.position = position;
                }
                yield return null;
            }
        }
        else if (platform.position.y > h)
        {
            while (platform.position.y > h)
            {
                {
                    float newY = platform.position.y - Time.deltaTime * 15;
                    Vector3 position = platform.position;
                    position.y = newY;
                    platform.position = position;
                }
                yield return null;
            }
        }
    }
}
