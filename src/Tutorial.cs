using UnityEngine;

/// <summary>
/// The tutorial mission's scene holds this component: while it is there, tutorial is true (no
/// hints, no undo, no turn restart, no star). Its steps are the mission script's steps
/// (Mission.step, set by the script's setStep actions as the player does what each step asks);
/// the helpers for a step (ShowHelper) show while it lasts. When the script reaches lastStep the
/// tutorial is finished: it is marked done in the profile and the finish window shows.
/// </summary>
[System.Serializable]
public class Tutorial : MonoBehaviour
{
	[System.NonSerialized]
	public static bool tutorial;

	public int lastStep = 10;
	public string finishedText = "tTutorialFinished";

	private bool finished;

	public static int step
	{
		get { return Mission.step; }
	}

	public virtual void Awake()
	{
		tutorial = true;
	}

	public virtual void OnDestroy()
	{
		tutorial = false;
	}

	public virtual void Update()
	{
		if (finished || step < lastStep)
			return;

		finished = true;
		Mission.StopLogic();
		Player.SetTutorialFinished(true);
		Player.SaveToDisk();
		UI_Victory.FinishTutorial(finishedText);
	}
}
