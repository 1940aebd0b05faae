/*
 * A persistent single-instance testing component: each frame it turns ticked inspector flags into
 * one-shot actions, and it also offers helpers to hide and restore the interface, cycle test
 * resolutions, take screenshots, load every mission in turn and grant scrolls. Hiding and showing
 * share the hiddenUI list and hiddenLabel, so a restore re-enables exactly what the last hide
 * turned off. The static MUI_setup_Scaler.currTestResolutionsIndex drives both the resolution in
 * use and the screenshot file names. The static screenNum gives screenshots taken after one
 * PrepareScreenShotNum call the same number.
 */
using UnityEngine;
using System.Collections;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class TestingHelper : MonoBehaviour
{
	public static TestingHelper instance;

	public bool savePlayerNow;
	public bool deleteSaves;
	public bool setTutorialFinished;
	public bool callVictory;
	public bool callDefeat;
	public bool addGem;
	public bool addGold;
	public bool addAllScrollsAndPotions;
	public bool resetGemsAndGold;
	public eUpgrade resetUpgrade = eUpgrade.none;
	public bool loadAllMissions;
	public bool resetMultiFairnessRating;
	public bool immortalMode;

	public static int screenNum = 0;

	string messageResolution = string.Empty;
	float messageResolutionEndTime = 0.0f;
	bool interfaceHidden = false;
	bool unitIconsHidden = false;
	System.Collections.Generic.List<GameObject> hiddenUI = new System.Collections.Generic.List<GameObject>();
	GameObject hiddenLabel;
	bool isTestAccount = false;

	public void Start()
	{
		// A later copy, for example one placed in a newly loaded scene, destroys its own
		// GameObject so the first persistent instance stays the only one.
		if (instance) {
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	public void OnLevelWasLoaded(int level)
	{
		// The check reruns after every level load, but nothing here sets isTestAccount back to
		// false once it is true.
		if (CloudSave_UserSession.IsLoggedIn()) {
			if (CloudSave_UserSession.logged_account_id == 1 || CloudSave_UserSession.logged_account_id == 4 || CloudSave_UserSession.logged_account_id == 1433359 || CloudSave_UserSession.logged_account_id == 622480 || CloudSave_UserSession.logged_account_id == 1597354) {
				isTestAccount = true;
			}
		}
	}

	public bool IsTestAccount()
	{
		return isTestAccount;
	}

	public void Update()
	{
		StepTestingMode();
		// Each flag is cleared before its action runs, so ticking a box fires the action once
		// rather than on every frame.
		if (savePlayerNow) {
			savePlayerNow = false;
			Player.SaveToDisk();
		}
		if (deleteSaves) {
			deleteSaves = false;
			Player.ClearSave(true);
		}
		if (setTutorialFinished) {
			setTutorialFinished = false;
			Player.SetTutorialFinished(true);
			Player.SaveToDisk();
		}
		if (callVictory) {
			callVictory = false;
			UI_Victory.Victory();
		}
		if (callDefeat) {
			callDefeat = false;
			UI_Victory.Defeat();
		}
	}

	public void NextResolution()
	{
		MUI_setup_Scaler.currTestResolutionsIndex++;
		// The index wraps around to 0. With three test resolutions the sequence is 0, 1, 2, 0.
		if (MUI_setup_Scaler.currTestResolutionsIndex >= MUI_setup_Scaler.testResolutions.Length) {
			MUI_setup_Scaler.currTestResolutionsIndex = 0;
		}
		Screen.SetResolution(MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].width, MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].height, false);
		messageResolution = "Resolution changed to: " + MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].width + "x" + MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].height + " (" + MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].screenshotName + ")";
		// Unscaled time keeps the three-second message duration independent of the game's time
		// scale.
		messageResolutionEndTime = Time.unscaledTime + 3.0f;
	}

	/// <summary>
	/// Returns true when UI is hidden
	/// </summary>
	public bool IsUIHidden()
	{
		return interfaceHidden;
	}

	/// <summary>
	/// Returns true when Unit Icons are hidden
	/// </summary>
	public bool AreUnitIconsHidden()
	{
		return unitIconsHidden;
	}

	/// <summary>
	/// Hide the User interface. Minimap and right statistics panel is left visible.
	/// </summary>
	public void HideUI(bool hide)
	{
		// Returning early on a repeated hide matters. HideUIUnderCamera clears hiddenUI and
		// records only active children, so a second hide would record nothing, and the later
		// restore would leave the UI hidden.
		if (hide == interfaceHidden) {
			return;
		}
		if (hide) {
			interfaceHidden = true;
		}
		else {
			interfaceHidden = false;
		}
		if (interfaceHidden) {
			// Find MUI_Camera under "Player" gameobject
			GameObject go = GameObject.Find("MUI_Camera");
			if (!go) {
				go = GameObject.Find("Player/MUI_Camera");
			}
			if (!go) {
				go = GameObject.Find("PlayerBase/MUI_Camera");
			}
			if (go) {
				HideUIUnderCamera(go);
			}
			// Find mission label
			go = GameObject.Find("NAPISY/window");
			if (go) {
				go.SetActive(false);
				hiddenLabel = go;
			}
		}
		else {
			if (hiddenUI.Count > 0) {
				ShowUIUnderCamera();
				hiddenUI.Clear();
			}
			if (hiddenLabel) {
				hiddenLabel.SetActive(true);
				hiddenLabel = null;
			}
		}
	}

	public void HideUIUnderCamera(GameObject root)
	{
		hiddenUI.Clear();
		foreach (Transform tr in root.transform) {
			// The ColorSetup quad is skipped, so it stays visible while the rest of the UI is
			// hidden.
			if (ColorSetup.instance && tr.gameObject == ColorSetup.instance.quad) {
				continue;
			}
			// Only children that are active at this moment are recorded, so a later restore does
			// not turn on elements that were already off.
			if (tr.gameObject.activeSelf) {
				tr.gameObject.SetActive(false);
				hiddenUI.Add(tr.gameObject);
			}
		}
	}

	public void ShowUIUnderCamera()
	{
		for (int i = 0; i < hiddenUI.Count; i++) {
			hiddenUI[i].SetActive(true);
		}
	}

	/// <summary>
	/// Make one test step
	/// </summary>
	public void StepTestingMode()
	{
	}

	/// <summary>
	/// Increases the screenshot number.
	/// </summary>
	public void PrepareScreenShotNum(bool allRes)
	{
		screenNum++;
		string suffix = string.Empty + MUI_Screen.width + "x" + MUI_Screen.height;
		// Whenever a test resolution is selected or allRes is set, the suffix comes from the first
		// test resolution's screenshotName.
		if (MUI_setup_Scaler.currTestResolutionsIndex >= 0 || allRes) {
			suffix = MUI_setup_Scaler.testResolutions[0].screenshotName;
		}
		string fileName = "Screenshot_" + screenNum.ToString("0000") + "_" + suffix + ".png";
	}

	/// <summary>
	/// Takes the screenshot. Suffix parameter is added after the screenshot name.
	/// PrepareScreenShotNum must be called before this function.
	/// </summary>
	public void TakeScreenshot(string suffix)
	{
		string res = string.Empty + MUI_Screen.width + "x" + MUI_Screen.height;
		// An index of 0 or more means a test resolution is in effect, and the file is named after
		// its screenshotName instead of the pixel size.
		if (MUI_setup_Scaler.currTestResolutionsIndex >= 0) {
			res = MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].screenshotName;
		}
		// With screenNum 7 and suffix "_NoUI" the name becomes "Screenshot_0007_" + res +
		// "_NoUI.png", because the suffix is appended directly after res.
		string fileName = "Screenshot_" + screenNum.ToString("0000") + "_" + res + suffix + ".png";
		Application.CaptureScreenshot(fileName);
	}

	public IEnumerator TakeScreenshotAllRes()
	{
		FPS_counter.show = false;
		MUI_setup_Scaler.currTestResolutionsIndex = 0;
		while (MUI_setup_Scaler.currTestResolutionsIndex < MUI_setup_Scaler.testResolutions.Length) {
			Screen.SetResolution(MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].width, MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].height, false);
			Debug.Log("Resolution changed to " + MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].width + "x" + MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].height + " " + MUI_setup_Scaler.testResolutions[MUI_setup_Scaler.currTestResolutionsIndex].screenshotName);
			// Two ordinary frames and two end-of-frame waits give the new resolution and the UI
			// layout time to settle before the capture.
			yield return null;
			yield return null;
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			// interface visible first
			if (interfaceHidden) {
				HideUI(false);
			}
			// screenNum is not changed in this loop, so all the shots differ only by their
			// resolution name and the "_NoUI" suffix.
			TakeScreenshot(string.Empty);
			HideUI(true);
			yield return null;
			yield return null;
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			TakeScreenshot("_NoUI");
			HideUI(false);
			yield return null;
			MUI_setup_Scaler.currTestResolutionsIndex++;
		}
		// The last resolution stays in use.
		MUI_setup_Scaler.currTestResolutionsIndex = MUI_setup_Scaler.testResolutions.Length - 1;
	}

	public IEnumerator LoadAllMissions()
	{
		for (int i = 0; i < MissionManager.data.Length; i++) {
			string mission = MissionManager.data[i].scene_name;
			Debug.Log("---- Loading " + mission + " ----");
			Player.SetCurrentMission(mission);
			SaveLoadManager.ClearSaveNow();
			yield return null;
			// Before each load the current mission is set and the save is cleared, then the loop
			// waits a fixed five seconds per mission.
			LoadingLevel.LoadLevel(mission, false);
			yield return new WaitForSeconds(5);
		}
	}

	public void AddAllScrollsAndPotions(int cnt)
	{
		// Two ranges of eScroll values, 18 and then 12 of them, each receive cnt items.
		for (int i = 1; i <= 18; i++) {
			Player.GetScrolls().AddScroll((eScroll)i, cnt);
		}
		for (int i = 101; i <= 112; i++) {
			Player.GetScrolls().AddScroll((eScroll)i, cnt);
		}
	}

}
