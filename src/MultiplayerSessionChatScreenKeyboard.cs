using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chat keyboard of the session (lobby and match): its lines go to the session's players
/// through MultiplayerGame, to all of them or to the own team only (SetChatSendToAll).
/// </summary>
[System.Serializable]
public class MultiplayerSessionChatScreenKeyboard : ChatScreenKeyboard
{
	public override void SendChat(string chatText)
	{
		if (MultiplayerGame.instance)
			MultiplayerGame.instance.SendChat(chatText, !MultiplayerGame.instance.GetChatSendToAll());
	}

	public override List<string> GetChatLines()
	{
		return MultiplayerGame.instance ? MultiplayerGame.instance.GetChatLines() : null;
	}

	public override List<bool> GetChatLinesForTeamOnly()
	{
		return MultiplayerGame.instance ? MultiplayerGame.instance.GetChatLinesForTeamOnly() : null;
	}
}
