using System;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public partial class UI_Missions : MonoBehaviour
{
	public GameObject buttons;
	public GameObject descriptionWindow;
	public TextMesh descriptionTitle;
	public TextMesh descriptionText;
    public TextMesh difficultyText;
    public GameObject rewardLabel;
	public TextMesh rewardValueGemsText;
    public TextMesh rewardValueGoldText;
    public GameObject rewardValueGemsIcon;
	public GameObject rewardValueGoldIcon;
	public GameObject startButton;
	public GameObject restartButton;
	public GameObject continueButton;
    public GameObject[] difficultySwitch;
	public GameObject moreMissionsInfo;
	
	private string missionID;
	/// <summary>
	/// -1 means no forced difficulty; it is reset whenever the mission or save changes.
	/// </summary>
	private int currDifficulty;
	private Vector3 difficultySwitchDefaultScale;
	private bool haveAllMissions;

    [NonSerialized]
    private static bool displayedMoreMissions;

    public UI_Missions()
    {
        missionID = string.Empty;
        currDifficulty = -1;
    }

	virtual public void Awake()
	{
		// True only when every mission button except the tutorial is owned; it then gates the
		// one-time "more missions" info.
		haveAllMissions = true;
		MissionButton[] mb = FindObjectsOfType(typeof(MissionButton)) as MissionButton[];
		foreach(MissionButton m in mb)
		{
			if(m.id != MissionManager.instance.tutorialMission && !Player.HasMission(m.id))
			{
				haveAllMissions = false;
				break;
			}
		}
	}

	virtual public void OnEnable()
	{
		Player.Init();
		buttons.SetActive(true);
		descriptionWindow.SetActive(false);
		
		if( moreMissionsInfo && haveAllMissions && !displayedMoreMissions )
		{
			displayedMoreMissions = true;
			moreMissionsInfo.SetActive(true);
		}
	}
	
	virtual public void OpenDescripion(string i)
	{
		missionID = i;
		currDifficulty = -1;
		Player.SetCurrentMission(missionID);
		UpdateDescription();
	}

    virtual public void OnSwitchDifficulty(int i)
	{
		currDifficulty = i;
		UpdateDescription();
	}

	virtual public void RestartMission()
	{
        // Deleting the save leaves only a fresh start, so the chosen difficulty is dropped.
        SaveLoadManager.ClearSaveNow();
		currDifficulty = -1;
		UpdateDescription();
	}

	virtual public IEnumerator StartMission()
	{
		// save current player settings, so when we will try to load game
		// and it will be corrupted, we can start new game with those settings
		Player.SaveToDisk();
		
		// remove previous mission
        SaveLoadManager.ClearSaveNow();
        // One frame passes between clearing the save and loading the level.
        yield return null;
		
        // force difficulty overwrites value from Player
        Player.OverwriteDifficulty(currDifficulty);
		
		LoadingLevel.LoadLevel(missionID, false);
	}

	virtual public IEnumerator ContinueMission()
	{
        // save current player settings, so when we will try to load game
        // and it will be corrupted, we can start new game with those settings
        Player.SaveToDisk();
        yield return null;
		
        // force difficulty overwrites value from Player
		Player.OverwriteDifficulty(currDifficulty);
		
		// Tells the loaded level to restore the saved game instead of starting fresh.
		SaveLoadManager.loadOnStart = true;
		LoadingLevel.LoadLevel(missionID, false);
	}

	virtual public void TestActivateAllMissions(int stars)
	{
		foreach(MissionData md in MissionManager.data)
		{
			if(md.scene_name == MissionManager.instance.tutorialMission)
			{
				continue;
			}
			
			// Repeats test victories until the star count is reached; a mission that never gains
			// stars would loop here forever.
			while(md && md.GetStars() < stars)
				UI_Victory.TestVictoryWithoutGameplay(md.scene_name);
		}
	}
	
	virtual public void TestVictoryCurrentMission()
	{
    	UI_Victory.TestVictoryWithoutGameplay(missionID);
	}
	
	virtual public void Main(){}
}
