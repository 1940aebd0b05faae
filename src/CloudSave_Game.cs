
/// <summary>
/// This game on the cloud and multiplayer services: the id that keeps its sessions apart from other
/// games' (MultiplayerConfig hands it to NetConfig.gameID).
/// </summary>
public class CloudSave_Game
{
	[System.NonSerialized] public static long gameID = 1;
}
