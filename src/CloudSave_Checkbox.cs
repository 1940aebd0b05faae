using UnityEngine;

/// <summary>
/// A check box: a click through MUI_Input flips isChecked and sends the new value to function on
/// target (e.g. UI_Settings.OnChangedSignToNewsletterCheckbox(bool), or OnReady of the lobby);
/// checkMark is shown while it is checked.
/// </summary>
[System.Serializable]
public class CloudSave_Checkbox : MonoBehaviour
{
	public bool isChecked;
	public GameObject checkMark;
	public GameObject target;
	public string function = string.Empty;

	public virtual void MUI_Click()
	{
		isChecked = !isChecked;
		if (target && function.Length > 0)
			target.SendMessage(function, isChecked);
	}

	public virtual void Update()
	{
		if (checkMark)
			checkMark.SetActive(isChecked);
	}
}
