/*
 * Each instance is a mission marker on the map. OnEnable labels it with the translated "t" + id
 * text. It then either destroys itself or picks a star-count material, using the
 * "UI_mission_marker_e_" variant when the mission's saveID is 300 or more; the tutorial mission
 * always gets the "_3" material. Unowned, non-tutorial missions pulse in size and have the map
 * scrolled to them.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class MissionButton : MonoBehaviour
{
	public string id;

	private TextMesh title;
	private BoxCollider box;
	/// <summary>
	/// Captured in Start, which runs after the first OnEnable; the pulse in Update scales this
	/// between 0.8 and 1.0 (0.9 ± 0.1) with a period of about 1.57 seconds.
	/// </summary>
	private Vector3 scale;
	private bool pulsing;
	
	public void Start ()
	{
		scale = transform.localScale;
	}
	
	public void OnEnable ()
	{
		if(!box) box = GetComponent<BoxCollider>();
		
		title = transform.Find("Text").GetComponent<TextMesh>();
		title.alignment = TextAlignment.Center;
		title.color = Color.black;
		title.text = string.Empty;

		renderer.enabled = true;
		if(box) box.enabled = true;

		title.alignment = TextAlignment.Center;
		title.text = Trl.Get("t" + id);

		string prev = MissionManager.GetPrevious(id);
		// An empty previous id means the mission has no predecessor, so it is never destroyed
		// here.
		if(prev != string.Empty && !Player.HasMission(id) && !Player.HasMission(prev))
		{
			Destroy(gameObject);
		}
		else
		{
			MissionData md = MissionManager.GetData(id);
			string path = "UI_mission_marker_";

			if(md && md.saveID >= 300) path = "UI_mission_marker_e_";

			if(id != MissionManager.instance.tutorialMission && !Player.HasMission(id))
			{
				pulsing = true;
				StartCoroutine(Scroll());
			}

			if(id == MissionManager.instance.tutorialMission)
				renderer.material = Resources.Load("UI_mission_marker_3") as Material;
			else
				renderer.material = Resources.Load(path + MissionManager.GetStars(id)) as Material;
		}
	}

	public IEnumerator Scroll()
	{
		// Waits one frame before centring the map on this marker.
		yield return null;
		ZoomMap.LookAt(transform.localPosition);
	}

	public void Update ()
	{
		if(pulsing)
			transform.localScale = scale * (0.9f + 0.1f * Mathf.Sin(Time.time * 4));
		
		title.renderer.enabled = MUI_data.Get(eCheck.UI);
	}
		
	/// <summary>
	/// Opens this mission's description through the UI_Missions component on the grandparent
	/// transform.
	/// </summary>
	public void Click()
	{
		((UI_Missions)transform.parent.parent.GetComponent(typeof(UI_Missions))).OpenDescription(id);
	}
}
