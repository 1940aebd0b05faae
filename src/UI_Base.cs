/*
 * Runs the base screen. Awake registers the first instance as the shared static one. Windows are
 * found by type in the inspector list, and opening one also hides the in-game panel. Start can
 * show the premium market in place of the in-game panel, and it removes the second elf hero unit
 * while that hero's mission is not owned. The multiplayer and skirmish entry coroutines fade out
 * for one second and then load their level. A shared busy flag ignores repeat presses while a fade
 * is running.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class UI_Base : MonoBehaviour
{
    public BaseUIWindow[] uiWindows;

	virtual public void Awake()
    {
        // This runs on every Awake, including a second copy that does not become the instance.
        SaveLoadManager.StoreLastRaceBase();
        // Only the first copy is kept, so a later copy leaves the static pointing at the earlier
        // one.
        if (instance == null)
            instance = this;
    }

    virtual public void Destroy()
    {
        if (instance == this)
            instance = null;
    }

    virtual public IEnumerator Start()
    {
        GameObject marketWindow = GetUIWindow(eBaseUIWindow.PremiumMarket);
        if (GameConfig.GetConfigValueAsBool("ShowIAPMarketOnStart") && marketWindow && UI_Upgrades.CanShowFreeBonusItemInfo())
        {
            // It waits one second, then each frame until the in-game panel is showing, and only
            // then swaps that panel for the market window.
            yield return new WaitForSeconds(1);
            while (!UI_Ingame.IsVisible()) yield return null;
            UI_Ingame.Hide();
            marketWindow.SetActive(true);
        }

        yield return null;

        if (Player.currentRace == (int)eRace.elf && MissionManager.instance && !Player.HasMission(MissionManager.instance.elfHero2Mission))
        {
            Unit unit = UnitManager.GetUnitByUpgrade(eUpgrade.elf_Hero2);
            if (unit) unit.Remove();
        }
    }

    protected bool busy = false;
    
    virtual public IEnumerator OnEnterMultiplayer()
    {
        if (!CloudSave_UserSession.IsLoggedIn())
        {
            MessageBox.Show(Trl.Get("tNetInfoMustBeLoggedInToEnterMultiplayer"));
            yield break;
        }

        // The busy flag is shared with OnEnterSkirmish, so a fade already running in either
        // coroutine blocks both. The login check comes first and still shows its message while
        // busy.
        if (busy)
            yield break;
        busy = true;

        const float fadeTime = 1.0f;
        MUI_Fade.Out(fadeTime);
        // The wait is 0.05 s shorter than the fade, so the level load starts just before the fade
        // finishes.
        yield return new WaitForSeconds(fadeTime - 0.05f);

        LoadingLevel.LoadLevel(LoadingLevel.levelMultiplayer, false);
        busy = false;
    }

    virtual public IEnumerator OnEnterSkirmish()
    {
        if (DisableIfArmySmaller.IsDisabled())
        {
            MessageBox.Show(Trl.Get("tNoSkirmishInfo"));
            yield break;
        }
        
        if (busy)
            yield break;
        busy = true;

        const float fadeTime = 1.0f;
        MUI_Fade.Out(fadeTime);
        yield return new WaitForSeconds(fadeTime - 0.05f);

        LoadingLevel.LoadLevel(LoadingLevel.levelSkirmish, false);
        busy = false;
    }

    virtual public GameObject GetUIWindow(eBaseUIWindow type)
    {
        if (uiWindows == null)
            return null;

        // A linear search returns the window of the first entry whose type matches. It returns
        // null when nothing matches.
        int length = uiWindows.Length;
        for (int i = 0; i < length; i++)
            if (uiWindows[i].type == type)
                return uiWindows[i].window;
        return null;
    }

    [NonSerialized]
    public static UI_Base instance;

    public static void ShowUIWindow(eBaseUIWindow type)
    {
        if (!instance)
            return;

        if (type == eBaseUIWindow.Upgrades_elf_Hero2 && MissionManager.instance && !Player.HasMission(MissionManager.instance.elfHero2Mission))
        {
            MessageBox.Show(Trl.Get("te_Hero_2_unlock"));
            return;
        }

        eBaseUIWindow uiType = type;

        // Both elf hero types open the shared Upgrades window. For example, Upgrades_elf_Hero1
        // turns the hero 1 panel on and the hero 2 panel off, then opens Upgrades. A panel that
        // isn't listed is skipped.
        if (type==eBaseUIWindow.Upgrades_elf_Hero1 || type == eBaseUIWindow.Upgrades_elf_Hero2)
        {
            uiType = eBaseUIWindow.Upgrades;

            GameObject elf1win = instance.GetUIWindow(eBaseUIWindow.Upgrades_elf_Hero1);
            GameObject elf2win = instance.GetUIWindow(eBaseUIWindow.Upgrades_elf_Hero2);

            if (elf1win)
                elf1win.SetActive(type == eBaseUIWindow.Upgrades_elf_Hero1);

            if (elf2win)
                elf2win.SetActive(type == eBaseUIWindow.Upgrades_elf_Hero2);
        }

        GameObject window = instance.GetUIWindow(uiType);
        if (!window)
            return;

        // The in-game panel is hidden only once the target window has been found.
        UI_Ingame.Hide();
        window.SetActive(true);
    }

    virtual public void Main() { }
}
