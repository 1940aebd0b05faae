/*
 * Holds a mission's scene name, save id and star count. AddStar caps the count at 3, and star
 * changes raise the player's change counter.
 */
using UnityEngine;

[System.Serializable]
public class MissionData : MonoBehaviour
{
	public string scene_name = "mission_1";
	public int saveID;
	public string onlineGuideID = string.Empty;

	private int stars = 0;
	private string prev_scene_name = string.Empty;

	public string Previous() { return prev_scene_name; }
	public void SetPrevious(string sceneName) { prev_scene_name = sceneName; }

	public int GetStars() { return stars; }
	public void SetStars(int s) { SetStars(s, false); }
	/// <summary>
	/// fromSave true skips the counter, so values restored from a save are not counted as changes.
	/// </summary>
	public void SetStars(int s, bool fromSave)
	{
		stars = s;
		if(!fromSave) Player.RaiseChangesCounter();
	}

	public void AddStar()
	{ if(stars < 3) { stars++; Player.RaiseChangesCounter(); } }

	public int GetSaveID() { return saveID; }

	public void UpdateName()
	{
		gameObject.name = scene_name;
	}
}
