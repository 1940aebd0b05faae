/*
 * Runs one race-selection button. While the race is locked, the button shows its gold price and
 * clicking it spends that gold to unlock the race. Once unlocked, it shows a start or continue
 * label, and clicking it fades the screen out and loads the tutorial, the race's map or its base
 * scene. Start reads the price from game config, and UpdateButton redraws the labels and enabled
 * state after any unlock.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ButtonChooseRace : MonoBehaviour
{
	public eRace race;
	public TextMesh textCentered;
	public TextMesh textUnlock;
	public TextMesh textPrice;
	public GameObject iconPrice;
	
	private bool busy = false;
	private int unlockPrice;
	
	[System.NonSerialized]
	public static float fadeTime = 1f;
	
	public void Start()
	{
		if( GameConfig.HaveConfigValue("UnlockPrice_"+race.ToString()) )
			unlockPrice = GameConfig.GetConfigValueAsInt("UnlockPrice_"+race.ToString());
		
		UpdateButton();
	}
	
	public void UpdateButton()
	{
		// A race priced 0, including one with no config entry, is unlocked and saved the first
		// time the button is shown.
		if( !Player.HasRaceUnlocked(race) && unlockPrice == 0 )
		{
			Player.UnlockRace(race);
			Player.SaveToDisk();
		}
		
		if( !Player.HasRaceUnlocked(race) )
		{
			textCentered.gameObject.SetActive(false);
			textUnlock.gameObject.SetActive(true);
			textPrice.gameObject.SetActive(true);
			iconPrice.SetActive(true);
			
			textUnlock.text = Trl.Get("tRaceUnlock");
			textPrice.text = unlockPrice.ToString();
			
			// The button is enabled only if the player can pay; with a price of 300 and 250 gold
			// held it is disabled.
			gameObject.SendMessage("SetEnabled",Player.GetGold()>=unlockPrice);
		}
		else
		{
			textCentered.gameObject.SetActive(true);
			textUnlock.gameObject.SetActive(false);
			textPrice.gameObject.SetActive(false);
			iconPrice.SetActive(false);
			
			if( !Player.IsTutorialFinished() || !Player.IsFirstRaceMissionFinished(race) )
				textCentered.text = Trl.Get("tRaceStartGame");
			else
				textCentered.text = Trl.Get("tRaceContinueGame");
			
			// Races other than human stay disabled until the tutorial and the first human mission
			// are both finished.
			if( race != eRace.human )
				if( !Player.IsTutorialFinished() || !Player.IsFirstRaceMissionFinished(eRace.human) )
					gameObject.SendMessage("SetEnabled",false);
			textCentered.gameObject.SendMessage("TextChanged");
		}
	}
	
	public IEnumerator Click()
	{
		if( !Player.HasRaceUnlocked(race) )
		{
			if( Player.GetGold() < unlockPrice ) yield break;
			
			Player.UnlockRace(race);
			Player.AddGold(-unlockPrice);
			
			Player.SaveToDisk();
			
			UpdateButton();
		}
		else
		{
			if(busy) yield break;
			
			busy = true;
			if(fadeTime > 0)
			{
				MUI_Fade.Out(fadeTime);
				// Waits 0.05 s less than the fade length, and busy makes repeat clicks return at
				// once in the meantime.
				yield return new WaitForSeconds(fadeTime-0.05f);
			}
			busy=false;
			
			string sceneName = "";
			
			// Until the tutorial is done, every race button loads the tutorial as human, with the
			// current mission cleared and difficulty overridden to -1.
			if( !Player.IsTutorialFinished() )
			{
				Player.SetCurrentMission("");
				Player.SetCurrentRace(eRace.human);
				Player.OverwriteDifficulty(-1);
				
				sceneName = LoadingLevel.levelTutorial;
			}
			else
			{
				Player.SetCurrentRace(race);
				
				if( !Player.IsFirstRaceMissionFinished(race) )
					sceneName = Player.GetMapSceneName(race);
				else
					sceneName = Player.GetBaseSceneName(race);
			}
			
			LoadingLevel.LoadLevel(sceneName, false);
		}
	}
}
