/*
 * Picks and launches skirmish missions. OpenDescription makes the chosen mission current and shows
 * its reward, the start button and, when a save exists, the continue button. The race and
 * difficulty setters write Skirmish statics, and the difficulty setter also refreshes the reward
 * text. StartMission saves the player, clears the old save and loads with a new random seed.
 * ContinueMission restores the saved race before loading.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class UI_MissionsSkirmish : MonoBehaviour
{
	public GameObject buttons;
	public GameObject descriptionWindow;
	public TextMesh descriptionTitle;
	public TextMesh descriptionText;
    public GameObject startButton;
	public GameObject continueButton;

    public UI_MissionsSkirmish()
    {
        missionID = string.Empty;
    }


    virtual public void OnEnable()
	{
		Player.Init();
		buttons.SetActive(true);
		descriptionWindow.SetActive(false);
	}
	
	virtual public void OpenDescription(string id)
	{
		missionID = id;
		Player.SetCurrentMission(missionID);
        descriptionWindow.SetActive(true); // open description window
        descriptionTitle.text = Trl.Get("t"+id);
        PrintReward();       
		bool save = SaveLoadManager.HasSave();

        startButton.SetActive(true);
        // Start is always offered; continue appears only when a save exists.
        continueButton.SetActive(save);
        buttons.SetActive(false); // hide buttons
	}

    virtual public void PrintReward()
    {
        // The reward is 150 gold plus 50 per difficulty level. For example, difficulty 1 gives 200
        // gold, and difficulty 2 gives 250 plus the gem line.
        int reward = 150+Skirmish.difficulty*50;
        descriptionText.text = Trl.GetFormat("tRewardGold", string.Empty + reward);
        if (Skirmish.difficulty>1) // also gems for expert and custom
            descriptionText.text += ", "+Trl.Get("t1Gems");
   }

    public string missionID;
    private int uid;
    private int uprice;
    
	virtual public IEnumerator StartMission()
	{
		// we want to have new skirmish seed for each game :)
		Skirmish.seed = UnityEngine.Random.Range(0, 1000);
		
		// remove previous mission
        Player.SaveToDisk();
        SaveLoadManager.ClearSaveNow();
        // Waits one frame between clearing the save and loading the level.
        yield return null;
		
        // force difficulty overwrites value from Player
		Player.OverwriteDifficulty(-1);
		
		LoadingLevel.LoadLevel(missionID, false);
	}

	virtual public IEnumerator ContinueMission()
	{
        Player.SaveToDisk();
        yield return null;

        if (SaveLoadManager.HasSave())
        {
            int currRace = SaveLoadManager.GetRaceFromSave(missionID);
            // if loading fails, currRace is -1
            if (currRace < 0)
                currRace = 0;
            // The current race is replaced by the one in the save, so Player matches the game
            // being continued. A failed read falls back to race 0.
            Player.SetCurrentRace((eRace)currRace);
        }

        // force difficulty overwrites value from Player
        Player.OverwriteDifficulty(-1);

        SaveLoadManager.loadOnStart = true;
		LoadingLevel.LoadLevel(missionID, false);
	}

	virtual public void TestActivateAllMissions(int stars)
	{
		// For every mission except the tutorial, runs test victories while the mission's stars
		// stay below the given count.
		foreach(MissionData md in MissionManager.data)
		{
			if(md.scene_name == MissionManager.instance.tutorialMission)
			{
				continue;
			}
			
			while(md && md.GetStars() < stars)
				UI_Victory.TestVictoryWithoutGameplay(md.scene_name);
		}
	}
	
	virtual public void TestVictoryCurrentMission()
	{
    	UI_Victory.TestVictoryWithoutGameplay(missionID);
	}

	virtual public void SetRace(int i)
	{
		Skirmish.race = (eRace)i;
	}

	virtual public void SetDifficulty(int i)
	{
		// Changing the difficulty changes the reward, so the description text is rebuilt here.
		Skirmish.difficulty = i;
        PrintReward();
	}
	
	virtual public void Main(){}
}
