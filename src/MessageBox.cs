/*
 * Modal box with one static instance that hides itself in Awake. ShowNow picks the visible
 * buttons: a lone close button, or a yes/no pair, taken from the replacement pair when the
 * replaced flag is set. Each click handler hides the box and then passes a single bool to the
 * stored callback, if one was given.
 */
using UnityEngine;
using System;

[System.Serializable]
public class MessageBox : MonoBehaviour 
{
	public GameObject[] hideUI;
	public TextMesh text;
	public GameObject buttonClose, buttonYes, buttonNo, buttonYesR, buttonNoR;

	protected bool yesno = false;
	protected bool yesnoreplaced = false;
	protected  Boo.Lang.ICallable callback;
	
	[System.NonSerialized]
	private static MessageBox instance;
	
	public virtual void  Awake() 
	{
		instance = this;
		gameObject.SetActive (false);
	}
	
	public virtual   void  ShowNow (string t)
	{
		ShowNow (t, false, false, null);
	}
		
	public virtual   void  ShowNow (string t,   bool _yesno,   bool _yesnoreplaced,  Boo.Lang.ICallable _callback)
	{
		yesno = _yesno;
		yesnoreplaced = _yesnoreplaced;
		callback = _callback;
		gameObject.SetActive(true);
		// Any unassigned button field is skipped, so a layout may leave out buttons it never uses.
		if (buttonClose) buttonClose.SetActive(!yesno);
		if (buttonYes) buttonYes.SetActive(yesno && !yesnoreplaced);
		if (buttonNo) buttonNo.SetActive(yesno && !yesnoreplaced);
		
		if (buttonYesR) buttonYesR.SetActive(yesno && yesnoreplaced);
		if (buttonNoR) buttonNoR.SetActive(yesno && yesnoreplaced);

		text.text = t;
		text.gameObject.SendMessage("BreakNow");
	}
	
	/// <summary>
	/// Every static entry point uses instance without a check, so it needs a MessageBox whose Awake
	/// has already run.
	/// </summary>
	public static void  Show (string t)
	{			
		Show (t, false, false, null);
	}
	
	public static void  Show (string t,   bool _yesno,  Boo.Lang.ICallable _callback)
	{
		instance.ShowNow (t, _yesno, false, _callback);
	}
	
	public static void  Show (string t, bool _yesno, bool _yesnoreplaced,  Boo.Lang.ICallable _callback)
	{
        instance.ShowNow(t, _yesno, _yesnoreplaced, _callback);
    }
	
	/// <summary>
	/// The string argument is ignored; the call only deactivates the box.
	/// </summary>
	public static void  Hide (string t)
	{
		instance.gameObject.SetActive (false);
	}
	
	public static bool IsVisible()
	{
		return instance.gameObject.activeSelf;
	}
	
	/// <summary>
	/// Close reports true to the callback, same as Yes, so callers cannot tell them apart. The box
	/// is hidden before the callback, so a callback may show the next question.
	/// </summary>
	public virtual void  OnClickClose() 
	{
		gameObject.SetActive(false);
		if (callback != null)
			callback.Call (new object[] { true });
	}
	
	public virtual void  OnClickYes() 
	{
		gameObject.SetActive(false);
		if (callback != null)
			callback.Call (new object[] { true });
	}
	
	/// <summary>
	/// This is the only handler that reports false.
	/// </summary>
	public virtual void  OnClickNo() 
	{
		gameObject.SetActive(false);
		if (callback != null)
			callback.Call (new object[] { false });
	}
}
