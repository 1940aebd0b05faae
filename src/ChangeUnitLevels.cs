/*
 * Component that logs an error and removes itself on its first Update in play mode.
 */
using UnityEngine;

[System.Serializable]
public class ChangeUnitLevels : MonoBehaviour
{
	public int changeLevelBy;
	
	public void Awake()
	{
	}
	
	public void Update()
	{
		Debug.LogError("This component should not exist in play mode.");
		Destroy(this);
	}
	
	private void Change(Transform trans)
	{
	}
	
	public void ChangeLevels()
	{
		Change(transform);
	}
}
