using UnityEngine;

/// <summary>
/// Moves its object (a row of items) with the drag, within the size set by SetSize: x from its
/// start position to size.x to the left, y up to size.y upwards.
/// </summary>
[System.Serializable]
public class MUI_Scroller : MonoBehaviour
{
	public float speed = 10;			// units moved by a drag across the whole screen height

	private Vector2 size;
	private Vector3 startPos;

	public virtual void Awake()
	{
		startPos = transform.localPosition;
	}

	public virtual void SetSize(Vector2 s)
	{
		size = s;
		Move(Vector3.zero);
	}

	public virtual void Update()
	{
		if (MUI_Input.drag)
			Move(MUI_Input.vDrag * speed / MUI_Screen.height);
	}

	private void Move(Vector3 d)
	{
		Vector3 p = transform.localPosition + d;
		p.x = Mathf.Clamp(p.x, startPos.x - Mathf.Max(size.x, 0), startPos.x);
		p.y = Mathf.Clamp(p.y, startPos.y, startPos.y + Mathf.Max(size.y, 0));
		transform.localPosition = p;
	}
}
