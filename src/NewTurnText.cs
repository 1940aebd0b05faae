/*
 * While enabled, hides the dialogue and shows the translated turn label, so turn 0 displays as 1.
 */
using UnityEngine;

[System.Serializable]
public class NewTurnText : MonoBehaviour
{
	public virtual void OnEnable()
	{
		Dialogue.Hide();
		
		((TextMesh)GetComponent(typeof(TextMesh))).text = Trl.Get("tTurn") + ": " + (Mission.turn+1);
	}
	
	public virtual void OnDisable()
	{
		Dialogue.Unhide();
	}
}
