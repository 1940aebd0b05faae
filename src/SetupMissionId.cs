using UnityEngine;

[System.Serializable]
public class SetupMissionId : MonoBehaviour
{	
    // unit should have his missinID setting in his inspector, group sets it by group id
    // so better to create "mission group" than change each id in mission

	public int missionID = -1;
	
    public SetupMissionId()
    {
        missionID = -1;
    }

    public virtual  void Awake()
    {
        SetMissionID();
    }

    /// <summary>
    /// Only negative ids are group ids; a value of zero or above stops with an error.
    /// </summary>
    public virtual  void SetMissionID()
    {
        if (missionID > -1)
        {
            Debug.LogError("MissionID must be negative in order to create a group.");
            return;
        }

        // Looks at children and grandchildren only; deeper units keep their own id.
        foreach (Transform t in transform)
        {
            if ((Unit)t.GetComponent(typeof(Unit)))
            {
                ((Unit)t.GetComponent(typeof(Unit))).missionID = missionID;
            }
            else
            {
                //search a bit more
                foreach (Transform t2 in t)
                {
                    if ((Unit)t2.GetComponent(typeof(Unit)))
                    {
                        ((Unit)t2.GetComponent(typeof(Unit))).missionID = missionID;
                    }
                }
            }
        }
    }
}
