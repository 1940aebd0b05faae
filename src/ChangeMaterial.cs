/*
 * Maps a base material to its green or red variant by its index in the base array, and returns
 * unknown materials unchanged. The static helpers need an instance that has woken.
 */
using UnityEngine;

[System.Serializable]
public class ChangeMaterial : MonoBehaviour
{
	public Material[] @base;
	
	public Material[] green;
	public Material[] red;
	
	[System.NonSerialized]
	public static ChangeMaterial instance;
	
	public void Awake()
	{
		instance = this;
	}
	
	public static Material GetGreen(Material m)
	{
		return instance.Get(m,instance.green);
	}
	
	public static Material GetRed(Material m)
	{
		return instance.Get(m,instance.red);
	}
	
	public Material Get(Material m, Material[] arr)
	{
		for(int i=0;i<@base.Length;i++)
			if(@base[i] == m)
				return arr[i];
		
		return m;
	}
}
