/// <summary>
/// What each entry of a session's custom params holds (NetSessionInfo.customParams on the master).
/// GameConfig is [1], as MultiplayerWaitForQuickStartScreen reads it; a valid session has all four.
/// </summary>
[System.Serializable]
public enum eCustomParamsAssignment
{
	HostName = 0,
	GameConfig = 1,
	BannedPlayerIDs = 2,
	HostAccountID = 3,
}
