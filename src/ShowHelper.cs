/*
 * Shows or hides this object's children depending on a tutorial step or total star count matching
 * param. It starts hidden, then Update hides it as soon as the condition stops matching.
 */
using UnityEngine;

[System.Serializable]
public class ShowHelper : MonoBehaviour
{
	public eShowCondition showWhen;
	
	// tutorial step or stars
	public int param;
	
	private Vector3 scale;
	private bool visible;
    public virtual  void Start()
    {
        // Scale is stored here but is not read.
        scale = transform.localScale;
        Hide();
    }

    public virtual void Hide()
    {
		SetVisible( false);
    }
	
	public virtual  void Show()
    {
		SetVisible(true);
    }
	
	public virtual  void SetVisible( bool b)
	{
		visible = b;
		foreach( Transform t in transform )
			t.gameObject.SetActive(visible);
	}

    public virtual  void Update()
    {
		if( visible)
        {
			if( (showWhen == eShowCondition.tutorialStep && param != Tutorial.step) || (showWhen == eShowCondition.stars && param != MissionManager.GetAllStars()) )
            {
                Hide();
            }
        }
        else
        {
			// Only the showing branch is skipped in multiplayer; an already visible helper can
			// still be hidden. The stars condition also waits until no tutorial is running.
			if( MultiplayerGame.instance)  return;  // not in MP
			
			if( (showWhen == eShowCondition.tutorialStep && param == Tutorial.step )
					|| (showWhen == eShowCondition.stars && param == MissionManager.GetAllStars() && !Tutorial.tutorial ))
            {
                Show();
            }
        }
    }
}
