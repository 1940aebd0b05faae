/*
 * Shows the reward popup for an opened chest. Awake stores the instance and picks the
 * single-player or multiplayer close controls, depending on whether a MultiplayerGame exists.
 * Open, through that instance, hides hideUI and fills up to three icon slots with the chest's two
 * scroll rewards and the gold. Hide restores hideUI when the window was open.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class UI_Chest : MonoBehaviour
{
	public GameObject hideUI;
	public GameObject window;
	public TextMesh title;
    public GameObject closeSingle;
    public GameObject closeMulti;
    public GameObject infoMulti;
    public TextMesh[] text;
    public Renderer[] icon;
    public Material goldMaterial;

    [NonSerialized]
    private static UI_Chest instance;

    virtual public void Awake()
    {
        // Each Awake overwrites the instance. IsVisible and Open use it without a null check, so
        // they assume a UI_Chest has already woken.
        instance = this;
        window.SetActive(false);
        closeSingle.SetActive(MultiplayerGame.instance == null);
        closeMulti.SetActive(MultiplayerGame.instance != null);
        infoMulti.SetActive(MultiplayerGame.instance != null);
	}

    public static bool IsVisible()
    {
        return instance.window.activeSelf;
    }

	public static void Open(Chest chest, int gold, bool multiRemote)
    {
        instance.OpenPriv(chest, gold, multiRemote);
	}

    public static void Hide()
    {
        if(instance && instance.window.activeSelf)
        {
            instance.window.SetActive(false);
            instance.hideUI.SetActive(true);
        }
    }

    private void OpenPriv(Chest chest, int gold, bool multiRemote)
    {
        hideUI.SetActive(false);
        window.SetActive(true);
        // The "opened by another player" title is used only in a multiplayer game when multiRemote
        // is set.
        if (MultiplayerGame.instance && multiRemote)
            title.text = Trl.Get("tNetChestOpenedByOther");
        else
            title.text = Trl.Get("tChestOpened");
        title.gameObject.SendMessage("TextChanged");
        // All three slots are cleared first, so slots unused by this chest don't show an earlier
        // chest's rewards.
        icon[0].gameObject.SetActive(false);
        icon[1].gameObject.SetActive(false);
        icon[2].gameObject.SetActive(false);

        int rewardCount = 0;
        if (chest.scroll != eScroll.none && chest.scrollCount > 0)
            rewardCount++;
        if (chest.scroll2 != eScroll.none && chest.scroll2Count > 0)
            rewardCount++;
        if (gold > 0)
            rewardCount++;

        int currIcon = 0;
        // With exactly two rewards the filling starts at slot 1, using slots 1 and 2. With one
        // reward it uses slot 0, and with three it uses slots 0 to 2.
        if (rewardCount == 2)
            currIcon = 1;
        
        // The tests here match the counting above exactly, which keeps the starting slot and the
        // number of slots filled in step.
        if (chest.scroll != eScroll.none && chest.scrollCount > 0)
        {
            icon[currIcon].gameObject.SetActive(true);
            icon[currIcon].material = ScrollsParam.Get(chest.scroll).icon;
            text[currIcon].text = string.Empty + chest.scrollCount + "x";
            currIcon++;
        }

        if (chest.scroll2 != eScroll.none && chest.scroll2Count > 0)
        {
            icon[currIcon].gameObject.SetActive(true);
            icon[currIcon].material = ScrollsParam.Get(chest.scroll2).icon;
            text[currIcon].text = string.Empty + chest.scroll2Count + "x";
            currIcon++;
        }

        if (gold>0)
        {
            icon[currIcon].gameObject.SetActive(true);
            icon[currIcon].material = goldMaterial;
            text[currIcon].text = string.Empty + gold;
            currIcon++;
        }
    }
 
    virtual public void Main() { }
}
