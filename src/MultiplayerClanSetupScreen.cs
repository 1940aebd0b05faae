/*
 * Drives the clan form screen in one of two modes, picked on enable from the logged-in clan id.
 * With no clan (id 0) it creates a clan for a gold price; otherwise it loads the current clan and
 * edits its name and its public and private links. OnEnable sets up the widgets and, in edit mode,
 * starts a clan-info fetch. OnSetupClan trims and validates the inputs, then starts a create or
 * change request. The request field holds that request until one of the result or error callbacks
 * clears it and hides the info box, and the curr* fields keep the values last confirmed by the
 * server.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class MultiplayerClanSetupScreen : MonoBehaviour
{
    public MultiplayerSession session;
    public MUI_InputText tagInput;
    public TextMesh tagValue;
    public TextMesh tagRequiredLabel;
    public MUI_InputText nameInput;
    public TextMesh nameRequiredLabel;
    public MUI_InputText publicWWWInput;
    public MUI_InputText privateWWWInput;
    public TextMesh setupButtonText;
    public TextMesh createButtonText;
    public TextMesh createPriceText;
    public GameObject createPriceIcon;
    /// <summary>
    /// Clan price, read from game config on each enable; it decides whether the create button is
    /// enabled and is the amount taken after a successful create.
    /// </summary>
    protected int createPriceGold;
    /// <summary>
    /// Pending web request, or null when idle; OnSetupClan refuses to start another while it is
    /// set, and every callback resets it to null.
    /// </summary>
    protected MultiplayerWWW request = null;
    /// <summary>
    /// True when the player had no clan at enable time; OnBack uses it to pick which screen to
    /// return to.
    /// </summary>
    protected bool creatingClanScreen = false;
    /// <summary>
    /// Handle of the processing info box shown while a request runs; -1 until one is shown.
    /// </summary>
    protected int infoBoxId = -1;
    /// <summary>
    /// Values last loaded from or accepted by the server; in edit mode a submit equal to all three
    /// of them is ignored.
    /// </summary>
    protected String currName = String.Empty;
    protected String currPublicWWW = String.Empty;
    protected String currPrivateWWW = String.Empty;

    /// <summary>
    /// Adapter that lets the message box call back into the screen when the clan-created notice
    /// closes.
    /// </summary>
    private class ClanCreatedInfoCallable : ICallable
    {
        private readonly MultiplayerClanSetupScreen owner;

        public ClanCreatedInfoCallable(MultiplayerClanSetupScreen owner)
        {
            this.owner = owner;
        }

        public object Call(object[] args)
        {
            // A missing, null or non-bool first argument counts as false.
            bool ret = args != null && args.Length > 0 && args[0] is bool && (bool)args[0];
            owner.CloseClanCreatedInfoCallback(ret);
            return null;
        }
    }

    public virtual void OnEnable()
    {
        createPriceGold = GameConfig.GetConfigValueAsInt("MultiplayerCreateClanPrice");

        // Clan id 0 means the logged-in user has no clan, so the screen opens in create mode.
        if (CloudSave_UserSession.logged_clan_id == 0u)
        {
            creatingClanScreen = true;
            // The create button is enabled only when the player can afford the price; for example,
            // 900 gold against a price of 1000 disables it.
            createButtonText.transform.parent.gameObject.SendMessage("SetEnabled", (Player.GetGold() >= createPriceGold));
            createButtonText.gameObject.SetActive(true);
            createPriceText.gameObject.SetActive(true);
            createPriceIcon.gameObject.SetActive(true);
            setupButtonText.gameObject.SetActive(false);
            createPriceText.text = createPriceGold.ToString();
            tagInput.gameObject.SetActive(true);
            tagValue.gameObject.SetActive(false);
            tagRequiredLabel.gameObject.SetActive(true);
        }
        else
        {
            creatingClanScreen = false;
            createButtonText.transform.parent.gameObject.SendMessage("SetEnabled", true);
            createButtonText.gameObject.SetActive(false);
            createPriceText.gameObject.SetActive(false);
            createPriceIcon.gameObject.SetActive(false);
            setupButtonText.gameObject.SetActive(true);
            tagInput.gameObject.SetActive(false);
            tagValue.gameObject.SetActive(true);
            tagRequiredLabel.gameObject.SetActive(false);
            // The tag is not editable in this mode, since ChangeClanConfig takes no tag, so it is
            // shown as bracketed text; for example, ABC is shown as [ABC].
            tagValue.text = MultiplayerConfig.ClanTag(CloudSave_UserSession.logged_clan_tag);
            infoBoxId = session.ShowInfoBox(Trl.Get("tNetClanProcessingWWWRequest"));
            // Name and links are filled in later by GetClanInfoCallbackResult, and until then the
            // fields stay empty.
            request = MultiplayerWWW.GetClanInfo(CloudSave_UserSession.logged_clan_id, string.Empty, GetClanInfoCallbackResult, GetClanInfoCallbackError);
        }

        // Inputs and cached values are reset on every enable, so nothing typed during an earlier
        // visit carries over.
        tagInput.text = String.Empty;
        nameInput.text = String.Empty;
        publicWWWInput.text = String.Empty;
        privateWWWInput.text = String.Empty;
        currName = String.Empty;
        currPublicWWW = String.Empty;
        currPrivateWWW = String.Empty;
    }

    public virtual void OnDisable()
    {
        // Without this, a request left from an earlier visit would still count as pending and
        // block OnSetupClan after the screen is enabled again.
        if (request != null)
        {
            request.CancelRequest();
            request = null;
        }
        session.HideInfoBox(infoBoxId);
    }

    public virtual void OnBack()
    {
        if (creatingClanScreen)
            session.OnBackToStartScreen();
        else
            session.OnShowClanScreen();
    }

    public virtual void OnShowClanRulesScreen()
    {
        session.OnShowClanRulesScreen();
    }

    /// <summary>
    /// Accepts a tag whose length lies within clanTagLengthMin..clanTagLengthMax inclusive and
    /// whose every character is in allowedClanTagCharacters. For example, AB12 passes, A fails on
    /// length, and AB-1 fails on the dash.
    /// </summary>
    public virtual bool CheckClanTag(String tag)
    {
        if (tag.Length < MultiplayerConfig.clanTagLengthMin || tag.Length > MultiplayerConfig.clanTagLengthMax)
            return false;
        int i;
        for (i = 0; i < tag.Length; ++i)
        {
            if (MultiplayerConfig.allowedClanTagCharacters.IndexOf(tag[i]) < 0)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Checks only the length, which must lie between clanNameLengthMin and clanNameLengthMax
    /// inclusive; the content is filtered separately in OnSetupClan.
    /// </summary>
    public virtual bool CheckClanName(String name)
    {
        if (name.Length < MultiplayerConfig.clanNameLengthMin || name.Length > MultiplayerConfig.clanNameLengthMax)
            return false;
        return true;
    }

    /// <summary>
    /// Checks only an upper length bound, so an empty link passes.
    /// </summary>
    public virtual bool CheckWWWLink(String link)
    {
        if (link.Length > MultiplayerConfig.clanWWWLengthMax)
            return false;
        return true;
    }

    public virtual void OnSetupClan()
    {
        // A request is already in flight, so the press is ignored.
        if (request != null)
            return;
        // Each input is trimmed and the trimmed text is written back, so the fields show exactly
        // what was validated and sent, and the callbacks later copy that same text.
        String tag = tagInput.text.Trim();
        if (tag != tagInput.text)
            tagInput.text = tag;
        String name = nameInput.text.Trim();
        if (name != nameInput.text)
            nameInput.text = name;
        String publicWWW = publicWWWInput.text.Trim();
        if (publicWWW != publicWWWInput.text)
            publicWWWInput.text = publicWWW;
        String privateWWW = privateWWWInput.text.Trim();
        if (privateWWW != privateWWWInput.text)
            privateWWWInput.text = privateWWW;

        // The tag is checked only when creating a clan; in edit mode it is not sent.
        if (CloudSave_UserSession.logged_clan_id == 0u)
        {
            if (!CheckClanTag(tag))
            {
                session.ShowMessageBox(Trl.Get("tNetWrongClanTag"), MultiMessageBoxButtons.Close, null);
                return;
            }
            if (!MultiplayerSession.FilterBadWordClanTag(tag))
            {
                session.ShowMessageBox(Trl.Get("tNetInapropriateClanTag"), MultiMessageBoxButtons.Close, null);
                return;
            }
        }
        else
        {
            // In edit mode, unchanged values return silently, with no request and no message.
            if (name == currName && publicWWW == currPublicWWW && privateWWW == currPrivateWWW)
                return;
        }
        if (!CheckClanName(name))
        {
            session.ShowMessageBox(Trl.Get("tNetWrongClanName"), MultiMessageBoxButtons.Close, null);
            return;
        }
        if (!MultiplayerSession.FilterBadWordClanTag(name))
        {
            session.ShowMessageBox(Trl.Get("tNetInapropriateClanName"), MultiMessageBoxButtons.Close, null);
            return;
        }
        // Links are optional, and an empty link skips both checks.
        if (publicWWW.Length > 0)
        {
            if (!CheckWWWLink(publicWWW))
            {
                session.ShowMessageBox(Trl.Get("tNetWrongClanPublicWWW"), MultiMessageBoxButtons.Close, null);
                return;
            }
            if (!MultiplayerSession.FilterBadWordClanWWW(publicWWW))
            {
                session.ShowMessageBox(Trl.Get("tNetInapropriateClanPublicWWW"), MultiMessageBoxButtons.Close, null);
                return;
            }
        }
        if (privateWWW.Length > 0)
        {
            if (!CheckWWWLink(privateWWW))
            {
                session.ShowMessageBox(Trl.Get("tNetWrongClanPrivateWWW"), MultiMessageBoxButtons.Close, null);
                return;
            }
            if (!MultiplayerSession.FilterBadWordClanWWW(privateWWW))
            {
                session.ShowMessageBox(Trl.Get("tNetInapropriateClanPrivateWWW"), MultiMessageBoxButtons.Close, null);
                return;
            }
        }

        // Every failed check above shows a message and returns, so a request starts only once all
        // checks pass.
        infoBoxId = session.ShowInfoBox(Trl.Get("tNetClanProcessingWWWRequest"));
        if (CloudSave_UserSession.logged_clan_id == 0u)
            request = MultiplayerWWW.CreateClan(tag, name, publicWWWInput.text, privateWWW, CreateClanCallbackResult, CreateClanCallbackError);
        else
            request = MultiplayerWWW.ChangeClanConfig(name, publicWWW, privateWWW, ChangeClanConfigCallbackResult, ChangeClanConfigCallbackError);
    }

    /// <summary>
    /// Clears the pending request first so the form can be submitted again. On success it fills
    /// both the inputs and the cached values from the server's clan info.
    /// </summary>
    public virtual void GetClanInfoCallbackResult(WWWReplyResult result, ClanInfo clanInfo)
    {
        request = null;
        session.HideInfoBox(infoBoxId);
        if (result == WWWReplyResult.OK && clanInfo != null)
        {
            nameInput.text = currName = clanInfo.name;
            publicWWWInput.text = currPublicWWW = clanInfo.public_www;
            privateWWWInput.text = currPrivateWWW = clanInfo.private_www;
        }
        else
            session.ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null);
    }

    public virtual void GetClanInfoCallbackError(MultiplayerWWWErrorCode e)
    {
        request = null;
        session.HideInfoBox(infoBoxId);
        Debug.Log(("GetClanInfoCallbackError: " + e));
        session.ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null);
    }

    /// <summary>
    /// On success the price is taken from the local gold and saved to disk, and the submitted
    /// values become the cached ones. The closing notice then leads on to the clan screen. A
    /// duplicate tag gets its own message, and any other result gets the generic error.
    /// </summary>
    public virtual void CreateClanCallbackResult(WWWReplyResult result, ClanInfo clanInfo)
    {
        request = null;
        session.HideInfoBox(infoBoxId);
        if (result == WWWReplyResult.OK)
        {
            // Uses the price read at enable time, which is the same one shown on the button.
            Player.AddGold(-createPriceGold);
            Player.SaveToDisk();
            currName = nameInput.text;
            currPublicWWW = publicWWWInput.text;
            currPrivateWWW = privateWWWInput.text;
            session.ShowMessageBox(Trl.Get("tNetClanCreatedInfo"), MultiMessageBoxButtons.Close, new ClanCreatedInfoCallable(this));
        }
        else
            if (result == WWWReplyResult.CreateClan_TagAlreadyExist)
                session.ShowMessageBox(Trl.Get("tNetClanTagAlreadyExist"), MultiMessageBoxButtons.Close, null);
            else
                session.ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null);
    }

    /// <summary>
    /// The button result is ignored: however the notice is closed, it returns to the start screen
    /// and then opens the clan screen.
    /// </summary>
    public virtual void CloseClanCreatedInfoCallback(bool ret)
    {
        session.OnBackToStartScreen();
        session.OnShowClanScreen();
    }

    public virtual void CreateClanCallbackError(MultiplayerWWWErrorCode e)
    {
        request = null;
        session.HideInfoBox(infoBoxId);
        Debug.Log(("CreateClanCallbackError: " + e));
        session.ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null);
    }

    /// <summary>
    /// On success the submitted values become the cached ones, so pressing the button again without
    /// edits does nothing.
    /// </summary>
    public virtual void ChangeClanConfigCallbackResult(WWWReplyResult result)
    {
        request = null;
        session.HideInfoBox(infoBoxId);
        if (result == WWWReplyResult.OK)
        {
            currName = nameInput.text;
            currPublicWWW = publicWWWInput.text;
            currPrivateWWW = privateWWWInput.text;
            session.ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericOK"), MultiMessageBoxButtons.Close, null);
        }
        else
            session.ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null);
    }

    public virtual void ChangeClanConfigCallbackError(MultiplayerWWWErrorCode e)
    {
        request = null;
        session.HideInfoBox(infoBoxId);
        Debug.Log(("CreateClanCallbackError: " + e));
        session.ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null);
    }
}
