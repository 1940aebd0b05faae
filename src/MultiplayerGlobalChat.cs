/*
 * Keeps the received lines and player count for one chat room and feeds them to whichever of two
 * keyboard views is active. OpenChat clears that state, shows one keyboard, creates networking
 * through the session and connects with two callbacks. Incoming messages and count changes arrive
 * through those callbacks, filtered by room port. CloseChat cancels any open keyboard, disconnects
 * from the room and hands control back to the session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HomeNet;

[Serializable]
public class MultiplayerGlobalChat : MonoBehaviour {
	public MultiplayerSession					session;
	public MultiplayerGlobalChatScreenKeyboard	chatKeyboard;
	public MultiplayerGlobalChatScreenKeyboard	chatInputKeyboard;

	protected int			currentRoomPort;
	protected List<string>	chatLines;
	/// <summary>
	/// Kept parallel to chatLines: each received line adds false here, so both lists stay the same
	/// length.
	/// </summary>
	protected List<bool>	chatLinesForTeamOnly;
	protected int 			playersOnChatCount;

	public MultiplayerGlobalChat() {
		chatLines = new List<string>();
		chatLinesForTeamOnly = new List<bool>();
	}

	public virtual void Start() {
		// Always joins the first configured chat room port; the callbacks ignore traffic for any
		// other port.
		currentRoomPort = HomeNet.NetConfig.chatRoomPorts[0];
	}

	public virtual void OpenChat() {
		chatLines.Clear();
		chatLinesForTeamOnly.Clear();
		playersOnChatCount = 0;
		MultiplayerGlobalChatScreenKeyboard chatKb;
		// The static flag on the base keyboard picks the input-only view, and only the chosen one
		// is activated.
		if (!ChatScreenKeyboard.showInputOnlyKeyboard) {
			chatKb = chatKeyboard;
		} else {
			chatKb = chatInputKeyboard;
		}
		chatKb.gameObject.SetActive(true);
		// Networking is created through the session before Networking.Instance is used to connect.
		session.CreateNetworking();
		Networking.Instance.ConnectToChatRoom(currentRoomPort, CloudSave_UserSession.logged_account_id,
				MultiplayerConfig.AddClanToName(CloudSave_UserSession.logged_player_name, CloudSave_UserSession.logged_clan_tag),
				new Action<int,int>(this.ChangedPlayersCallback), new Action<int,uint,string,string>(this.ChatCallback));
	}

	public virtual void CloseChat() {
		if (chatKeyboard.gameObject.activeInHierarchy)
			chatKeyboard.CancelKeyboard();
		if (chatInputKeyboard.gameObject.activeInHierarchy)
			chatInputKeyboard.CancelKeyboard();
		Networking.Instance.DisconnectFromChat(currentRoomPort);
		session.OnBackFromGlobalChat();
	}

	public virtual void SendChat(string chatText) {
		Networking.Instance.SendTextToChatRoom(currentRoomPort, chatText);
	}

	public virtual List<string> GetChatLines() {
		return chatLines;
	}

	public virtual List<bool> GetChatLinesForTeamOnly() {
		return chatLinesForTeamOnly;
	}

	public virtual int GetPlayersOnChatCount() {
		return playersOnChatCount;
	}

	public virtual void ChangedPlayersCallback(int port, int playersCnt) {
		if (port == currentRoomPort) {
			playersOnChatCount = playersCnt;

			if (chatKeyboard.gameObject.activeInHierarchy)
				chatKeyboard.UpdatePlayersCount();
			if (chatInputKeyboard.gameObject.activeInHierarchy)
				chatInputKeyboard.UpdatePlayersCount();
		}
	}

	public virtual void ChatCallback(int port, uint playerId, string playerName, string chatText) {
		if (port == currentRoomPort) {
			chatLines.Add(playerName + ": " + chatText);
			chatLinesForTeamOnly.Add(false);

			if (chatKeyboard.gameObject.activeInHierarchy)
				chatKeyboard.OnReceivedMultiplayerChat();
			if (chatInputKeyboard.gameObject.activeInHierarchy)
				chatInputKeyboard.OnReceivedMultiplayerChat();
		}
	}
}
