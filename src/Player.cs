/*
 * Keeps the player's progress in static fields and turns it into one JSON string, which is stored
 * locally under a single key and exchanged with the cloud save. That progress covers gems, gold,
 * race, upgrades, mission stars, scrolls, tutorial state, used bonus items, the purchase log, the
 * multiplayer ban list and the fairness rating. Init runs once and lazily: it clears every member
 * and then loads the stored save, and most accessors call it first. Mutators raise changesCounter
 * and StoreGameSave copies it into savedChangesCounter, so a difference between the two means
 * unsaved changes. The counter is also the first key CompareSave uses to rank a local save against
 * a cloud save. The fairness rating is mirrored in prefs while a multiplayer game runs, and that
 * copy is cleared when a save string is built or the game ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JSON;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Here comes game data published to player and stored in saves: missions complition, upgrades, gems and gold amount, etc
/// </summary>
[System.Serializable]
public class Player
{
	// must be raised on any changes
    [System.NonSerialized] public static int saveVersion = 5;

    // not saved
    [System.NonSerialized] static bool initialized = false;

    // saved
	[System.NonSerialized] static EncodedInt gems;
	/// <summary>
	/// Holds an eRace value cast to int; it is persisted under "race" and read back by
	/// GetCurrentRacePrefix.
	/// </summary>
	[System.NonSerialized] public static int currentRace;
	/// <summary>
	/// Only GetGold and SetGold touch this, through getValue and setValue; ClearAllMembers replaces
	/// it with a fresh value of 0.
	/// </summary>
	[System.NonSerialized] static EncodedInt gold;
	[System.NonSerialized] static Scrolls scrolls;
	
	/// <summary>
	/// Stored as 0 or 1 rather than bool, so it can be written to and read from the JSON "tutorial"
	/// field as a number.
	/// </summary>
	[System.NonSerialized] static int tutorialFinished;

	// number of changes applied after assets loading; used to specify that local save is newer then cloud saved one
	// non zero value used to specify swithing extra money, mission result, TopUp purchases
	[System.NonSerialized] static int changesCounter = 1; 
	/// <summary>
	/// StoreGameSave and LoadFromString copy changesCounter here. ClearAllMembers sets it to 0
	/// while the counter starts at 1, so a freshly cleared state already reads as unsaved.
	/// </summary>
	[System.NonSerialized] static int savedChangesCounter = 0; // if changesCounter != savedChangesCounter then unsaved changes exist

	/// <summary>
	/// ClearAllMembers sets this from GenerateSaveUID, which never returns 0, and LoadFromString
	/// overwrites it from "uid". CompareSave uses it to tell whether two saves belong to the same
	/// game.
	/// </summary>
	[System.NonSerialized] public static uint saveUID; // for logging purpose
	[System.NonSerialized] public static int startGameSaveVersion; // for logging purpose
	[System.NonSerialized] public static string startGameAppVersion; // for logging purpose
	[System.NonSerialized] public static string startGameDate; // for logging purpose
	/// <summary>
	/// Filled in by GetSaveString from the logged-in account when it is still 0. ImportCloudSave
	/// compares it with an incoming save's "startUserID" to spot a save from another account.
	/// </summary>
	[System.NonSerialized] public static uint startGameCloudSaveUserID; // for logging purpose

	public static string GetSaveString()
	{
		// The normal save path writes the real saveUID; only ExportCloudSave asks for the empty
		// one.
		return GetSaveString(false);
	}
	
	// save as string
	public static string GetSaveString(bool emptySaveUID)
	{
		int i;
		// Written instead of saveUID for an export made with no local save. CompareSave treats a
		// uid of 0 as the side that loses to any real save.
		const uint emptyUID = 0;

		// date-time format:
		// https://msdn.microsoft.com/en-us/library/czx83w5z(v=vs.90).aspx

		JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
		// Lazily records the account that owned this game the first time a save string is built
		// after a login, so "startUserID" stays fixed afterwards.
		if(startGameCloudSaveUserID == 0)
			startGameCloudSaveUserID = CloudSave_UserSession.logged_account_id;
		jsonObject.AddField("uid",			emptySaveUID ? emptyUID : saveUID);
		jsonObject.AddField("startVer",		startGameSaveVersion);
		jsonObject.AddField("startApp",		startGameAppVersion);
		jsonObject.AddField("startDate",	startGameDate);
		jsonObject.AddField("startUserID",	startGameCloudSaveUserID);
		// LoadFromString rejects any save whose "ver" differs from saveVersion, whether it is
		// older or newer.
		jsonObject.AddField("ver",			saveVersion);
		jsonObject.AddField("app",			GameConfig.GetApplicationVersion());
		jsonObject.AddField("userID", 		CloudSave_UserSession.logged_account_id);
		// Persisting the counter lets CompareSave prefer whichever save has seen more changes.
		jsonObject.AddField("changesCounter", changesCounter);
		jsonObject.AddField("currentMission", currentMission);
		jsonObject.AddField("race",			currentRace);
		// Gems and gold go through their getters so the stored value is the plain decoded int.
		jsonObject.AddField("gems",			GetGems());
		jsonObject.AddField("gold",			GetGold());
		jsonObject.AddField("upgrade",		Upgrades.GetSave());
		jsonObject.AddField("missions",		MissionManager.GetSave());
		jsonObject.AddField("scrolls",		scrolls.GetSave());
		jsonObject.AddField("tutorial",		tutorialFinished);
		jsonObject.AddField("colors",		TeamColorManager.GetSave());
		
		JSONObject usedFreeBonusItemsArray = new JSONObject(JSONObject.Type.ARRAY);
		for(i=0; i<usedFreeBonusItems.Count; i++)
			usedFreeBonusItemsArray.Add(usedFreeBonusItems[i]);
		jsonObject.AddField("usedFreeBonusItems", usedFreeBonusItemsArray);
		
		JSONObject inAppPurchasesLogArray = new JSONObject(JSONObject.Type.ARRAY);
		for(i=0; i<inAppPurchasesLog.Count; i++)
			inAppPurchasesLogArray.Add(inAppPurchasesLog[i]);
		jsonObject.AddField("inAppPurchasesLog", inAppPurchasesLogArray);
		
		JSONObject netBannedPlayersIDArray = new JSONObject(JSONObject.Type.ARRAY);
		// A null or empty ban list still writes an empty array, so the key is present in every
		// save string.
		if(null!=netBannedPlayersIDs && netBannedPlayersIDs.Length>0) {
			for(i=0; i<netBannedPlayersIDs.Length; i++)
				netBannedPlayersIDArray.Add(netBannedPlayersIDs[i]);
		}
		jsonObject.AddField("netBannedPlayersIDs", netBannedPlayersIDArray);
		
		JSONObject netBannedPlayersNameArray = new JSONObject(JSONObject.Type.ARRAY);
		if(null!=netBannedPlayersNames && netBannedPlayersNames.Length>0) {
			for(i=0; i<netBannedPlayersNames.Length; i++) {
				// Names are stored Base64-encoded; LoadFromString decodes them with DecodeBase64.
				string netBannedPlayersNameEncoded = CloudSave_Utils.EncodeBase64(netBannedPlayersNames[i]);
				netBannedPlayersNameArray.Add(netBannedPlayersNameEncoded);
			}
		}
		jsonObject.AddField("netBannedPlayersNames", netBannedPlayersNameArray);
		// Building the string counts as consuming the change flags, even though StoreGameSave may
		// not have been called yet.
		netBannedPlayersChanged = false;
		
		jsonObject.AddField("fairnessVal",	netFairnessRatingVal);
		// The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss text that DateTime.TryParse reads
		// back in LoadFromString.
		jsonObject.AddField("fairnessTime",	netFairnessRatingUpdateTime.ToString("s"));
		netFairnessRatingChanged = false;

		// The rating now lives in this save string, so its prefs copy is deleted. Only a later
		// UpdateFairnessRatingOnStartMultiplayerGame writes it there again.
		ResetFairnessRatingFromPrefs();
		
		return jsonObject.Print();
	}

	public static bool LoadFromString(string saveString)
	{
		// Clearing first means any field missing from the JSON keeps its default. If the version
		// check fails, the header fields read just below still hold the rejected save's values.
		ClearAllMembers();
		
		int i;
		int ver = 0;
		string appVer = null;
		uint userID = 0;
		int amount = 0;
		
		JSONObject jsonObject = new JSONObject(saveString);
		jsonObject.GetField(ref saveUID, "uid");
		jsonObject.GetField(ref startGameSaveVersion, "startVer");
		jsonObject.GetField(ref startGameAppVersion, "startApp");
		jsonObject.GetField(ref startGameDate, "startDate");
		jsonObject.GetField(ref startGameCloudSaveUserID, "startUserID");
		jsonObject.GetField(ref ver, "ver");
		jsonObject.GetField(ref appVer, "app");
		jsonObject.GetField(ref userID, "userID");
		// The counter and the header are read before the version check, so a rejected save still
		// leaves its uid and counter in memory.
		jsonObject.GetField(ref changesCounter, "changesCounter");
		
		if(ver != saveVersion) 
		{
			// save is outdated
			D.Log("Wrong Save version =" + ver);
			return false;
		}
		else
		{
			jsonObject.GetField(ref amount, "gems");
			// Passing fromSave as true keeps loading from raising changesCounter, so a freshly
			// loaded state does not look modified.
			SetGems(amount, true);
			
			jsonObject.GetField(ref amount, "gold");
			SetGold(amount, true);
			jsonObject.GetField(ref currentRace, "race");
			
			Upgrades.LoadSave(jsonObject.GetField("upgrade"));
			MissionManager.LoadSave(jsonObject.GetField("missions"));
			scrolls.LoadSave(jsonObject.GetField("scrolls"));
			
			jsonObject.GetField(ref tutorialFinished, "tutorial");
			
			TeamColorManager.LoadSave(jsonObject.GetField("colors"));
			
			JSONObject usedFreeBonusItemsArray = jsonObject.GetField("usedFreeBonusItems");
			// Each list is filled only when the field exists, is a JSON array and is non-empty;
			// otherwise the list cleared by ClearAllMembers stays empty.
			if(usedFreeBonusItemsArray && usedFreeBonusItemsArray.type==JSONObject.Type.ARRAY &&usedFreeBonusItemsArray.Count>0) {
				for(i=0; i<usedFreeBonusItemsArray.Count; i++)
					usedFreeBonusItems.Add((int)usedFreeBonusItemsArray[i].i);
			}
			
			JSONObject inAppPurchasesLogArray = jsonObject.GetField("inAppPurchasesLog");
			if(inAppPurchasesLogArray && inAppPurchasesLogArray.type==JSONObject.Type.ARRAY &&inAppPurchasesLogArray.Count>0) {
				for(i=0; i<inAppPurchasesLogArray.Count; i++)
					inAppPurchasesLog.Add(inAppPurchasesLogArray[i].str);
			}
			
			JSONObject netBannedPlayersIDsArray = jsonObject.GetField("netBannedPlayersIDs");
			if(netBannedPlayersIDsArray && netBannedPlayersIDsArray.type==JSONObject.Type.ARRAY &&netBannedPlayersIDsArray.Count>0) {
				// A new array is sized to the JSON array, so the ID and name arrays are each only
				// as long as their own stored arrays.
				netBannedPlayersIDs = new uint[netBannedPlayersIDsArray.Count];
				for(i=0; i<netBannedPlayersIDsArray.Count; i++)
					netBannedPlayersIDs[i] = (uint)netBannedPlayersIDsArray[i].i;
			}
			
			JSONObject netBannedPlayersNamesArray = jsonObject.GetField("netBannedPlayersNames");
			if(netBannedPlayersNamesArray && netBannedPlayersNamesArray.type==JSONObject.Type.ARRAY &&netBannedPlayersNamesArray.Count>0) {
				netBannedPlayersNames = new string[netBannedPlayersNamesArray.Count];
				for(i=0; i<netBannedPlayersNamesArray.Count; i++)
					netBannedPlayersNames[i] = CloudSave_Utils.DecodeBase64(netBannedPlayersNamesArray[i].str);
			}
			netBannedPlayersChanged = false;
			
			jsonObject.GetField(ref netFairnessRatingVal, "fairnessVal");

			string fairnessTimeStr = string.Empty;
			jsonObject.GetField(ref fairnessTimeStr, "fairnessTime");
			// An empty string keeps the cleared default DateTime. A failed parse also yields
			// DateTime.MinValue, which is the same value.
			if(0!=fairnessTimeStr.Length) {
				DateTime.TryParse(fairnessTimeStr, out netFairnessRatingUpdateTime);
			}
			netFairnessRatingStartedGame = false;
			netFairnessRatingChanged = false;
			// Values left in prefs override the saved rating, for example a decrement written when
			// a multiplayer game started after the last save.
			ReadFairnessRatingFromPrefs();
			
			// The state just loaded counts as saved, so IsChangesCounterRaisedSinceSave returns
			// false until the next change.
			savedChangesCounter = changesCounter;
			return true;
		}
	}

	// compare two saves with stringify
	public static CloudSave_GameInterface.CompareSaveResult CompareSave(string save1, string save2)		
	{
		// save1 plays the local side: larger values in it return Local, and larger values in save2
		// return Cloud.
		JSONObject jsonObject1 = new JSONObject(save1);

		uint uid1 = 0; jsonObject1.GetField(ref uid1, "uid");
		int gems1 = 0; jsonObject1.GetField(ref gems1, "gems");
		int gold1 = 0; jsonObject1.GetField(ref gold1, "gold");
		int stars1 = MissionManager.GetStarsFromSave(jsonObject1.GetField("missions"));
		int upgrade1 = Upgrades.GetNumOfUpgradesWithoutStartValInSave(jsonObject1.GetField("upgrade"));
		int changes1 = 0;
		// A save without a "changesCounter" field gets -1, so any save that has the field ranks
		// above it, since the counter starts at 1.
		if(jsonObject1.GetField("changesCounter"))
			jsonObject1.GetField(ref changes1, "changesCounter");
		else
			changes1 = -1;

		JSONObject jsonObject2 = new JSONObject(save2);

		uint uid2 = 0; jsonObject2.GetField(ref uid2, "uid");
		int gems2 = 0; jsonObject2.GetField(ref gems2, "gems");
		int gold2 = 0; jsonObject2.GetField(ref gold2, "gold");
		int stars2 = MissionManager.GetStarsFromSave(jsonObject2.GetField("missions"));
		int upgrade2 = Upgrades.GetNumOfUpgradesWithoutStartValInSave(jsonObject2.GetField("upgrade"));
		int changes2 = 0;
		if(jsonObject2.GetField("changesCounter"))
			jsonObject2.GetField(ref changes2, "changesCounter");
		else
			changes2 = -1;

		// Within one game the tie-breaks run in this order: changes, stars, upgrades without start
		// value, gems, then gold. For example, changes 7 vs 7 and stars 12 vs 10 returns Local
		// before upgrades are looked at.
		if(uid1==uid2) {
			if(changes1 > changes2)
				return CloudSave_GameInterface.CompareSaveResult.Local;
			if(changes1 < changes2)
				return CloudSave_GameInterface.CompareSaveResult.Cloud;
			if(stars1 > stars2)
				return CloudSave_GameInterface.CompareSaveResult.Local;
			if(stars1 < stars2)
				return CloudSave_GameInterface.CompareSaveResult.Cloud;
			
			if(upgrade1 > upgrade2)
				return CloudSave_GameInterface.CompareSaveResult.Local;
			if(upgrade1 < upgrade2)
				return CloudSave_GameInterface.CompareSaveResult.Cloud;
			
			if(gems1 > gems2)
				return CloudSave_GameInterface.CompareSaveResult.Local;
			if(gems1 < gems2)
				return CloudSave_GameInterface.CompareSaveResult.Cloud;
			
			if(gold1 > gold2)
				return CloudSave_GameInterface.CompareSaveResult.Local;
			if(gold1 < gold2)
				return CloudSave_GameInterface.CompareSaveResult.Cloud;

			return CloudSave_GameInterface.CompareSaveResult.Equal;
		} 
		else if(uid1==0)
			return CloudSave_GameInterface.CompareSaveResult.Cloud;
		else if(uid2==0)
			return CloudSave_GameInterface.CompareSaveResult.Local;
		else
			return CloudSave_GameInterface.CompareSaveResult.Error;
	}

	public static string GetSavePreviewLabels()
	{
		// One label per line, in the same order as the values GetSavePreview returns, so the two
		// texts can be shown side by side.
		return Trl.Get("tCloudLabelMissions") + "\n" + Trl.Get("tCloudLabelUpgrades") + "\n" + Trl.Get("tCloudLabelGems") + "\n" + Trl.Get("tCloudLabelGold");
	}

	public static string GetSavePreview(string save)
	{
		// Fields missing from the save leave their counters at 0 in the preview.
		JSONObject jsonObject = new JSONObject(save);
		int gold = 0, gems = 0;
		jsonObject.GetField(ref gems, "gems");
		jsonObject.GetField(ref gold, "gold");
		
		int stars = MissionManager.GetStarsFromSave(jsonObject.GetField("missions"));
		int upgrade = Upgrades.GetNumOfUpgradesWithoutStartValInSave(jsonObject.GetField("upgrade"));

		return stars + "\n" + upgrade + "\n" + gems + "\n" + gold;
	}

	// get cloud save user ID from local save
	public static uint GetSaveCloudUserId()
	{
		// Returns 0 when no local save exists, the same value as a save without a start user.
		return HaveGameSave() ? GetSaveCloudUserId(LoadGameSave()) : 0;
	}

	// get cloud save user ID from save string
	public static uint GetSaveCloudUserId(string playerSave)
	{
		JSONObject jsonObject = new JSONObject(playerSave);
		uint startUserID = 0;
		// Reads the account recorded when this game started, not "userID", which is the account
		// logged in at the time of the last save.
		jsonObject.GetField(ref startUserID, "startUserID");
		return startUserID;
	}

	/// <summary>
	/// The single storage key under which the whole JSON save string is kept.
	/// </summary>
	[System.NonSerialized] public static string savePlayerName = "player";

	public static bool HaveGameSave()
	{
		return SaveWrapper.HasKey(savePlayerName);
	}
	
	public static string LoadGameSave()
	{
		// if has key we always have string, but may be empty
		return SaveWrapper.GetString(savePlayerName);
	}
	
	public static void StoreGameSave(string gameSave)
	{
		// Writes the string and flushes storage at once, then marks the in-memory counter as
		// saved.
		SaveWrapper.SetString(savePlayerName, gameSave);
		SaveWrapper.Save();
		
		savedChangesCounter = changesCounter;
	}

	protected static void DeleteGameSave(bool deleteOnCloud)
	{
		// Also removes every mission save held by SaveLoadManager, not only the player string.
		SaveWrapper.DeleteKey(savePlayerName);
		SaveLoadManager.DeleteAllSaves();
		SaveWrapper.Save();

		// reset so local save will be sended immediatly
		CloudSave_Controller.ResetLastSendTime();
		
		// With deleteOnCloud the deletion is also pushed to the cloud; otherwise only local data
		// is removed.
		if(deleteOnCloud)
		    CloudSave_Controller.Instance.TrySendDeletedSave();
	}
	
	/// <summary>
	/// Save user data to disk
	/// </summary>
	public static void SaveToDisk()
	{
		// Init runs first so that the state has been cleared and loaded from disk before it is
		// serialized over the stored save.
		Init();
		StoreGameSave(GetSaveString());
	}

	public static void SaveImmediatelyAfterImportantChange()
	{
		// Writes locally first so the cloud send below uses the string that was just stored.
		SaveToDisk();
		
		// reset so local save will be sended immediatly
		CloudSave_Controller.ResetLastSendTime();
		CloudSave_Controller.Instance.TrySendChangedLocalSave();
	}


	public static uint GenerateSaveUID()
	{
		// generate uniq ID for this save
		return (uint)(1 + (UnityEngine.Random.Range(0f, 1f) + DateTime.Now.Second/60f + DateTime.Now.Millisecond/1000f)*10000000f); // one second diff to next value
	}

	/// <summary>
	/// Resets save to new state: no missions complited, no upgrades, no gems and gold
	/// </summary>
	public static void ClearSave(bool deleteOnCloud)
	{
		Init();
		// Memory is reset to defaults before the stored save is deleted. Nothing is written again
		// until the next SaveToDisk.
		ClearAllMembers();
		DeleteGameSave(deleteOnCloud);
	}

	public static void DeleteSaveOnRegisterNewCloudAccount()
	{
		// Clears only local data; the cloud copy is left alone.
		ClearSave(false);
	}

	/// <summary>
	/// Load user data from disk, or generate it if there was no save file
	/// </summary>
	public static bool LoadFromDisk()
	{
		if(!HaveGameSave())
		{
			return false;
		}

		string save = LoadGameSave();
		// A key holding an empty string counts as no save; otherwise the result is whatever
		// LoadFromString reports, including false for a wrong version.
		if(save.Length == 0)
		{
			return false;
		}
		
		return LoadFromString(save);
	}
	
	public static string ExportCloudSave()
	{
		string ret = string.Empty;
		if(HaveGameSave()) {
			ret = LoadGameSave();
			// A stored save without a start user is rewritten from memory. GetSaveString fills
			// startGameCloudSaveUserID from the logged account, so the exported copy carries an
			// owner.
			if(GetSaveCloudUserId(ret)==0) {
				SaveToDisk();
				ret = LoadGameSave();
			}
			
			string savesExported = SaveLoadManager.ExportMissionsToCloudSave();
			if(savesExported.Length>0) {
				JSONObject jsonObject = new JSONObject(ret);
				// The mission saves are added only to the exported string; the locally stored
				// player string stays without this field.
				jsonObject.AddField("SaveLoadManager", savesExported);
				ret = jsonObject.Print();
			}
		}
		else {
			Init();
			// With no local save, a fresh default state is exported with uid 0, so CompareSave
			// lets any real cloud save win over it.
			ret = GetSaveString(true);
		}
		
		return ret;
	}

	public static void ImportCloudSave(string save)
	{
		JSONObject jsonObject = new JSONObject(save);
		string SLMsaves = string.Empty;
		uint userID = 0;
		
		jsonObject.GetField(ref SLMsaves, "SaveLoadManager");
		jsonObject.GetField(ref userID, "startUserID");

		// replacing local save from unknown cloud save
		if(userID != 0 && startGameCloudSaveUserID != 0 && userID != startGameCloudSaveUserID) {
			SaveLoadManager.DeleteAllSaves();
		}
		
		SaveLoadManager.ImportMissionsFromCloudSave(SLMsaves);

		// The imported string is stored as-is, including its "SaveLoadManager" field;
		// LoadFromString ignores that field.
		StoreGameSave(save);
		
		// If the game is already initialized, it is forced to clear and reload from the newly
		// stored string. Otherwise the next Init call loads it.
		if(initialized) {
			initialized = false;
			Init();
		}
	}

	
	// not saved
	[System.NonSerialized] public static string currentMission = string.Empty;
	/// <summary>
	/// A negative value means no override. ClearAllMembers does not reset it; only
	/// OverwriteDifficulty changes it.
	/// </summary>
	[System.NonSerialized] private static int overwrittenDifficulty = -1;
	/// <summary>
	/// IDs of free bonus items already claimed, persisted as "usedFreeBonusItems".
	/// </summary>
	[System.NonSerialized] private static List<int> usedFreeBonusItems = new List<int>();
	/// <summary>
	/// Purchase records kept Base64-encoded, persisted as "inAppPurchasesLog".
	/// </summary>
	[System.NonSerialized] private static List<string> inAppPurchasesLog = new List<string>();
	
	/// <summary>
	/// Called in most static Player methods and on MainMenu start
	/// On first call initializes memebrs, reads player settings, upgrade parameters, missions status from disk
	/// </summary>
	public static void Init()
	{
		if(initialized)
			return;
		
		// The flag is set before loading, so any Init call reached while loading returns at once
		// instead of recursing.
		initialized = true;

		AntiCheat.Initialize();
		
		Debug.Log("Player.Init");
		
		ClearAllMembers();
		LoadFromDisk();
	}
	
	public static void ClearAllMembers()
	{
		currentMission				= string.Empty;
		currentRace					= 0;
		// A cleared state begins with 1 gem and 0 gold.
		gems						= (EncodedInt)1;
		scrolls						= new Scrolls();
		gold						= (EncodedInt)0;
		tutorialFinished			= 0;
		// A counter of 1 against a saved value of 0 marks the new state as unsaved.
		changesCounter				= 1;
		savedChangesCounter			= 0;

		Upgrades.ClearAllMembers();
		MissionManager.ClearAllMembers();
		TeamColorManager.ClearAllMembers();
		usedFreeBonusItems.Clear();
		inAppPurchasesLog.Clear();

		// Each clear starts a new game identity: a new uid, the current save and app versions, the
		// current time and the logged account.
		saveUID						= GenerateSaveUID();
		startGameSaveVersion		= saveVersion;
		startGameAppVersion			= GameConfig.GetApplicationVersion();
		startGameDate				= DateTime.Now.ToString("s"); 
		startGameCloudSaveUserID	= CloudSave_UserSession.logged_account_id;

		netBannedPlayersIDs			= null;
		netBannedPlayersNames		= null;
		netBannedPlayersChanged 	= false;

		netFairnessRatingVal		= 0;
		netFairnessRatingUpdateTime = new DateTime();
		netFairnessRatingStartedGame = false;
		netFairnessRatingChanged 	= false;
	}

	/// <summary>
	/// Checks that ads removal upgrade was bought
	/// </summary>
	public static bool HasRemovedAds()
	{
		Init();
		// Any level above 0 counts as bought, independent of the upgrade's start value.
		return GetUpgrade(eUpgrade.removeAds)>0;
	}

	/// <summary>
	/// Gets current number of units of specified type
	/// </summary>
	public static int GetUnitsCount(eUpgrade u)
	{
		Init();
		// GetParam's result is used without a null check here, unlike in GetUpgrade.
		return Upgrades.GetParam((int)u).GetUnitsCount();
	}

	/// <summary>
	/// Adds number of units of specified type
	/// </summary>
	public static void AddUnitsCount(eUpgrade u,int amount)
	{
		Init();
		UParam up = Upgrades.GetParam((int)u);
		up.SetUnitsCount(up.GetUnitsCount() + amount);
	}

	public static string GetCurrentRacePrefix()
	{
		return GetRacePrefix((eRace)currentRace);
	}

	public static string GetRacePrefix(eRace race)
	{
		// eRace.num falls back to the human prefix instead of producing the name "num".
		if(race == eRace.num)
			race = eRace.human;

		return race.ToString();
	}

	/// <summary>
	/// Adds amount of gems to a current
	/// </summary>
	public static void AddGems(int amount)
	{
		// Goes through SetGems, which raises changesCounter, and then writes to disk immediately.
		SetGems(GetGems()+amount);
		SaveToDisk();
	}

	/// <summary>
	/// Sets current amount of gems
	/// </summary>
	public static void SetGems(int amount)
	{
		SetGems(amount, false);
	}

	public static void SetGems(int amount, bool fromSave)
	{
		// The fromSave overload lets LoadFromString restore the value without counting it as a
		// change.
		gems.setValue(amount);
		if(!fromSave)
			RaiseChangesCounter();
	}
	
	/// <summary>
	/// Gets current number of gems
	/// </summary>
	public static int GetGems()
	{
		return gems.getValue();
	}
	
	/// <summary>
	/// Sets mission name identificator of mission - will generally used as a new parameter to BaseScript.generateLocations
	/// </summary>
	public static void SetCurrentMission(string m)
	{
		// Changing the mission counts as a change, so it is saved with the next SaveToDisk.
		currentMission = m;
		RaiseChangesCounter();
	}

	public static void SetCurrentRace(eRace r)
	{
		currentRace = (int)r;
		RaiseChangesCounter();
	}
	
	/// <summary>
	/// Overwrites difficulty of mission. Used when dragon is hunting, mission AFTER current mission will have Normal difficult when Easy is unlocked.
	/// Set Easy difficulty to next mission (Normal is default)
	/// </summary>
	public static void OverwriteDifficulty(int diff)
	{
		overwrittenDifficulty = diff;
	}
	
	/// <summary>
	/// Gets the difficulty of current mission
	/// </summary>
	public static int GetDifficulty()
	{
		Init();
		// A non-negative override wins; otherwise the difficulty is derived from the stars earned
		// in the current mission.
		return overwrittenDifficulty<0 ? GetDifficultyWithoutOverwrite() : overwrittenDifficulty;
	}
	
	public static int GetDifficultyWithoutOverwrite()
	{
		Init();
		return GetDifficultyWithoutOverwrite(currentMission);
	}
	
	public static int GetDifficultyWithoutOverwrite(string missionID)
	{
		Init();
		// Stars cap the difficulty at 2: with 3 stars this returns 2, and with 0 stars it returns
		// 0.
		return Mathf.Min(MissionManager.GetStars(missionID), 2);
	}

	/// <summary>
	/// Sets the difficulty for current mission when user selects it
	/// </summary>
	public static void SetDifficulty(int difficulty)
	{
		Init();
		// Difficulty and star count share one storage, so choosing a difficulty rewrites that
		// mission's stars.
		MissionManager.SetStars(currentMission, difficulty);
		RaiseChangesCounter();
	}

	public static void RaiseChangesCounter()
	{
		Init();
		// Init is called first so a counter raised before the first load is not wiped by a later
		// ClearAllMembers.
		++changesCounter;
	}
	
	public static bool IsChangesCounterRaisedSinceSave()
	{
		// used by AdsManager to ignore video ads for advanced players
		return savedChangesCounter != changesCounter;
	}

	/// <summary>
	/// Gets advanced team size for human units. But if player not humans advanced team size = 9 always, as well as for not humans.
	/// </summary>
	public static int GetTeamSize(eParty p)
	{
		eRace race = Party.GetPlayerRace(p);
		// Non-humans always get 9. A human with human_TeamSize level 2 gets 2 + 6 = 8.
		if(race!=eRace.human)
			return 9;
		return GetUpgrade(p, eUpgrade.human_TeamSize) + 6;
	}
	
	/// <summary>
	/// Gets the current value of upgrade
	/// </summary>
	public static int GetUpgrade(eUpgrade upgrade)
	{
		return GetUpgrade(Party.GetLocalPlayerParty(), upgrade);
	}

	public static int GetUpgrade(eParty p, eUpgrade upgrade)
	{
		Init();
		// While a multiplayer game exists, its per-party values replace the local upgrade table.
		if(MultiplayerGame.instance)
			return MultiplayerGame.instance.GetPlayerUpgrade(p, upgrade);
		
		UParam U = Upgrades.GetParam((int)upgrade);
		// An unknown upgrade yields 0 instead of failing.
		return U ? U.GetVal() : 0;
	}
	
	/// <summary>
	/// Check that upgrade was bought above its start level
	/// </summary>
	public static bool HasUpgrade(eUpgrade upgrade)
	{
		return HasUpgrade(Party.GetLocalPlayerParty(), upgrade);
	}

	public static bool HasUpgrade(eParty p, eUpgrade upgrade)
	{
		UParam U = Upgrades.GetParam((int)upgrade);
		// An upgrade is owned only above its start level. For start 1 and current 1 this returns
		// false; an unknown upgrade also returns false.
		return U ? GetUpgrade(p, upgrade)>U.startVal : false;
	}

	/// <summary>
	/// Adds one level of upgrade.
	/// </summary>
	public static void AddUpgrade(eUpgrade upgrade)
	{
		Upgrades.GetParam((int)upgrade).AddVal(1);
		if(upgrade == eUpgrade.removeAds)
			AdsManager.UpdateRemovedAds();
		SaveToDisk();
	}

	/// <summary>
	/// Gets the price of next upgrade in gem. Should be checked by HasUpgrade that upgrade not overflow
	/// </summary>
	public static int UpgradePrice(int upgradeId)
	{
		// Reads the price straight from the upgrade parameter without checking its level.
		return Upgrades.GetParam(upgradeId).UpgradePriceGem();
	}

	/// <summary>
	/// Check that upgrade is available and user has enough gems to make upgrade
	/// </summary>
	public static bool CanUpgrade(eUpgrade upgrade)
	{
		return Upgrades.GetParam((int)upgrade).CanUpgrade();
	}

	/// <summary>
	/// Resets level of all upgrades to zero
	/// </summary>
	public static void ClearAllUpgrades()
	{
		// Resets every upgrade through Upgrades.ClearAll and writes to disk immediately.
		Upgrades.ClearAll();
		SaveToDisk();
	}

	/// <summary>
	/// Check that user finish mission at least on Easy (ore higher) level.
	/// </summary>
	public static bool HasMission(string missionID)
	{
		Init();
		return MissionManager.GetStars(missionID)>0;
	}

	/// <summary>
	/// Used after winning scene to add star for current mission if player win on normal or hard mode and to update scrolls list set on map
	/// </summary>
	public static void Victory(bool addStar)
	{
		// In skirmish the mission's scrolls are copied and negative ones removed, but stars are
		// never added.
		if(Skirmish.skirmish) {
			// no addStar in skirmish
			scrolls.CopyScrollsFrom(Mission.GetScrolls(), true);
			scrolls.RemoveNegativeScrolls();
			RaiseChangesCounter();
		}
		else if(!Tutorial.tutorial) {
			// A star is added only in campaign missions and only when addStar is set.
			if(addStar)
				MissionManager.AddStar(currentMission);
			scrolls.CopyScrollsFrom(Mission.GetScrolls(), true);
			scrolls.RemoveNegativeScrolls();
			RaiseChangesCounter();
		}

		// The save is written in every case, including tutorial missions where nothing above
		// changed.
		SaveToDisk();
	}

	/// <summary>
	/// Gets scroll abilities list.
	/// </summary>
	public static Scrolls GetScrolls()
	{
		Init();
		// Returns the live object, so callers changing it change the saved state without raising
		// changesCounter.
		return scrolls;
	}
	
	/// <summary>
	/// Adds amount of gold to a current gold amount
	/// </summary>
	public static void AddGold(int g)
	{
		// AddGold only raises the counter through SetGold; AddExtraGoldReward adds the disk write.
		SetGold(GetGold() + g);
	}
	
	/// <summary>
	/// Sets current amount of gold
	/// </summary>
	public static void SetGold(int g)
	{
		SetGold(g, false);
	}

	public static void SetGold(int g, bool fromSave)
	{
		gold.setValue(g);
		if(!fromSave)
			RaiseChangesCounter();
	}
	
	/// <summary>
	/// Gets current number of gold
	/// </summary>
	public static int GetGold()
	{
		return gold.getValue();
	}

	public static void AddExtraGoldReward(int g)
	{
		Init();
		AddGold(g);
		
		SaveToDisk();
	}
	
	public static bool HaveUsedFreeBonusItem(int id)
	{
		for(int i=0; i<usedFreeBonusItems.Count; i++)
			if(usedFreeBonusItems[i]==id)
				return true;
		return false;
	}
	
	public static void SetUsedFreeBonusItem(int id)
	{
		// Adds the ID even if it is already present; HaveUsedFreeBonusItem only tests for
		// presence.
		usedFreeBonusItems.Add(id);
		RaiseChangesCounter();
	}
	
	public static void AddInAppPurchaseLog(string inAppLog)
	{
		// Entries are encoded when added, so GetSaveString writes them unchanged.
		inAppPurchasesLog.Add(CloudSave_Utils.EncodeBase64(inAppLog));
		RaiseChangesCounter();
	}
	
	public static List<string> GetInAppPurchaseLog()
	{
		// Returns the live list with its entries still Base64-encoded.
		return inAppPurchasesLog;
	}
	
	public static void SetTutorialFinished(bool f)
	{
		Init();
		tutorialFinished = f == true ? 1 : 0;
		RaiseChangesCounter();
	}

	public static bool IsTutorialFinished()
	{
		Init();
		// Any value above 0 counts as finished.
		return tutorialFinished > 0;
	}

	public static eUpgrade GetUnlockRaceUpgrade(eRace race)
	{
		switch(race)
		{
			// Humans need no unlock upgrade; other races map to their own upgrade.
			case eRace.human	:	return eUpgrade.none;
			case eRace.greenskin:	return eUpgrade.greenskin_Race;
			case eRace.elf		:	return eUpgrade.elf_Race;
			case eRace.dwarf	:	return eUpgrade.dwarf_Race;
		}

		Debug.LogError("Wrong race " + race);
		// Unknown races are logged and treated like a race that needs no upgrade.
		return eUpgrade.none;
	}

	public static bool HasRaceUnlocked(eRace race)
	{
		Init();

		eUpgrade upgrade = GetUnlockRaceUpgrade(race);
		// Races with no unlock upgrade, such as human, count as unlocked.
		return (upgrade != eUpgrade.none) ? HasUpgrade(upgrade) : true;
	}
	
	public static void UnlockRace(eRace race)
	{
		Init();

		eUpgrade upgrade = GetUnlockRaceUpgrade(race);
		// For a race that needs no upgrade there is nothing to buy, so nothing is saved.
		if(upgrade == eUpgrade.none)
			return;

		AddUpgrade(upgrade);
		// AddUpgrade has already saved, so this writes the same state a second time.
		SaveToDisk();
	}

	public static string GetBaseSceneName(eRace race)
	{
		// An invalid race is logged, but the scene name is still built from it.
		if(!Race.IsPlayableRace(race))
			Debug.LogError("Wrong race " + race);

		return LoadingLevel.levelBasePrefix + race;
	}

	public static string GetMapSceneName(eRace race)
	{
		if(!Race.IsPlayableRace(race))
			Debug.LogError("Wrong race " + race);

		return LoadingLevel.levelMapPrefix + race;
	}

	public static bool IsFirstRaceMissionFinished(eRace race)
	{
		Init();

		bool res;
		// A race counts as started once its first mission has at least one star.
		if(race == eRace.human)
			res = HasMission(MissionManager.instance.humanFirstMission);
		else if(race == eRace.greenskin)
			res = HasMission(MissionManager.instance.greenskinFirstMission);
		else if(race == eRace.elf)
			res = HasMission(MissionManager.instance.elfFirstMission);
		else if(race == eRace.dwarf)
			res = HasMission(MissionManager.instance.dwarfFirstMission);
		else
		{
			Debug.LogError("Wrong race " + race);
			res = false;
		}

		return res;
	}

	public static string GetLoadBaseOrMapSceneName(eRace race, bool fromMap)
	{
		Init();
		if(!IsTutorialFinished())
			return LoadingLevel.levelMainMenu;
		// An unfinished tutorial leads to the main menu. Otherwise a race whose first mission is
		// done gets its base scene; if not, a call from the map returns to the main menu and any
		// other call goes to the map.
		return IsFirstRaceMissionFinished(race) ? GetBaseSceneName(race) : fromMap ? LoadingLevel.levelMainMenu : GetMapSceneName(race);
	}
	
	public static float GetExtraMissionGoldMul(eParty party)
	{
		float res = 1f;
		eRace race = Party.GetPlayerRace(party);
		// Example: an elf with elf_ExtraMissionGold 2 and human_ExtraMissionGold 1 gets 1 + 0.2 +
		// 0.1 = 1.3. Other races get only the human bonus.
		if(race == eRace.elf)
			res += 0.1f * GetUpgrade(party, eUpgrade.elf_ExtraMissionGold);
		res += 0.1f * GetUpgrade(party, eUpgrade.human_ExtraMissionGold);
		return res;
	}
	
	[System.NonSerialized] public static uint[] netBannedPlayersIDs = null;
	[System.NonSerialized] public static string[] netBannedPlayersNames = null;
	/// <summary>
	/// Set by the ban-list mutators and cleared by GetSaveString and LoadFromString.
	/// </summary>
	[System.NonSerialized] public static bool netBannedPlayersChanged = false;

	public static bool IsNetBannedPlayerID(uint uid)
	{
		if(null!=netBannedPlayersIDs) {
			for(int i=0; i<netBannedPlayersIDs.Length; i++)
				if(netBannedPlayersIDs[i]==uid)
					return true;
		}
		return false;
	}

	public static void AddNetBannedPlayerID(uint uid, string name)
	{
		uint[] prevNetBannedPlayersIDs = netBannedPlayersIDs;
		string[] prevNetBannedPlayersNames = netBannedPlayersNames;
		
		// Each array grows by one element and the old entries are copied over, so IDs and names
		// are appended at the last index of their own arrays.
		if(null!=prevNetBannedPlayersIDs) 	netBannedPlayersIDs = new uint[prevNetBannedPlayersIDs.Length + 1];
		else								netBannedPlayersIDs = new uint[1];

		if(null!=prevNetBannedPlayersNames)	netBannedPlayersNames = new string[prevNetBannedPlayersNames.Length + 1];
		else								netBannedPlayersNames = new string[1];
		
		int i;
		if(null!=prevNetBannedPlayersIDs) {
			for(i=0; i<prevNetBannedPlayersIDs.Length; i++)
				netBannedPlayersIDs[i] = prevNetBannedPlayersIDs[i];
		}
		
		if(null!=prevNetBannedPlayersNames) {
			for(i=0; i<prevNetBannedPlayersNames.Length; i++)
				netBannedPlayersNames[i] = prevNetBannedPlayersNames[i];
		}
		
		netBannedPlayersIDs[netBannedPlayersIDs.Length-1] = uid;
		netBannedPlayersNames[netBannedPlayersNames.Length-1] = name;

		RaiseChangesCounter();
		// The flag marks the list as changed until the next GetSaveString or LoadFromString.
		netBannedPlayersChanged = true;
	}

	public static void ClearNetBannedPlayersIDs(bool saveChanges)
	{
		// Nothing changes when both arrays are already null, so clearing an empty list does not
		// raise the counter or save.
		if(null!=netBannedPlayersIDs || null!=netBannedPlayersNames) {
			netBannedPlayersIDs = null;
			netBannedPlayersNames = null;

			RaiseChangesCounter();
			netBannedPlayersChanged = true;

			// The disk write is optional, so callers can batch it with other changes.
			if(saveChanges)
				SaveToDisk();
		}
	}

	public static bool IsUsingMultiplayerFairnessRating()
	{
		// Every fairness method below does nothing, or reports 0 or false, when this config flag
		// is off.
		return GameConfig.GetConfigValueAsBool("MultiplayerUseFairnessRating");
	}

	[System.NonSerialized] public static int netFairnessRatingVal = 0;
	/// <summary>
	/// Time of the last rating change; StepMultiplayerFairnessRating measures elapsed minutes from
	/// it.
	/// </summary>
	[System.NonSerialized] public static DateTime netFairnessRatingUpdateTime = new DateTime();
	/// <summary>
	/// Set at game start and cleared at game end, so an end without a matching start is ignored.
	/// </summary>
	[System.NonSerialized] public static bool netFairnessRatingStartedGame = false;
	[System.NonSerialized] public static bool netFairnessRatingChanged = false;

	public static void ResetFairnessRating()
	{
		netFairnessRatingVal = 0;
		// The zero is written to prefs first, and the disk save then clears that prefs copy
		// because the value is in the save string.
		SaveFairnessRatingToPrefs();
		SaveToDisk();
	}
	
	public static void UpdateFairnessRatingOnStartMultiplayerGame()
	{
		if(!IsUsingMultiplayerFairnessRating())
			return;
		
		netFairnessRatingStartedGame = true;
		netFairnessRatingChanged = true;
		// The rating drops by one at every start but not below the configured minimum. With a
		// value of 3 and a minimum of -5 it becomes 2.
		netFairnessRatingVal = Mathf.Max(netFairnessRatingVal-1, GameConfig.GetConfigValueAsInt("MultiplayerFairnessRatingMinVal"));
		netFairnessRatingUpdateTime = DateTime.Now;
		// Written to prefs at once, so if no end or save follows, the next LoadFromString restores
		// the decremented value.
		SaveFairnessRatingToPrefs();
		DevConsole.Log("Fairness Start -> " + netFairnessRatingVal);
	}

	public static void UpdateFairnessRatingOnEndMultiplayerGame(bool disconnected)
	{
		if(!IsUsingMultiplayerFairnessRating())
			return;
		
		if(!netFairnessRatingStartedGame)
			return;
		
		netFairnessRatingStartedGame = false;
		netFairnessRatingChanged = true;
		
		if(!disconnected)
			netFairnessRatingVal = Mathf.Min(netFairnessRatingVal + 1 +1, GameConfig.GetConfigValueAsInt("MultiplayerFairnessRatingMaxVal"));
		netFairnessRatingUpdateTime = DateTime.Now;
		// The game ended normally, so the prefs copy is no longer needed; the value stays in
		// memory until the next save.
		ResetFairnessRatingFromPrefs();
		DevConsole.Log("Fairness End -> " + netFairnessRatingVal);
	}
	
	public static int GetMultiplayerFairnessRating()
	{
		return IsUsingMultiplayerFairnessRating() ? netFairnessRatingVal : 0;
	}
	
	public static bool IsLowLevelMultiplayerFairnessRating()
	{
		// Low means at or below the configured low limit.
		return IsUsingMultiplayerFairnessRating() && netFairnessRatingVal <= GameConfig.GetConfigValueAsInt("MultiplayerFairnessRatingLowLimit");
	}

	public static void SaveFairnessRatingToPrefs()
	{
		ObscuredPrefs.SetInt("FairnessRatingVal", netFairnessRatingVal);
		ObscuredPrefs.SetString("FairnessRatingUpdateTime", netFairnessRatingUpdateTime.ToString("s"));
		// Flushed immediately so the value survives the process ending before the next save.
		ObscuredPrefs.Save();
	}

	public static void ResetFairnessRatingFromPrefs()
	{
		ObscuredPrefs.DeleteKey("FairnessRatingVal");
		ObscuredPrefs.DeleteKey("FairnessRatingUpdateTime");
		ObscuredPrefs.Save(); 
	}

	public static void ReadFairnessRatingFromPrefs()
	{
		// Each key is read only if present, so missing prefs leave the loaded save values
		// unchanged.
		if(ObscuredPrefs.HasKey("FairnessRatingVal")) {
			netFairnessRatingVal = ObscuredPrefs.GetInt("FairnessRatingVal");
			DevConsole.Log("Fairness read from prefs -> " + netFairnessRatingVal);
		}
		if(ObscuredPrefs.HasKey("FairnessRatingUpdateTime")) {
			DateTime.TryParse(ObscuredPrefs.GetString("FairnessRatingUpdateTime"), out netFairnessRatingUpdateTime);
		}
	}
	
	public static void StepMultiplayerFairnessRating()
	{
		if(!IsUsingMultiplayerFairnessRating())
			return;
		
		if(IsLowLevelMultiplayerFairnessRating()) {
			// for lower fairness rating: 1 point every X minuites
			int minutesRaisingStep = GameConfig.GetConfigValueAsInt("MultiplayerFairnessRatingRaiseLowLimitTimeMin");
			// A step of 0 minutes turns the time-based rise off.
			if(minutesRaisingStep==0)
				return;
			
			TimeSpan timeSpan = DateTime.Now - netFairnessRatingUpdateTime;
			// Whole steps only. With a 10-minute step and 35 minutes elapsed, 3 steps are counted.
			int raisingFractions = (int)(timeSpan.TotalMinutes / minutesRaisingStep);
			if(raisingFractions<=0)
				return;
			
			// max update value is low limit + 1, otherwise we can have a lot of raising steps if player spend a lot of time in main menu without playing
			netFairnessRatingVal = Mathf.Min(netFairnessRatingVal + raisingFractions, GameConfig.GetConfigValueAsInt("MultiplayerFairnessRatingLowLimit")+1);
			
			// The timer restarts now, so leftover minutes are dropped: 35 minutes at 10 per step
			// loses 5.
			netFairnessRatingUpdateTime = DateTime.Now;
			netFairnessRatingChanged = true;
			DevConsole.Log("Fairness time low rise -> " + netFairnessRatingVal);
		}
	}

	static public bool CanCreateMultiplayerClan()
	{
		// No condition is checked; clan creation is always allowed.
		return true;
	}

	/// <summary>
	/// These multiplayer callbacks have empty bodies and change no state.
	/// </summary>
	public static void BackFromMulti(eBackFromMulti result)
	{
	}

	public static void EndMultiMission()
	{
	}

	public static void OnMultiplayerHostMigrated()
	{
	}

	public static string GemsText(int count)
	{
		// Counts 0 to 4 use their own keys, so 3 gives " " plus the text for "t3Gems". Negative
		// counts and 5 or more use the number with "tGems", so 7 gives " 7 " plus that text.
		return (count>=0 && count<5) ? " " + Trl.Get("t" + count + "Gems") : " " + count + " " + Trl.Get("tGems");
	}
}
