/*
 * Shows a floating number: the first instance in the scene becomes a hidden template, and Show
 * clones it near a world position. Each clone faces the camera, rises, and destroys itself one
 * second after its value was last set. When the camera zoom is above 0.7 and Show is called again
 * for the same position while the previous clone still exists, the value is added to that clone
 * instead of spawning a new one.
 */
using UnityEngine;

[System.Serializable]
public class FlyingNumber : MonoBehaviour
{
	public Renderer counter1;

	public Renderer counter2;

	public Renderer counter3;

	public Material[] mat;

	private float time;

	private int myNum;

	private bool canAdd;

	[System.NonSerialized]
	public static GameObject instance;

	[System.NonSerialized]
	public static GameObject last;

	[System.NonSerialized]
	public static Vector3 lastPos;

	public FlyingNumber()
	{
		canAdd = true;
	}

	public virtual void Awake()
	{
		if (!instance)
		{
			instance = gameObject;
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Values below 1 show nothing. The value is rounded to an int, so 1.4 displays as 1.
	/// </summary>
	public static void Show(float value, Vector3 pos)
	{
		if (!instance)
		{
			return;
		}
		int num = (int)Mathf.Round(value);
		if (value >= 1)
		{
			if (CameraMove.zoom > 0.7f && last && lastPos == pos)
			{
				FlyingNumber flyingNumber = (FlyingNumber)last.GetComponent(typeof(FlyingNumber));
				flyingNumber.Add(num);
			}
			else
			{
				lastPos = pos;
				last = (GameObject)UnityEngine.Object.Instantiate(instance, pos + new Vector3(Random.Range(-2f, 2f), 0, 0), CameraMove.t.rotation);
				FlyingNumber flyingNumber2 = (FlyingNumber)last.GetComponent(typeof(FlyingNumber));
				flyingNumber2.ShowI(num);
			}
		}
	}

	public virtual void Add(int num)
	{
		ShowI(num + myNum);
	}

	/// <summary>
	/// Each digit picks a material from mat, so mat needs ten entries for 0 to 9. For 345 the
	/// digits are 3, 4 and 5. Values over 999 show only their last three digits. Resetting time
	/// restarts the one-second life.
	/// </summary>
	public virtual void ShowI(int num)
	{
		canAdd = true;
		myNum = num;
		gameObject.SetActive(true);
		time = Time.time + 1f;
		counter3.enabled = num > 99;
		counter3.material = mat[num % 1000 / 100];
		counter2.enabled = num > 9;
		counter2.material = mat[num % 100 / 10];
		counter1.material = mat[num % 10];
	}

	public virtual void Update()
	{
		if (time < Time.time)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
		else
		{
			canAdd = false;
			transform.rotation = CameraMove.t.rotation;
			transform.position = transform.position + new Vector3(0, 11, 2) * Time.deltaTime;
		}
	}
}
