using UnityEngine;

/// <summary>
/// The pointer input of the UI, on the UI camera's object. Once a frame it reads the mouse and
/// leaves the result in static fields that last that one frame: hitObject on a press, bUp and
/// hitObjectUp on the release, drag and vDrag while a press has moved past dragDistance, zoom and
/// zoomVal from the mouse wheel. A press on a UI object (MUI layer, seen by the UI camera) takes
/// precedence over the world: it is held in MUIObject, and a release on that same object sends it
/// "MUI_Click" (MUI_Button, MUI_InputText, MUI_Checkbox). Other objects are found on the layers
/// added with AddLayer, through the UI camera first, then through the world camera (SetCamera, else
/// the main camera).
/// </summary>
[System.Serializable]
public class MUI_Input : MonoBehaviour
{
	public float dragDistance = 10;		// pixels a press moves before it becomes a drag

	[System.NonSerialized]
	public static GameObject hitObject;		// object pressed this frame (not a UI object)
	[System.NonSerialized]
	public static GameObject hitObjectUp;	// object under the release this frame (not a UI object)
	[System.NonSerialized]
	public static bool bUp;					// released this frame
	[System.NonSerialized]
	public static bool drag;				// the press is being dragged
	[System.NonSerialized]
	public static Vector3 vDrag;			// pointer movement of this frame while dragging, in pixels
	[System.NonSerialized]
	public static bool zoom;
	[System.NonSerialized]
	public static float zoomVal;			// mouse wheel steps this frame
	[System.NonSerialized]
	public static GameObject MUIObject;		// UI object held down; null once released or let go
	[System.NonSerialized]
	public static float camera2ResolutionMul = 1;	// screen to world camera pixels (ColorSetup's render texture)

	[System.NonSerialized]
	static MUI_Input instance;
	[System.NonSerialized]
	static Camera worldCamera;
	[System.NonSerialized]
	static int layers = 1 << 9;				// layers added with AddLayer, and 9: FightManager's markers
											// drawn over the map's render texture (it sets 9 by number)

	private Camera uiCamera;
	private bool pressed;
	private bool dragging;
	private Vector3 pressPos;
	private Vector3 lastPos;

	public virtual void Awake()
	{
		instance = this;
		uiCamera = GetComponent(typeof(Camera)) as Camera;
	}

	/// <summary>
	/// The state is cleared when the input goes away, so a release seen on its last frame is not
	/// seen again in the next scene.
	/// </summary>
	public virtual void OnDisable()
	{
		if (instance != this)
			return;
		hitObject = hitObjectUp = MUIObject = null;
		bUp = drag = zoom = false;
		zoomVal = 0;
		pressed = false;
	}

	public virtual void Update()
	{
		if (!instance)
			instance = this;
		if (instance != this)
			return;

		hitObject = null;
		hitObjectUp = null;
		bUp = false;
		drag = false;
		vDrag = Vector3.zero;

		zoomVal = Input.mouseScrollDelta.y;
		zoom = zoomVal != 0;

		Vector3 pos = Input.mousePosition;
		GameObject ui;
		if (Input.GetMouseButton(0))
		{
			if (!pressed)
			{
				pressed = true;
				dragging = false;
				pressPos = pos;
				hitObject = Hit(pos, out ui);
				MUIObject = ui;
			}
			else
			{
				// The first drag frame moves by the whole way from the press point.
				if (!dragging && (pos - pressPos).magnitude > dragDistance)
				{
					dragging = true;
					lastPos = pressPos;
				}
				if (dragging)
				{
					drag = true;
					vDrag = pos - lastPos;
				}
			}
		}
		else if (pressed)
		{
			pressed = false;
			bUp = true;
			hitObjectUp = Hit(pos, out ui);
			GameObject down = MUIObject;
			MUIObject = null;
			// A UI click is a press and a release on the same UI object.
			if (down && ui == down)
				down.SendMessage("MUI_Click", SendMessageOptions.DontRequireReceiver);
		}
		lastPos = pos;
	}

	/// <summary>
	/// Returns the object under a screen point, or null with the UI object in ui when one is there.
	/// </summary>
	private GameObject Hit(Vector3 pos, out GameObject ui)
	{
		ui = null;
		int uiLayer = LayerMask.NameToLayer("MUI");
		int uiMask = uiLayer >= 0 ? 1 << uiLayer : 0;
		GameObject go = Raycast(uiCamera, pos, uiMask | layers);
		if (go && ((1 << go.layer) & uiMask) != 0)
		{
			ui = go;
			return null;
		}
		Camera world = worldCamera ? worldCamera : Camera.main;
		if (!go && world != uiCamera)
			go = Raycast(world, pos * camera2ResolutionMul, layers);
		return go;
	}

	private static GameObject Raycast(Camera cam, Vector3 pos, int mask)
	{
		if (!cam || mask == 0)
			return null;
		Ray ray = cam.ScreenPointToRay(pos);
		RaycastHit hit;
		if (Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, mask))
			return hit.collider.gameObject;
		return null;
	}

	public static void AddLayer(string layerName)
	{
		int l = LayerMask.NameToLayer(layerName);
		if (l >= 0)
			layers |= 1 << l;
	}

	public static void RemoveLayer(string layerName)
	{
		int l = LayerMask.NameToLayer(layerName);
		if (l >= 0)
			layers &= ~(1 << l);
	}

	public static void SetCamera(Camera cam)
	{
		worldCamera = cam;
	}

	/// <summary>
	/// The world camera; the UI camera while no world camera is set.
	/// </summary>
	public static Camera GetCamera()
	{
		if (worldCamera)
			return worldCamera;
		return GetUICamera();
	}

	public static Camera GetUICamera()
	{
		return instance ? instance.uiCamera : null;
	}
}
