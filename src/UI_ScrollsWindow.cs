using UnityEngine;
using UnityScript.Lang;
using System;
using System.Collections.Generic;

[Serializable]
public class UI_ScrollsWindow : MonoBehaviour
{
    public GameObject button;

	public GameObject buttonClose;
	public GameObject window;
	
	public GameObject text;
	public GameObject iconPrefab;
	GameObject[] buttons;
	eScroll[] ids;
	public static UI_ScrollsWindow instance;

	int scrollsNum = 0;
	
	public virtual void Awake () 
	{
		instance = this;
		iconPrefab.SetActive(false);
		window.SetActive(false);
		button.SetActive(false);
		buttonClose.SetActive(false);
	}

	public static bool IsVisible()
	{
		return instance ? instance.window.activeSelf : false;
	}

	public static void CloseNow()
	{
		if (instance)
			instance.CloseWindow();
	}
	
	public virtual void OpenWindow () 
	{
		// In multiplayer, reaching the scroll limit or being in a hidden start turn blocks
		// opening, with a 5-second message.
		if (MultiplayerGame.instance && MultiplayerMission.IsUsingScrollsCountLimit() && MultiplayerMission.IsReachedScrollsCountLimit())
		{
			UI_Multiplayer.MessageInfo(Trl.GetFormat("tNetScrollsPotionsReachedLimitFormat", MultiplayerMission.GetScrollsCountLimit().ToString()), 5f, true);
			return;
		}
		if (MultiplayerGame.instance && MultiplayerMission.IsHiddenStartTurn())
		{
			UI_Multiplayer.MessageInfo(Trl.Get("tNetScrollPotionNotAvailableInHiddenStart"), 5f, true);
			return;
		}

		FightManager.ClearUndoMove();
		window.SetActive(true);
		buttonClose.SetActive(true);
		CreateButtons();
	}
	
	public virtual void CloseWindow () 
	{
		window.SetActive(false);
		ScrollManager.Cancel();
	}

    public static void HideIconsExcept(eScroll id)
    {
        if (instance.buttons == null)
			return;
   
        for (var i = 0; i < instance.buttons.Length; i++)
        {
            if (instance.buttons[i])
            {
                if (instance.ids[i] != id)
					instance.buttons[i].SetActive(false);
            }
        }
    }

    public static void ShowIcons()
    {
        if (instance.buttons == null)
			return;
        foreach (var a in instance.buttons)
            if (a)
				a.SetActive(true);
    }

    public virtual void Update () 
    {
        // While closed, the open button follows hero selection. While open, losing the hero or the
        // hero freezing closes the window.
        if (!window.activeSelf)
        {
			button.SetActive(FightManager.IsHeroSelected() && !FightManager.selected.IsFrozen());
			buttonClose.SetActive(false);
		}else
		if (!FightManager.IsHeroSelected() || FightManager.selected && FightManager.selected.IsFrozen())
			CloseWindow();
    }
	
	public virtual void CreateButtons()
	{

		text.SetActive(true);
		
		// Old icons are destroyed before rebuilding, so repeated calls do not stack copies.
		if (buttons!=null) foreach (var it in buttons) if (it) Destroy(it);
		buttons = null;
        
		
		var pl = Player.GetScrolls().GetScrollsArray(false);
        var mis = Mission.GetScrollsArray(false);
        var num = 0;
        if (pl != null) num += pl.Length;
        if (mis != null) num += mis.Length;
        if (num == 0) return;

        if (pl != null && mis != null)
        {
            var i = 0;
            ScrollData[] sum = new ScrollData[num];
            i = 0;
            for (; i < pl.Length; i++)  sum[i] = pl[i];
            var offset = i;
            i = 0;
            for (; i < mis.Length; i++) sum[i + offset] = mis[i];
            i = 0;
            // Merge entries that share an id: add the later amount into the earlier one, move the
            // last live entry into the freed slot, shrink num, and step t back so the moved entry
            // is checked too. Two entries of one id with amounts 2 and 3 become one entry of 5.
            for (; i < num; i++)
            {
                int t = i + 1;
                for (; t < num; t++)
                    if (sum[i].id == sum[t].id)
                    {
                        sum[i].amount += sum[t].amount;
                        num -= 1;
                        sum[t] = sum[num];
                        t -= 1;
                    }
            }
            // Only the first num entries are merged and unique, so copy just those.
            pl = new ScrollData[num];
            i = 0;
            for (; i < num; i++) pl[i] = sum[i];
        } else
        if (pl == null && mis != null)  pl = mis;
		
		//sort item order
        var slist = new List<ScrollData>();
        if (pl!=null)
        {
			foreach (var n in pl)
			{
				var i = 0;
				for (; i < slist.Count; i++)
				{
					if (n.id < slist[i].id) break;
				}
                slist.Insert(i, n);
			}
            pl = slist.ToArray();
        }

        Vector3 g;
        // Sized by the merged count. Entries with amount below 1 are skipped and leave null slots
        // at the end, which is why HideIconsExcept and ShowIcons test each entry.
        buttons = new GameObject[num];
		ids = new eScroll[num];
        iconPrefab.SetActive(true);
        var k = MUI_data.scale * iconPrefab.transform.localScale.x * 1.05f;
        var v = 0;
        foreach (var a in pl)
        {
            if (a.amount < 1) continue;
			
			
            // Icons fill columns of four. v / 4 is integer division and picks the column, v % 4
            // picks the row: v = 5 gives column 1, row 1.
            g = iconPrefab.transform.position - new Vector3(v / 4, -v % 4, 0) * k;
            buttons[v] = (GameObject)Instantiate(iconPrefab, g, iconPrefab.transform.rotation);
            buttons[v].SendMessage("SetScroll", a.id);
            buttons[v].SendMessage("SetScrollNum", a.amount);
            buttons[v].transform.parent = window.transform;
            buttons[v].transform.localScale = iconPrefab.transform.localScale;
			ids[v] = a.id;
            v += 1;
        }

        // The text is shown only when no icon was created.
        text.SetActive(v < 1);

        iconPrefab.SetActive(false);
    }

    public static void UpdateButtons()
    {
        if (instance)
            instance.CreateButtons();
    }
}
