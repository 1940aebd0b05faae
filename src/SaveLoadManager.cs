using UnityEngine;
using System.Collections;
#if !UNITY_FLASH
using System;
#endif

[System.Serializable]
public class SaveLoadManager : MonoBehaviour
{
	[System.NonSerialized]
	public static bool loadOnStart = false;
	
	[System.NonSerialized]
	public static float fadeTime = 0.5f;
	private bool hideMessageAfterLoad = false;
	
	private bool busy = false;
	
	[System.NonSerialized]
	public static bool blockSave = true;
	
	[System.NonSerialized]
	private static string prefix = "MSv1_";
	
	[System.NonSerialized]
	private static string lastSaveMission = "MS_last";
	
	[System.NonSerialized]
	private static string lastRaceKey = "MS_lastRace";
	
	[System.NonSerialized]
	private static string saveVersionID = "b";
	
	public virtual  void  Awake (){}
	public virtual  System.Collections.IEnumerator  Start (){yield return null;
	if (loadOnStart && ( SaveWrapper . HasKey ( prefix + Player.currentMission ) ) && (!IsCurrentMissionTutorial()) )
		{
			StartCoroutine(LoadMission());
			ClearSaveNow();
		}
		
		yield return null;
		blockSave = false;
		loadOnStart = false;}
	
	public virtual  void  Update (){
		if(hideMessageAfterLoad)
		{
			if(!Message.IsVisible())
				hideMessageAfterLoad = false;
			else if (UnitWindow.IsVisible()) 
			{
				Message.Hide();
				hideMessageAfterLoad = false;
			}
		}
	}
	
	public static bool HasSave (){
		return IsCurrentMissionTutorial() ? false : ( SaveWrapper . HasKey ( prefix + Player.currentMission ) );
	}
	
	public static  void  Victory (){
		blockSave = true;
		ClearSaveNow();
	}
	
	public virtual  void  ClearSaveOnExit (){
		if(MultiplayerGame.instance)
        {
            return;
        }
		ClearSaveNow();
	}
	
	public static  void  ClearSaveNow (){
		if(MultiplayerGame.instance)
        {
            return;
        }
		
		if (( SaveWrapper . HasKey ( prefix + Player.currentMission ) )){
			SaveWrapper.DeleteKey(prefix + Player.currentMission);
			Player.RaiseChangesCounter();
		}
		
		if( ( SaveWrapper . HasKey ( lastSaveMission ) ) && (SaveWrapper . GetString ( lastSaveMission )==Player.currentMission))
			SaveWrapper.DeleteKey(lastSaveMission);
	}
	
	public static  void  DeleteAllSaves (){
		for (int i = 0; i < MissionManager.data.Length; i++)
		{
			if (SaveWrapper . HasKey ( prefix + MissionManager.data[i].scene_name ))
				SaveWrapper.DeleteKey(prefix+MissionManager.data[i].scene_name);
		}
		
		if( SaveWrapper . HasKey ( lastSaveMission ))
			SaveWrapper.DeleteKey(lastSaveMission);
	}
	
	public virtual  System.Collections.IEnumerator  RestartMission (){
		
		if(MultiplayerGame.instance)
            yield break;
		
		if (busy) yield break;
		if (fadeTime > 0)
		{
			busy = true;
			MUI_Fade.Out(fadeTime);
			yield return new WaitForSeconds(fadeTime-0.05f);
			busy = false;
		}
		ClearSaveNow();
		AdsManager.ShowFullScreen();
		Application.LoadLevel(Player.currentMission);
	}
	
	public virtual  System.Collections.IEnumerator  LoadGame (){
		
		if(MultiplayerGame.instance)
            yield break;
		
		if (busy) yield break;
		if (fadeTime > 0)
		{
			busy = true;
			MUI_Fade.Out(fadeTime);
			yield return new WaitForSeconds(fadeTime-0.05f);
			busy = false;
		}
		
		loadOnStart = true;
		Application.LoadLevel(Player.currentMission);
	}
	
	public virtual  void  SaveGame (){
		SaveMission();
	}
	
	// starts Playing if not empty
	public static  bool  LoadLastMissionFromMainMenu (){
		if (!( SaveWrapper . HasKey ( lastSaveMission ) )) return false;
		
		string l_missionKey = SaveWrapper . GetString ( lastSaveMission );
		
		if (!( SaveWrapper . HasKey ( prefix + l_missionKey ) )) return false;
		
		bool isSkirmish = GetIsSkirmishFromSave(l_missionKey);
		int lastRace = GetRaceFromSave(l_missionKey);
		if (lastRace < 0) lastRace = 0;
		
		int lastDifficulty = -1;
		if (!isSkirmish)
		{
			lastDifficulty = GetDifficultyFromSave(l_missionKey);
			if (lastDifficulty < 0) lastDifficulty = Player.GetDifficultyWithoutOverwrite(l_missionKey);
		}
		
		Player.SetCurrentRace((eRace)lastRace);
		Player.SetCurrentMission(l_missionKey);
		Player.OverwriteDifficulty(lastDifficulty);
		loadOnStart = true;
		LoadingLevel.LoadLevel(l_missionKey, false);
		return true;
	}
	
	public static string[] Split(string str, string delim) {
        System.Collections.Generic.List<string> l_splitResult = new System.Collections.Generic.List<string>();

        int start = 0;
        int delimIndex = str.IndexOf(delim, start);

        while (delimIndex >= 0) {
            l_splitResult.Add(str.Substring(start, delimIndex - start));
            start = delimIndex + delim.Length;
            delimIndex = str.IndexOf(delim, start);
        }

        l_splitResult.Add(str.Substring(start));
        return l_splitResult.ToArray();
    }
	
	
	// returns string in format: missionStart!^^!missionID!^^!missionSave
	public static string ExportMissionsToCloudSave()
	{
		// uploading only last mission for now to avoid problems
		if ( !( SaveWrapper . HasKey ( lastSaveMission ) ) ) return string.Empty;
		
		string l_missionKey = SaveWrapper . GetString ( lastSaveMission );
		
		if ( !( SaveWrapper . HasKey ( prefix + l_missionKey ) ) ) return string.Empty;
		
		string missionSave = SaveWrapper . GetString ( prefix + l_missionKey );
		// mission start is 0 in not completed missions
		string allMissionsSave = "0";
		allMissionsSave += "!^^!";
		allMissionsSave += l_missionKey;
		allMissionsSave += "!^^!";
		allMissionsSave += missionSave;
		return allMissionsSave;
	}
	
	// imports mission from save file as last saved
	public static void ImportMissionsFromCloudSave(string missionsSave)
	{
		if(missionsSave.Length==0) return;
		
		string[] resultSplitted = Split(missionsSave, "!^^!");
		
		if(resultSplitted.Length<3) return;
		
		string missionStart = resultSplitted[0];
		string missionID = resultSplitted[1];
		string missionSave = resultSplitted[2];
		
		SaveWrapper.SetString(prefix + missionID, missionSave);
		SaveWrapper.SetString(lastSaveMission, missionID);
	}
	
	public static bool IsCurrentMissionTutorial()
	{
		if(MultiplayerGame.instance) return false;
		
		// tutorial or not defined levels are not saved
		if(Player.currentMission==null || Player.currentMission == string.Empty || string.Equals(Player.currentMission, LoadingLevel.levelTutorial, StringComparison.OrdinalIgnoreCase))
			return true;
		
		return false;
	}
	
	public static  void  SaveMission (){
		if(MultiplayerGame.instance) return;
		if (blockSave) return;
		
		// tutorial or not defined levels are not saved
		if(IsCurrentMissionTutorial()) return;
		
		// saving player stuff
		
		string rawresult = saveVersionID + "#";
		rawresult += Mission.GetSaveString()+"#";
		rawresult += Chest.GetSaveString()+"#";
		rawresult += Gate.GetSaveString()+"#";
		rawresult += Teleport.GetSaveString()+"#";
		
		// finding allied and enemy units
		Unit[] allUnits = UnitManager.GetAllUnits();
		int unitCounter = 0;
		
		// counting all enemy and player units
		if(allUnits != null)
		{
			foreach(Unit u in allUnits)
			{
				if(u && u.IsAlive() && !u.simple)
					unitCounter++;
			}
		}
		
		// saving all enemy and player units
		rawresult += unitCounter + "#";
		if(allUnits != null)
		{
			foreach(Unit u in allUnits)
			{
				if(u && u.IsAlive() && !u.simple)
					rawresult += u.GetSaveString()+"#";
			}
		}
		
		// saving the skirmish bonuses
		rawresult += Skirmish.GetSaveString()+"#";
		
		// saving difficulty 
		rawresult += (Skirmish.skirmish ? Skirmish.difficulty : Player.GetDifficulty()).ToString()+"#";
		
		// saving race 
		rawresult += Player.currentRace.ToString()+"#";
		
		SaveWrapper . SetString ( prefix + Player.currentMission, rawresult );
		SaveWrapper . SetString ( lastSaveMission, Player.currentMission);
		Player.RaiseChangesCounter();
	}
	
	public static string GetCurrentSavedMissionSave()
	{
		if(MultiplayerGame.instance) return string.Empty;
		
		// there is no save OR the mission is tutorial which is not saved
		if(!(SaveWrapper . HasKey ( prefix + Player.currentMission ))  || IsCurrentMissionTutorial())
			return string.Empty;
		
		return SaveWrapper . GetString ( prefix + Player.currentMission );
	}
	
	public static void RestoreCurrentSavedMissionSave(string str)
	{
		if(MultiplayerGame.instance) return;
		
		// tutorial or not defined levels are not saved
		if(IsCurrentMissionTutorial()) return;
		
		SaveWrapper . SetString ( prefix + Player.currentMission, str );
	}
	
	public static bool GetIsSkirmishFromSave(string id) {
		
		if(!(SaveWrapper . HasKey (prefix+id)))
			return false;
		string rawResult=SaveWrapper . GetString (prefix+id);
		if(String.IsNullOrEmpty(rawResult) || rawResult.Length==0)
			return false;
		string[] result=rawResult.Split("#"[0]);
		if(result[0]!=saveVersionID) return false;
		int unitCounter = int.Parse(result[5]);
		int skirmishIndex = unitCounter+6;
		
		return (result.Length>skirmishIndex && result[skirmishIndex].Length>0 && result[skirmishIndex]!="0");
	}
	
	public static int GetDifficultyFromSave(string id)
	{
		if(!(SaveWrapper . HasKey (prefix+id)))
			return -1;
		string rawResult=SaveWrapper . GetString (prefix+id);
		if(string.IsNullOrEmpty(rawResult))
			return -1;
		string[] result=rawResult.Split("#"[0]);
		if(result[0]!=saveVersionID) return -1;
		
		int unitCounter = int.Parse(result[5]);
		int difficultyIndex = unitCounter+7;
		
		if(result.Length>difficultyIndex && result[difficultyIndex].Length>0)
		{
			int difficulty = -1;
			int.TryParse(result[difficultyIndex], out difficulty);
			return difficulty;
		}

		return -1;
	}
	
	public static int GetRaceFromSave(string id)
	{
		if(!(SaveWrapper . HasKey (prefix+id)))
			return -1;
		string rawResult=SaveWrapper . GetString (prefix+id);
		if(string.IsNullOrEmpty(rawResult))
			return -1;
		string[] result=rawResult.Split("#"[0]);
		if(result[0]!=saveVersionID) return -1;
		
		int unitCounter = int.Parse(result[5]);
		int raceIndex = unitCounter+8;
		
		if(result.Length>raceIndex && result[raceIndex].Length>0)
		{
			int race = -1;
			int.TryParse(result[raceIndex], out race);
			return race;
		}

		return -1;
	}
	
	public virtual  System.Collections.IEnumerator  LoadMission (){
		if(MultiplayerGame.instance) yield break;
		
		if (!(SaveWrapper . HasKey (prefix+ Player.currentMission )) || IsCurrentMissionTutorial())
			yield break;
		
		string saveStr = SaveWrapper . GetString (prefix+ Player.currentMission );
		
		Debug.Log ( "Mission length: " + saveStr.Length + "  " + saveStr);
		
		if(string.IsNullOrEmpty(saveStr)) yield break;
		
		string[] result=saveStr.Split("#"[0]);
		if(result[0]!=saveVersionID) yield break;
		
		Mission.LoadFromString(result[1]);
		Chest.LoadFromString(result[2]);
		Gate.LoadFromString(result[3]);
		Teleport.LoadFromString(result[4]);
		
		Unit[] allUnits = (Unit[])FindObjectsOfType(typeof(Unit));
		foreach(Unit u in allUnits)
		{
			if(!u.simple) Destroy(u.gameObject);
		}
		
		int unitCounter = int.Parse(result[5]);
		
		int i;
		for(i=0;i<unitCounter;i++)
		{
			Unit.CreateUnitFromString(result[6+i]);
		}
		
		if(result.Length>6+i) Skirmish.LoadFromString(result[6+i]);
		
		Message.Show(Trl.GetFormat("tYourTurn", string.Empty + (Mission.turn+1)), 3.0f);
		hideMessageAfterLoad = true;
		
		yield return null;
		yield return null;
		CameraMove.UpdateBoundaries();
		
		allUnits = (Unit[])FindObjectsOfType(typeof(Unit));
		foreach(Unit u in allUnits)
		{
			if(u.party==eParty.player)
			{
				CameraMove.LookAt(u.transform.position);
				break;
			}
		}
	}
	
	public static  void  StoreLastRaceBase (){
		SaveWrapper.SetInt(lastRaceKey, Player.currentRace);
	}
	
	public static  eRace  GetLastBaseRace (){
		return (eRace) (SaveWrapper.HasKey(lastRaceKey) ? SaveWrapper.GetInt(lastRaceKey) : 0);
	}
	
	public virtual  void  OnOpenOnlineGuide (){
		OpenOnlineGuide();
	}
	
	public static  void  OpenOnlineGuide (){
		string guideID = string.Empty;
		
		if(Player.currentMission.Length>0 && !LoadingLevel.IsCurrentLoadedLevelBase())
		{
			MissionData data = MissionManager.GetData(Player.currentMission);
			if(data && !string.IsNullOrEmpty(data.onlineGuideID))
				guideID = data.onlineGuideID;
		}
		
		string guideLink = GameConfig.GetConfigValue("GuideLink");
		if(guideID.Length>0)
			guideLink += GameConfig.GetConfigValue("GuideLinkMission")+guideID;
		
		if(Platform.linuxStandalone && Platform.steam)
		{
			return;
		}
		Application.OpenURL(guideLink);
	}
	
	public virtual  void  Main (){}
}
