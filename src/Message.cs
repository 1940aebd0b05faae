/*
 * Shows one on-screen text line at a time through a single static instance set in Awake, and every
 * static call does nothing until that instance exists. Show stores the text and sets a flag.
 * LateUpdate then sizes a background to the text's rendered bounds, so several calls in one frame
 * lead to one layout. A positive delay counts down in LateUpdate and hides the message at zero,
 * while a delay of 0 keeps it shown until Hide. Clicked folds the message down to an unfold button
 * and back.
 */
using UnityEngine;
using System;
[System.Serializable]
public class Message : MonoBehaviour 
{
	public TextMesh text;
	public GameObject bkg;
   	public GameObject buttonUnfold;
	
	[System.NonSerialized]
	private static  Message inst;
	
 	float timeLeft = 0;
 	string savedText = "";

	bool folded = false;
    bool canFold = false;
    bool updateBkg = false;
   	

	public virtual void Awake() 
	{
		inst = this;
        Hide();
	}
	
	public static void  Hide()
	{
        if (!inst) return;
		inst.timeLeft = 0;
		inst.savedText = "";
		inst.bkg.SetActive(false);
		inst.text.gameObject.SetActive(false);
		inst.buttonUnfold.SetActive(false);
	}
	
	public static void  Show(string t)
	{
        if (!inst) return;
		Show(t, 0);
	}
	
	public static void  Show( string t ,   float delay)
	{
        if (!inst) return;
		// Text whose first character is 't' is passed through Trl.Get first, and that result is
		// what gets compared, stored and shown.
		if (!string.IsNullOrEmpty(t) && t[0] == 't'){
			t = Trl.Get (t);
		}
        // Repeating the current text only refreshes the layout and keeps the running timer and the
        // fold state; Hide clears savedText, so the same text shows again afterwards.
        if (t == inst.savedText)
        {
            inst.updateBkg = true;
            return;
        }
		inst.savedText = t;
        inst.folded = false;

		inst.timeLeft = delay;
		inst.text.text = t;
        inst.updateBkg = true;
	}

    public static bool IsVisible()
	{
        return inst ? inst.bkg.activeSelf : false;
    }

    public virtual void UpdateBkg() 
	{
        buttonUnfold.SetActive(folded);
        updateBkg = false;

        if (folded)
        {
            inst.bkg.SetActive(false);
            inst.text.gameObject.SetActive(false);
        }
        else
        {
            inst.text.gameObject.SetActive(true);
            inst.bkg.SetActive(true);
            // With scale 1 and text bounds of 2 by 1, the background becomes 2.3 by 1.2 and sits
            // at (-1, -0.6), shifted down and left by half the text size.
            var offs = new Vector3(0.3f, 0.2f, 0) / MUI_data.scale;
            var sz = inst.text.renderer.bounds.size / MUI_data.scale;
            inst.bkg.transform.localScale = new Vector3(sz.x, sz.y, 1) + offs;
            inst.bkg.transform.localPosition = new Vector3(-sz.x / 2, -sz.y / 2 - 0.1f, 1);
            inst.bkg.SendMessage("Calculate");
        }
    }

    public virtual  void  LateUpdate() 
	{
        if (updateBkg) UpdateBkg();

		if (timeLeft <= 0) 
			return;
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0) 
		{
			timeLeft = 0;
			Hide();
		}
	}

	public virtual void  Clicked() 
	{
        folded = !folded;
        inst.updateBkg = true;
    }
}
