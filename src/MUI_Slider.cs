using UnityEngine;

/// <summary>
/// A slider of the settings, length units long along x and centred on its object: while it is
/// held, the pointer's place along it sets its eSlider value in MUI_data, 0 at the left end to 1
/// at the right end.
/// </summary>
[System.Serializable]
public class MUI_Slider : MonoBehaviour
{
	public eSlider id;
	public float length = 1;

	public virtual void Update()
	{
		Camera cam = MUI_Input.GetUICamera();
		if (!cam || MUI_Input.MUIObject != gameObject)
			return;
		Vector3 left = cam.WorldToScreenPoint(transform.position - new Vector3(length / 2, 0, 0));
		Vector3 right = cam.WorldToScreenPoint(transform.position + new Vector3(length / 2, 0, 0));
		if (right.x != left.x)
			MUI_data.SetFloat(id, Mathf.Clamp01((Input.mousePosition.x - left.x) / (right.x - left.x)));
	}
}
