/*
 * Keeps a process-wide registry of the MissionData components found under a prefab loaded from
 * Resources, and answers star, save-ID and previous-mission queries against it. Init creates the
 * single instance on first use, and most static accessors call it first. InitLocal counts the
 * MissionData children, allocates the static data array at that size and fills it with the same
 * traversal. It links each mission to the mission on its parent object. GetSave and LoadSave
 * convert the stars to and from a flat JSON array of save-ID and star pairs.
 */
using UnityEngine;
using JSON;

[System.Serializable]
public class MissionManager : MonoBehaviour
{

    public string tutorialMission = string.Empty;
    public string humanFirstMission = string.Empty;
    public string elfFirstMission = string.Empty;
    public string greenskinFirstMission = string.Empty;
    public string dwarfFirstMission = string.Empty;
    public string elfHero2Mission = string.Empty;

    /// <summary>
    /// InitLocal fills this once in traversal order, and lookups search it linearly and return the
    /// first match.
    /// </summary>
    public static MissionData[] data;

    public static MissionManager instance;
    public virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Nothing ever sets this, so the guard below never triggers.
    /// </summary>
    static bool destroyed;
    public static bool IsDestroyed() { return destroyed; }
    /// <summary>
    /// Returns at once if an instance exists. Otherwise it instantiates the prefab, keeps it across
    /// scene loads, and builds data from its children before returning.
    /// </summary>
    public static void Init()
    {
        if (instance)
            return;

        if (IsDestroyed())
        {
            Debug.LogError("MissionManager.Init called after destroyed");
            return;
        }

        GameObject managerObject = (GameObject)Instantiate(Resources.Load("_PARAMETERS/MissionManager") as GameObject);
        DontDestroyOnLoad(managerObject);

        instance = (MissionManager)managerObject.GetComponent(typeof(MissionManager));

        instance.InitLocal();
    }

    void InitLocal()
    {
        // Counting first lets data be allocated at its exact size before AddMission fills it.
        int count = CountMissions(this.transform);
        if (count == 0)
            Debug.LogError("Missing UParam children in UpgradesParam object");

        data = new MissionData[count];

        // AddMission has to visit the same nodes in the same order as CountMissions, so that its
        // indices match the allocated length.
        int added = AddMission(this.transform, 0);

        Debug.Log("Missions Added = " + added);

        CheckSaveIDs();
    }
    /// <summary>
    /// Compares every pair, so each clash is logged twice, once from each side. It only reports and
    /// leaves data unchanged.
    /// </summary>
    void CheckSaveIDs()
    {
        // Error - Check for duplicate ID
        foreach (MissionData mission in data)
        {
            foreach (MissionData mission2 in data)
                if (mission != mission2 && mission.GetSaveID() == mission2.GetSaveID())
                {
                    Debug.LogError("Save ID conflict for: " + mission.scene_name + " and " + mission2.scene_name);
                }
        }
    }

    /// <summary>
    /// Counts MissionData on the direct children of tran, then recurses into each child. tran's own
    /// component is not counted, so the prefab root never becomes an entry.
    /// </summary>
    int CountMissions(Transform tran)
    {
        int count = 0;

        foreach (Transform child in tran) // self
        {
            MissionData mission = (MissionData)child.GetComponent(typeof(MissionData));
            if (mission)
                ++count;
        }

        foreach (Transform child in tran) // children
        {
            count += CountMissions(child);
        }


        return count;

    }

    int AddMission(Transform tran, int index)
    {
        foreach (Transform child in tran) // self
        {
            MissionData mission = (MissionData)child.GetComponent(typeof(MissionData));
            if (mission)
            {
                // A mission placed under another mission's object gets that mission's scene name
                // as its previous one.
                if (child.parent)
                {
                    MissionData parentMission = (MissionData)child.parent.GetComponent(typeof(MissionData));
                    if (parentMission)
                        mission.SetPrevious(parentMission.scene_name);
                }
                // Each level's direct children are stored before their subtrees, and the next free
                // index is returned to the caller.
                data[index++] = mission;
            }

        }

        foreach (Transform child in tran) // children
        {
            index = AddMission(child, index);

        }


        return index;

    }


    // ACCESS
    public static MissionData GetData(string scene_name)
    {
        if (!instance)
            Init();

        foreach (MissionData d in data)
            if (d.scene_name == scene_name)
                return d;

        return null;
    }
    /// <summary>
    /// Matches against GetSaveID(), the same value that GetSave writes.
    /// </summary>
    public static MissionData GetBySaveID(int sid)
    {
        if (!instance)
            Init();

        foreach (MissionData d in data)
            if (d.GetSaveID() == sid)
                return d;

        return null;
    }

    public static int GetStars(string sceneName)
    {
        if (!instance)
            Init();

        MissionData mission = GetData(sceneName);

        if (!mission)
            return 0;

        return mission.GetStars();
    }

    public static string GetPrevious(string sceneName)
    {
        if (!instance)
            Init();

        MissionData mission = GetData(sceneName);

        if (!mission)
            return string.Empty;

        return mission.Previous();
    }

    public static int GetAllStars()
    {
        if (!instance)
            Init();

        int count = 0;
        foreach (MissionData d in data)
            count += d.GetStars();

        return count;
    }
    /// <summary>
    /// Both bounds are inclusive, and the test reads the saveID field directly: min 10 and max 19
    /// sum the stars for IDs 10 through 19.
    /// </summary>
    public static int GetAllStarsFromRange(int min, int max)
    {
        if (!instance)
            Init();

        int count = 0;
        foreach (MissionData d in data)
            if (d.saveID >= min && d.saveID <= max)
                count += d.GetStars();

        return count;
    }

    // SET
    public static void AddStar(string sceneName)
    {
        if (!instance)
            Init();

        MissionData mission = GetData(sceneName);

        if (mission)
        {
            mission.AddStar();
        }
    }

    public static void SetStars(string sceneName, int stars)
    {
        if (!instance)
            Init();

        MissionData mission = GetData(sceneName);

        if (mission)
        {
            mission.SetStars(stars);
        }
    }

    // CLEAR
    public static void ClearAllMembers()
    {
        // End
        if (!instance)
            return;

        // data and instance are cleared before Destroy, which Unity defers to the end of the
        // frame. Init below therefore builds a new manager and new data while the old object still
        // briefly exists.
        GameObject o = instance.gameObject;

        data = null;
        instance = null;

        Destroy(o);

        // Start Again
        Init();
    }

    /////////////////////////////////////////////////
    // SAVE
    //

    // "m": array of ints of missionID, stars
    //

    public static JSONObject GetSave()
    {
        if (!instance)
            Init();

        JSONObject save = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject missions = new JSONObject(JSONObject.Type.ARRAY);

        // Only missions with at least one star are written, as consecutive ID and star values: IDs
        // 3 and 7 with 2 and 0 stars give m = [3, 2].
        foreach (MissionData m in data)
            if (m.GetStars() > 0)
            {
                missions.Add(m.GetSaveID());
                missions.Add(m.GetStars());
            }

        save.AddField("m", missions);

        return save;
    }

    public static void LoadSave(JSONObject jsonSave)
    {
        if (!instance)
            Init();

        if (!jsonSave)
            return;

        JSONObject missionJSON = jsonSave.GetField("m");

        if (missionJSON && missionJSON.type == JSONObject.Type.ARRAY)
        {
            if (missionJSON.Count > 0)
            {
                // Reads two entries per step, an odd trailing entry ends the load, and unknown IDs
                // are skipped. Missions absent from the save keep their current stars.
                for (int i = 0; i < missionJSON.Count; i += 2)
                {
                    if (i + 1 >= missionJSON.Count)
                        return;

                    MissionData m = GetBySaveID((int)missionJSON[i].i);
                    if (m)
                        m.SetStars((int)missionJSON[i + 1].i, true);
                }
            }
        }
    }

    /// <summary>
    /// Sums the star values straight from the save with no Init or ID lookup, so stars under IDs
    /// not in data still count: [3, 2, 9, 1, 5] gives 3, and the lone 5 is ignored.
    /// </summary>
    public static int GetStarsFromSave(JSONObject jsonSave)
    {
        if (!jsonSave)
            return 0;

        int stars = 0;

        JSONObject missionJSON = jsonSave.GetField("m");

        if (missionJSON && missionJSON.type == JSONObject.Type.ARRAY)
        {
            if (missionJSON.Count > 0)
            {
                for (int i = 0; i < missionJSON.Count; i += 2)
                {
                    if (i + 1 >= missionJSON.Count)
                        break;

                    stars += (int)missionJSON[i + 1].i;

                }
            }
        }

        return stars;
    }
    public virtual void Main() { }
}
