/*
 * Exposes per-mission rule switches through static methods that read the MissionRules component
 * whose Awake ran last, falling back to defaults when none exists. Summoning is blocked inside
 * circular failure areas. When a failure dialogue text is set, it is shown; when none is set,
 * summon hexes are filtered instead.
 */
using UnityEngine;

[System.Serializable]
public class MissionRules : MonoBehaviour
{

    // Healers
    [Header("Can healers target allies?")]
    public bool allowHealingAllies = false;

    // Summoning
    [Header("Prevent summoning in area")]
    public string dialogOnFailure = string.Empty;
    public GameObject[] failureAreas;

    public static MissionRules instance = null;
    public virtual void Awake()
    {
        instance = this;
    }

    // Check for Component
    public static bool HasInstance() { return instance != null; }

    // Healers
    public static bool CanHealAllies()
    {
        if (instance)
            return instance.allowHealingAllies;

        return false;
    }

    // Summoning
    public static bool CanSummonAtPos(Vector3 pos)
    {
        if (!instance)
            return true;

        if (instance.failureAreas == null || instance.failureAreas.Length == 0)
            return true;

        // Each area's radius is half its x scale. An area at the origin with x scale 20 blocks (6,
        // 0, 7), at a distance of about 9.2, but not (6, 0, 8), at exactly 10.
        foreach (GameObject go in instance.failureAreas)
            if ((pos - go.transform.position).magnitude < go.transform.localScale.x / 2)
                return false;

        return true;
    }
    public static void ShowPreventSummonDialogue()
    {
        // show dialogue
        if (!instance)
            return;

        if (instance.dialogOnFailure != string.Empty)
            Dialogue.Show(instance.dialogOnFailure);
    }

    /// <summary>
    /// True only when failure areas are assigned and no dialogue text is set, the case in which
    /// ShowPreventSummonDialogue shows nothing.
    /// </summary>
    public static bool ShouldFilterSummonHexes()
    {
        if (instance && instance.failureAreas != null && instance.dialogOnFailure == string.Empty)
            return true;

        return false;
    }

    // Greenskin Hero
    [Header("Greenskin Hero")]
    public bool handleGoblinSpirit;

    public static bool ShouldHandleGoblinSpirit()
    {
        if (instance)
            return instance.handleGoblinSpirit;

        return false;
    }


    /////////////
    public virtual void Main() { }
}
