/*
 * Chat keyboard view that sends text and reads lines through the global chat component rather than
 * holding them itself, and shows the room's player count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HomeNet;

[Serializable]
public class MultiplayerGlobalChatScreenKeyboard : ChatScreenKeyboard {
	public MultiplayerGlobalChat	globalChat;
	public TextMesh					playersCount;

	public override void OnEnable() {
		base.OnEnable();

		// Refreshes the count on every enable, since count changes arriving while hidden do not
		// update it.
		UpdatePlayersCount();
	}

	public override void SendChat(string chatText) {
		globalChat.SendChat(chatText);
	}

	public override List<string> GetChatLines() {
		return globalChat.GetChatLines();
	}

	public override List<bool> GetChatLinesForTeamOnly() {
		return globalChat.GetChatLinesForTeamOnly();
	}

	public virtual void UpdatePlayersCount() {
		playersCount.text = Trl.GetFormat("tNetPlayersOnChatCountFormat", globalChat.GetPlayersOnChatCount().ToString());
	}
}
