using UnityEngine;

/// <summary>
/// An option of the settings: a click turns its eCheck option in MUI_data on or off; checkMark is
/// shown while the option is on.
/// </summary>
[System.Serializable]
public class MUI_Checkbox : MonoBehaviour
{
	public eCheck id;
	public GameObject checkMark;

	public virtual void MUI_Click()
	{
		MUI_data.Set(id, !MUI_data.Get(id));
	}

	public virtual void Update()
	{
		if (checkMark)
			checkMark.SetActive(MUI_data.Get(id));
	}
}
