using System;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class UI_Missions : MonoBehaviour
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
		MissionButton[] missionButtons = FindObjectsOfType(typeof(MissionButton)) as MissionButton[];
		foreach(MissionButton button in missionButtons)
		{
			if(button.id != MissionManager.instance.tutorialMission && !Player.HasMission(button.id))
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
	
	virtual public void OpenDescription(string id)
	{
		missionID = id;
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

	/// <summary>
	/// Shows the chosen mission: name, description, the difficulty it will be played at (a new
	/// game may pick any difficulty up to the one earned; a saved game goes on at its own), the
	/// reward at that difficulty as UI_Victory pays it, and start, or continue and restart when
	/// the mission has a saved game. The goal is shown by the window's UI_Goal.
	/// </summary>
	virtual public void UpdateDescription()
	{
		buttons.SetActive(false);
		descriptionWindow.SetActive(true);
		descriptionTitle.text = Trl.Get("t" + missionID);
		descriptionText.text = Trl.Get("t" + missionID + "_D");

		bool save = SaveLoadManager.HasSave();
		if (save && currDifficulty < 0)
			currDifficulty = SaveLoadManager.GetDifficultyFromSave(missionID);
		int earned = Player.GetDifficultyWithoutOverwrite(missionID);
		int dif = currDifficulty < 0 ? earned : currDifficulty;
		difficultyText.text = Trl.Get("tDifficulty_" + (eDifficulty)dif);
		if (difficultySwitchDefaultScale == Vector3.zero && difficultySwitch.Length > 0)
			difficultySwitchDefaultScale = difficultySwitch[0].transform.localScale;
		for (int i = 0; i < difficultySwitch.Length; i++)
		{
			difficultySwitch[i].SetActive(!save && i <= earned);
			// The chosen difficulty's switch stands out.
			difficultySwitch[i].transform.localScale = difficultySwitchDefaultScale * (i == dif ? 1.2f : 1f);
		}

		// 100 gold and 50 a star, the stars capped below the earned difficulty; a gem only at the
		// earned difficulty while the mission has fewer than 3 stars.
		int stars = MissionManager.GetStars(missionID);
		if (dif < earned)
			stars = dif;
		int gold = (int)((100 + stars * 50) * Player.GetExtraMissionGoldMul(eParty.player));
		int gems = (dif == earned && stars < 3) ? 1 : 0;
		rewardValueGoldText.text = "" + gold;
		rewardValueGemsText.text = "" + gems;
		rewardValueGemsText.gameObject.SetActive(gems > 0);
		rewardValueGemsIcon.SetActive(gems > 0);

		startButton.SetActive(!save);
		continueButton.SetActive(save);
		restartButton.SetActive(save);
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
