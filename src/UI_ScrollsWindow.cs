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
        
		
		var scrolls = Player.GetScrolls().GetScrollsArray(false);
        var missionScrolls = Mission.GetScrollsArray(false);
        var count = 0;
        if (scrolls != null) count += scrolls.Length;
        if (missionScrolls != null) count += missionScrolls.Length;
        if (count == 0) return;

        if (scrolls != null && missionScrolls != null)
        {
            var i = 0;
            ScrollData[] merged = new ScrollData[count];
            i = 0;
            for (; i < scrolls.Length; i++)  merged[i] = scrolls[i];
            var offset = i;
            i = 0;
            for (; i < missionScrolls.Length; i++) merged[i + offset] = missionScrolls[i];
            i = 0;
            // Merge entries that share an id: add the later amount into the earlier one, move the
            // last live entry into the freed slot, shrink count, and step t back so the moved entry
            // is checked too. Two entries of one id with amounts 2 and 3 become one entry of 5.
            for (; i < count; i++)
            {
                int t = i + 1;
                for (; t < count; t++)
                    if (merged[i].id == merged[t].id)
                    {
                        merged[i].amount += merged[t].amount;
                        count -= 1;
                        merged[t] = merged[count];
                        t -= 1;
                    }
            }
            // Only the first count entries are merged and unique, so copy just those.
            scrolls = new ScrollData[count];
            i = 0;
            for (; i < count; i++) scrolls[i] = merged[i];
        } else
        if (scrolls == null && missionScrolls != null)  scrolls = missionScrolls;
		
		//sort item order
        var sorted = new List<ScrollData>();
        if (scrolls!=null)
        {
			foreach (var scroll in scrolls)
			{
				var i = 0;
				for (; i < sorted.Count; i++)
				{
					if (scroll.id < sorted[i].id) break;
				}
                sorted.Insert(i, scroll);
			}
            scrolls = sorted.ToArray();
        }

        Vector3 pos;
        // Sized by the merged count. Entries with amount below 1 are skipped and leave null slots
        // at the end, which is why HideIconsExcept and ShowIcons test each entry.
        buttons = new GameObject[count];
		ids = new eScroll[count];
        iconPrefab.SetActive(true);
        var spacing = MUI_data.scale * iconPrefab.transform.localScale.x * 1.05f;
        var iconCount = 0;
        foreach (var scroll in scrolls)
        {
            if (scroll.amount < 1) continue;
			
			
            // Icons fill columns of four. iconCount / 4 is integer division and picks the column,
            // iconCount % 4 picks the row: iconCount = 5 gives column 1, row 1.
            pos = iconPrefab.transform.position - new Vector3(iconCount / 4, -iconCount % 4, 0) * spacing;
            buttons[iconCount] = (GameObject)Instantiate(iconPrefab, pos, iconPrefab.transform.rotation);
            buttons[iconCount].SendMessage("SetScroll", scroll.id);
            buttons[iconCount].SendMessage("SetScrollNum", scroll.amount);
            buttons[iconCount].transform.parent = window.transform;
            buttons[iconCount].transform.localScale = iconPrefab.transform.localScale;
			ids[iconCount] = scroll.id;
            iconCount += 1;
        }

        // The text is shown only when no icon was created.
        text.SetActive(iconCount < 1);

        iconPrefab.SetActive(false);
    }

    public static void UpdateButtons()
    {
        if (instance)
            instance.CreateButtons();
    }
}
