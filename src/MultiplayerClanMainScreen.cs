/*
 * Shows one clan: OnEnable takes the clan info given to SetClan or asks the backend for it, then
 * GetClanInfoCallbackResult fills the header and asks for the member list. SetClan has to run
 * before the screen is enabled, because OnEnable only reads what SetClan stored. A single request
 * field holds whichever backend call is running. Every callback and CallbackError clear it, invite
 * and leave do nothing while it is set, and OnDisable cancels it. Inviting and leaving report
 * through message boxes on the session, and leaving is confirmed first.
 */
using System;
using UnityEngine;

/// <summary>
/// A clan's screen: its tag, name and links and the names of its members. A member may leave the
/// clan; its owner also invites players by name and opens the clan setup screen.
/// </summary>
[Serializable]
public class MultiplayerClanMainScreen : MonoBehaviour
{
	public MultiplayerSession session;
	public TextMesh infoText;
	public TextMesh membersText;			// one name a line
	public MUI_InputText inviteInput;
	public GameObject[] ownerItems;			// the invite and setup controls
	public GameObject leaveButton;

	/// <summary>
	/// Used to fetch the clan when clanInfo is null, and compared with the player's own clan to
	/// decide whether Leave shows.
	/// </summary>
	protected uint clanId;
	protected ClanInfo clanInfo;
	protected UIState backState = UIState.startScreen;
	/// <summary>
	/// Null or the one backend call in flight; MultiplayerWWW objects test false once destroyed, so
	/// the checks on it also pass after a finished request.
	/// </summary>
	protected MultiplayerWWW request;

	/// <summary>
	/// The clan shown when the screen opens (asked from the backend when clanInfo is null), and
	/// where Back goes.
	/// </summary>
	public virtual void SetClan(uint id, ClanInfo info, UIState back)
	{
		clanId = id;
		clanInfo = info;
		backState = back;
	}

	public virtual void OnEnable()
	{
		// Decided from the id alone, so Leave shows before the clan info has arrived.
		leaveButton.SetActive(clanId == CloudSave_UserSession.logged_clan_id);
		// Hidden until the reply proves the player is the owner, so other players never see them
		// while waiting.
		foreach (GameObject item in ownerItems)
			item.SetActive(false);
		inviteInput.text = string.Empty;
		membersText.text = string.Empty;
		infoText.text = Trl.Get("tNetClanProcessingWWWRequest");
		// A given info skips the clan request and goes straight to asking for the members.
		if (clanInfo != null)
			GetClanInfoCallbackResult(WWWReplyResult.OK, clanInfo);
		else
			request = MultiplayerWWW.GetClanInfo(clanId, string.Empty, GetClanInfoCallbackResult, CallbackError);
	}

	public virtual void OnDisable()
	{
		// Cancelled requests call nothing back, so no callback touches the screen while it is
		// inactive.
		if (request)
			request.CancelRequest();
		request = null;
	}

	public virtual void OnBack()
	{
		session.SetUIState(backState);
	}

	public virtual void OnShowClanSetupScreen()
	{
		session.SetUIState(UIState.clanSetupScreen);
	}

	public virtual void GetClanInfoCallbackResult(WWWReplyResult result, ClanInfo info)
	{
		// Cleared first because a good reply reassigns it below with the member request.
		request = null;
		// A non-OK result and a reply without a clan both leave the member list empty.
		if (result != WWWReplyResult.OK || info == null)
		{
			infoText.text = Trl.Get("tNetWWWRequestResultGenericError");
			return;
		}
		// Kept so a later OnEnable shows this clan without asking the backend again, unless
		// SetClan replaces it.
		clanInfo = info;
		infoText.text = MultiplayerConfig.ClanTag(info.tag) + " " + info.name;
		// MultiplayerWWW reads missing links as empty strings, so empty ones are skipped here.
		foreach (string link in new string[] { info.public_www, info.private_www })
			if (link.Length > 0)
				infoText.text += "\n" + link;
		foreach (GameObject item in ownerItems)
			item.SetActive(info.owner_id == CloudSave_UserSession.logged_account_id);
		request = MultiplayerWWW.GetClanMembers(info.clan_id, GetClanMembersCallbackResult, CallbackError);
	}

	public virtual void GetClanMembersCallbackResult(WWWReplyResult result, string[] names)
	{
		request = null;
		// On a failed result the names are ignored and the error text replaces the list.
		membersText.text = result == WWWReplyResult.OK ? string.Join("\n", names) : Trl.Get("tNetWWWRequestResultGenericError");
	}

	public virtual void OnInvitePlayer()
	{
		// Spaces around the name are dropped, e.g. "  Bob " sends "Bob"; blank input sends
		// nothing.
		string name = inviteInput.text.Trim();
		// Any running request blocks the invite, including the member list still loading.
		if (request || name.Length == 0)
			return;
		request = MultiplayerWWW.SendInviteToClan(name, (WWWReplyResult result) => {
			request = null;
			session.ShowMessageBox(result == WWWReplyResult.OK ? Trl.Get("tNetClanInviteSent") : GetResultText(result), MultiMessageBoxButtons.Close, null);
		}, CallbackError);
	}

	public virtual void OnLeaveClan()
	{
		// The question is only asked when no request is running.
		if (!request)
			session.ShowMessageBox(Trl.Get("tNetClanLeaveQuestion"), MultiMessageBoxButtons.Yes_No, new BoolCallable(LeaveClanConfirm));
	}

	public virtual void LeaveClanConfirm(bool yes)
	{
		if (!yes)
			return;
		// On success LeaveClan clears the session's clan before this callback, and the screen goes
		// to the start screen rather than to backState.
		request = MultiplayerWWW.LeaveClan((WWWReplyResult result) => {
			request = null;
			if (result == WWWReplyResult.OK)
				session.OnBackToStartScreen();
			else
				session.ShowMessageBox(GetResultText(result), MultiMessageBoxButtons.Close, null);
		}, CallbackError);
	}

	/// <summary>
	/// Shared error path for every request here; clearing request lets invite and leave work again.
	/// </summary>
	public virtual void CallbackError(MultiplayerWWWErrorCode e)
	{
		request = null;
		Debug.Log("MultiplayerClanMainScreen: " + e);
		session.ShowMessageBox(Trl.Get("tNetWWWRequestResultGenericError"), MultiMessageBoxButtons.Close, null);
	}

	/// <summary>
	/// Why an invitation or its answer failed.
	/// </summary>
	public static string GetResultText(WWWReplyResult result)
	{
		// Sending and answering an invitation fail for the same reasons, so both forms map to one
		// text; the member limit text gets the configured maximum, and anything else, Unknown
		// included, gets the generic error.
		switch (result)
		{
			case WWWReplyResult.SendInviteToClan_PlayerNotFound:
				return Trl.Get("tNetClanPlayerNotFound");
			case WWWReplyResult.SendInviteToClan_PlayerAlreadyInThisClan:
			case WWWReplyResult.InviteToClanReply_PlayerAlreadyInThisClan:
				return Trl.Get("tNetClanPlayerAlreadyInThisClan");
			case WWWReplyResult.SendInviteToClan_PlayerAlreadyInOtherClan:
			case WWWReplyResult.InviteToClanReply_PlayerAlreadyInOtherClan:
				return Trl.Get("tNetClanPlayerAlreadyInOtherClan");
			case WWWReplyResult.SendInviteToClan_ReachedMaximumNumberOfMembers:
			case WWWReplyResult.InviteToClanReply_ReachedMaximumNumberOfMembers:
				return Trl.GetFormat("tNetClanReachedMaximumNumberOfMembers", MultiplayerConfig.GetMaxClanMembersCount().ToString());
			default:
				return Trl.Get("tNetWWWRequestResultGenericError");
		}
	}
}
