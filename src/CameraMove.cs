/*
 * Moves a strategy camera rig whose pivot follows moveToPos. Drag input pans that target inside an
 * x/z boundary, and LookAt sets it directly. The camera sits behind the pivot at a pitch and
 * distance that depend on zoom. Update eases height and position toward the target each frame, and
 * Clamp must follow any zoom change to reposition the camera and refresh the zoom hint flags.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class CameraMove : MonoBehaviour
{
	[System.NonSerialized]
	public static Transform t;
	[System.NonSerialized]
	public static Transform tp;
	[System.NonSerialized]
	public static Vector3 moveToPos;
	
	public float y = 3.0f;
	public float newY = 5.0f;
	public Transform pivot;
	public bool menu = false;
	
	public Transform compass;
	
	private static Vector3 min = new Vector3(0,0,0);
	private static Vector3 max = new Vector3(0,0,0);
	private static CameraMove instance;
	[System.NonSerialized]
	public static bool locZoom = false;
	
	[System.NonSerialized]
	public static float zoom = 0.5f;
	
	public void Awake()
	{
		// LookAt and RestorePos act on this static instance, so they need a CameraMove that has
		// already woken.
		instance = this;
		zoom = 0.3f;
		
		// An optional LookHere scene marker sets the starting pivot position and is then
		// destroyed.
		GameObject look = GameObject.Find("LookHere");
		if(look)
		{
			pivot.position = look.transform.position;
			Destroy(look);
		}
		
		min = pivot.position - new Vector3(50,0,50);
		max = pivot.position + new Vector3(50,0,50);
		
		t = transform;
		tp = pivot.transform;
		
		moveToPos = pivot.position;
		newY = Map.GetHMax(pivot.position, 15);
		MUI_Input.SetCamera(GetComponent<Camera>()); 
		Clamp();
	}
	
	private float damper = 9.0f;
	
	public void RotateCamera()
	{
		// Pivot and compass turn 45 degrees in step, the compass about its own z axis.
		pivot.Rotate(0,45,0);
		compass.Rotate(0,0,45);
	}
	
	public void RotateCameraL()
	{
		pivot.Rotate(0,-45,0);
		compass.Rotate(0,0,-45);
	}
	
	public IEnumerator Start()
	{
		// After an eight frame wait, these boundaries replace the ±50 unit box set in Awake.
		yield return null;yield return null;yield return null;yield return null;yield return null;yield return null;yield return null;yield return null;
		
		if( menu )
			UpdateBoundariesMenu();
		else
			UpdateBoundaries();
		
		Clamp();
	}
	
	public static void LookAt(Vector3 pos)
	{
		moveToPos = pos;
		// Height comes from the target itself, not from the Map.GetHMax sample used while
		// dragging.
		instance.newY = pos.y;
		
		// A lower damper makes the programmatic pan slower and smoother than drag panning, which
		// uses 9.
		instance.damper = 3;
		instance.Clamp();
	}
	
	public static void LookBetween(Vector3 pos, Vector3 pos2)
	{
		LookAt( (pos+pos2)/2 );
	}
	
	private static Vector3 savePos;
	
	public static void SavePos()
	{
		savePos = moveToPos;
	}
	
	public static void RestorePos()
	{
		// Only the position is restored; the target height stays as last set.
		moveToPos = savePos;
		instance.damper = 3;
	}
	
	public void Update()
	{
		if(!LockCameraMove.activated && !Dialogue.IsOpen())
		{
			if( MUI_Input.drag && !BuildBaseWindow.drag)
			{
				damper = 9;
				
				// Pan per pixel grows with zoom: at zoom 0.3 on a 1080 pixel screen it is
				// (9+7.5)/1080*1.5, about 0.023, so a 100 pixel drag moves about 2.3 units.
				float panPerPixel = (9 + zoom*25 ) / MUI_Screen.height;
				panPerPixel *= 1.5f;
				
				moveToPos -= MUI_Input.vDrag.x * panPerPixel * pivot.right;
				moveToPos -= MUI_Input.vDrag.y * panPerPixel * pivot.forward;
				
				// Only x and z are bounded; height follows Map.GetHMax sampled at the pivot.
				newY = Map.GetHMax(pivot.position, 15);
				moveToPos.x = Mathf.Clamp(moveToPos.x,min.x,max.x);
				moveToPos.z = Mathf.Clamp(moveToPos.z,min.z,max.z);
			}
			
			if( MUI_Input.zoom && !locZoom )
			{
				zoom -= MUI_Input.zoomVal*0.2f;
				Clamp();
			}
		}
		
		// Height moves toward newY by at most 0.9 units a frame and rests anywhere within 1 unit
		// of it.
		if( y > newY+1 )
			y -= Mathf.Min(0.9f,Time.deltaTime*9);
		else if( y < newY-1 )
			y += Mathf.Min(0.9f,Time.deltaTime*9);
		
		moveToPos.y = y;
		
		// Panning stops once the camera's parent is within 0.1 units of the target.
		if( (t.parent.position-moveToPos) .sqrMagnitude
				> 0.01f )
		{
			pivot.position = Vector3.Lerp( pivot.position,moveToPos, Time.deltaTime * damper );
		}
	}
	
	public void Clamp()
	{
		zoom = Mathf.Clamp(zoom,0,1);
		
		// With cameraZoomOn set, cameraZoom is true at zoom 0.3 or less; otherwise cameraZoom
		// holds below 0.7 and cameraZoomOff holds at 0.3 or less.
		if( MUI_data.Get(eCheck.cameraZoomOn) )
		{
			MUI_data.Set(eCheck.cameraZoom, zoom > 0.3f ? false : true);
			MUI_data.Set(eCheck.cameraZoomOff, false);
		}
		else
		{
			MUI_data.Set(eCheck.cameraZoom, zoom < 0.7f );
			MUI_data.Set(eCheck.cameraZoomOff, zoom > 0.3f ? false : true);
		}
		
		if( menu )
		{
			int angle = 80;
			Vector3 euler = transform.localEulerAngles;
			euler.x = angle;
			transform.localEulerAngles = euler;
		}
		else
		{
			// Pitch runs from 45 degrees fully zoomed in to 65 degrees fully zoomed out.
			float angle2 = 45 + zoom * 20;
			Vector3 euler2 = transform.localEulerAngles;
			euler2.x = angle2;
			transform.localEulerAngles = euler2;
		}
		
		// Distance behind the pivot is 7 to 35 units divided by the UI scale; zoom 0.5 at scale 1
		// gives 21.
		transform.position = pivot.position - transform.forward * (7+zoom*28)*1f/MUI_data.scale;
	}
	
	public static void UpdateBoundaries()
	{
		Unit[] units = UnitManager.GetUnits(Party.GetLocalPlayerParty());
		// With no local units, the previous boundary is kept unchanged.
		if(units == null) return;
		
		// The box collapses to its old centre and then grows to enclose each unit, so that centre
		// always stays inside it.
		Vector3 middle = (min+max)/2;
		min = middle;
		max = middle;
		
		foreach(Unit u in units)
		{
			max.x = Mathf.Max(max.x,u.transform.position.x);
			min.x = Mathf.Min(min.x,u.transform.position.x);
			
			max.z = Mathf.Max(max.z,u.transform.position.z);
			min.z = Mathf.Min(min.z,u.transform.position.z);
		}
		
		if( MultiplayerGame.instance )
			units = UnitManager.GetUnits( Party.netPlayers );
		else
			units = UnitManager.GetUnits( eParty.friend );
		
		if(units != null)
		{
			foreach(Unit u in units)
			{
				max.x = Mathf.Max(max.x,u.transform.position.x);
				min.x = Mathf.Min(min.x,u.transform.position.x);
			
				max.z = Mathf.Max(max.z,u.transform.position.z);
				min.z = Mathf.Min(min.z,u.transform.position.z);
			}
		}
		
		if( MultiplayerGame.instance )
		{
			foreach( Teleport c in Teleport.allTeleports )
			{
				if( c )
				{
					max.x = Mathf.Max(max.x,c.transform.position.x);
					min.x = Mathf.Min(min.x,c.transform.position.x);
				
					max.z = Mathf.Max(max.z,c.transform.position.z);
					min.z = Mathf.Min(min.z,c.transform.position.z);
				}
			}
		}
		
		// A 30 unit margin is added on every side.
		max = max + new Vector3(30,0,30);
		min = min - new Vector3(30,0,30);
	}
	
	public static void UpdateBoundariesMenu()
	{
		max = new Vector3(170,0,120);
		min = new Vector3(35,0,25);
	}
	
	private bool testingFreeCamera = false;
	private bool freeCameraFastSwitch = false;
	private Vector3 freeCameraStartDrag;
	private float freeCameraMulKbdxz = 1.0f;
	private float freeCameraMulKbdy = 1.0f;
}
