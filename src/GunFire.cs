/*
 * Animates a flash each time its object is enabled. Reset restores the start scale and full alpha.
 * Update then grows the flash fast for breakTime and slowly after that. From 0.2 s it fades alpha
 * until the object deactivates itself.
 */
using UnityEngine;

[System.Serializable]
public class GunFire : MonoBehaviour
{
	public float mul = 1;
	
	private float breakTime = 0.15f ;
	private Vector3 startScale = new Vector3(0.9f, 0.9f, 0.2f);	
	
	private Vector3 grow1 = new Vector3(2, 2, 7);	
	private Vector3 grow2 = new Vector3(0.3f, 0.3f, 1.3f);	
	private float fade = 2;
	private Vector3 scale;
	private float time;
	private Color color;
	
	public virtual void OnEnable()
	{
		Reset();
	}
	
	public virtual void Reset()
	{
		scale = startScale;
		time = 0;
		transform.localScale = scale;
		color = transform.renderer.material.GetColor("_Color");
		color.a = 1;
 		transform.renderer.material.SetColor("_Color", color);
	}
	
	public virtual void Update ()
	{
		float step = Time.deltaTime;
		time += step;
		
		if (time < breakTime)
		{
			scale += grow1 * step;
		}
		else if (time < breakTime + 0.05f)
		{
			scale += grow2 * step;
		}
		else
		{
			scale += grow2 * step;
			// With fade 2, alpha drops from 1 to 0 in about half a second.
			color.a -= fade * step;
			if (color.a < 0)
				color.a = 0;
			transform.renderer.material.SetColor("_Color", color);		
			if (color.a == 0)
			{
				gameObject.SetActive(false);
			}
		}
	
		// mul scales the final size but not the timing.
		transform.localScale = scale*mul;
	}
}
