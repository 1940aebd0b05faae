/*
 * Shows the end-of-mission screens for victory, defeat and tutorial completion, and credits the
 * victory rewards. Awake stores the one scene instance, and the static Victory, Defeat and
 * FinishTutorial calls forward to it, so they only work after Awake has run. Each screen sets
 * shown, hides every object in hideUI and turns on exactly one of the two windows. Victory works
 * out gold and gems from stars, difficulty and surviving units, shows them through a translated
 * format string and passes them to Player.
 */
using UnityEngine;

[System.Serializable]
public class UI_Victory : MonoBehaviour
{
	public GameObject[]		hideUI;

	public GameObject 	windowVictory;
	public TextMesh 	textVictory;

	public GameObject 	windowDefeat;
	public TextMesh 	textDefeat;
	public TextMesh 	defeatTextClose;

	[System.NonSerialized]
	public static bool shown;
	[System.NonSerialized]
	private static UI_Victory instance;


	/// <summary>
	/// Both windows start hidden; instance stays null until this runs.
	/// </summary>
	virtual public void Awake () 
	{
		instance = this;
		shown = false;
		windowVictory.SetActive (false);
		windowDefeat.SetActive (false);
	}

	public static void Victory ()
	{
		instance.VictoryNow ();
	}

	virtual public void VictoryNow () 
	{
		shown = true;

		foreach (GameObject go in hideUI)
			go.SetActive (false);

		windowVictory.SetActive (true);
		windowDefeat.SetActive (false);

		SaveLoadManager.Victory ();

		if (Skirmish.skirmish) {
			VictorySkirmish();
		} else {


			// A mission-specific text is used when a translation exists for it, otherwise the
			// generic victory message.
			string tid = "t" + Player.currentMission + "_Victory";
			if (Trl.Has (tid))
				textVictory.text = Trl.Get (tid);
			else
				textVictory.text = Trl.Get ("tVictoryMsg");
		
			int stars = MissionManager.GetStars (Player.currentMission);

			// Stars are capped at the current difficulty when it is below the difficulty without
			// overwrite; e.g. 3 stars at difficulty 1 become 1, giving 150 base gold.
			if (Player.GetDifficulty () < Player.GetDifficultyWithoutOverwrite ())
				stars = Player.GetDifficulty ();

			int gold = 100 + stars * 50;

			int gem = 0;

			if (Player.GetDifficulty () == Player.GetDifficultyWithoutOverwrite ()) 
			{	
				// The gem goes only to runs with no difficulty override and fewer than 3 stars.
				gem = stars >= 3 ? 0 : 1;
			}

			Debug.Log ("Gold1:" + gold);
			gold = (int)(gold * Player.GetExtraMissionGoldMul (eParty.player));
			Debug.Log ("Gold2:" + gold);
			// Mission gold is added after the multiplier, so it is not scaled; a negative total is
			// clamped to 0.
			gold +=  Mission.gold;

			int units = UnitManager.CountUnits (eParty.player);
			if (gold < 0)
				gold = 0;
			// Unit bonus of 10 per surviving player unit is shown and credited separately; 4 units
			// show "4 x 10 = 40".
			textVictory.text += "\n\n" + Trl.GetFormat ("tRewardGoldGems", "" + gold, "" + units + " x 10 = " + (units * 10), "" + gem);

			Player.Victory(Player.GetDifficulty () == Player.GetDifficultyWithoutOverwrite ());
			Player.AddGold (gold);
			Player.AddGold(units * 10);
			Player.AddGems (gem);
		}
	}
	
	/// <summary>
	/// Skirmish reward: 150 plus 50 per difficulty level, a gem above difficulty 1, and always 1
	/// star with Player.Victory(true).
	/// </summary>
	virtual public void VictorySkirmish () 
	{
		textVictory.text = Trl.Get ("tVictoryMsg");
		

		int gem = 0;
		
		if (Skirmish.difficulty > 1) 
			gem = 1;
		
		MissionManager.SetStars (Player.currentMission, 1);
		
		int gold = 150 + Skirmish.difficulty * 50;
		
		gold = (int)(gold * Player.GetExtraMissionGoldMul (eParty.player));
		gold +=  Mission.gold;
		
		int units = UnitManager.CountUnits (eParty.player);
		if (gold < 0)
			gold = 0;
		textVictory.text += "\n\n" + Trl.GetFormat ("tRewardGoldGems", "" + gold, "" + units + " x 10 = " + (units * 10), "" + gem);
		
		Player.Victory(true);
		Player.AddGold (gold);
		Player.AddGold(units * 10);
		Player.AddGems (gem);
		
	}


	/// <summary>
	/// Applies the mission reward formula with no UI, mission gold or unit bonus. The gem is
	/// decided from the stars before AddStar, and the tutorial mission gets no star.
	/// </summary>
	public static void TestVictoryWithoutGameplay (string missionID)
	{
		int stars = MissionManager.GetStars (missionID);
		
		int gem = stars >= 3 ? 0 : 1;
		
		int gold = 100 + stars * 50;
		
		gold = (int)(gold * Player.GetExtraMissionGoldMul (eParty.player));
		
		if (missionID != MissionManager.instance.tutorialMission) {
			MissionManager.AddStar (missionID);
		}
		
		Player.AddGems (gem);
		Player.AddGold (gold);
		Player.SaveToDisk();
		
	}

	virtual public void DefeatNow (string t) 
	{
		shown = true;
		
		foreach (GameObject go in hideUI)
			go.SetActive (false);
		
		windowVictory.SetActive (false);
		windowDefeat.SetActive (true);

		textDefeat.text = t;

		// Close button text depends on whether the current race's first mission is finished;
		// TextChanged tells the label its text changed.
		if (Player.IsFirstRaceMissionFinished ((eRace)Player.currentRace))
			defeatTextClose.text = Trl.Get ("tBackToCastle");
		else
			defeatTextClose.text = Trl.Get ("tDefeatBackToMap");
		defeatTextClose.gameObject.SendMessage ("TextChanged");

		MUI_Sound.Play (eSoundMUI.Defeat);

	}

	public static void Defeat (string t)
	{
		instance.DefeatNow (Trl.Get (t));
	}

	public static bool IsDefeatVisible ()
	{
		// Returns false when no instance exists yet or it has been destroyed.
		return instance && instance.windowDefeat.activeSelf;
	}
	
	public static void Defeat ()
	{
		instance.DefeatNow (Trl.Get ("tDefeatMsg"));
	}

	public static void FinishTutorial (string t)
	{
		instance.FinishTutorialNow (Trl.Get (t));
	}

	virtual public void FinishTutorialNow (string t) 
	{
		shown = true;
		
		foreach (GameObject go in hideUI)
			go.SetActive (false);
		
		windowVictory.SetActive (true);
		windowDefeat.SetActive (false);

		textVictory.text = t;

		// Clears the save instead of recording a victory.
		SaveLoadManager.ClearSaveNow ();
	}

}
