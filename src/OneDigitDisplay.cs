/*
 * Shows a digit by swapping the renderer's material, clamping other values to 0–9. The ten
 * materials load from Resources on first Print into a static array shared by all instances.
 */
using UnityEngine;

[System.Serializable]
public class OneDigitDisplay : MonoBehaviour
	{
	
	[System.NonSerialized]
	public static Material[] mat;
	
	
	public virtual void Print (int i)
		{
		i = Mathf.Clamp(i, 0, 9);
		if(mat == null) InitializeMaterials();
		renderer.material=mat[i];
		}
		
	
	public virtual void InitializeMaterials ()
		{
		mat= new Material[10];
		for (int i =0; i < 10; i++) 
			{
			mat[i]=Resources.Load("Digit_Materials/UI/UI_digit_"+i) as Material;
			}
		}
		
	}
