using UnityEngine;

/// <summary>
/// The colours and flag texture of one team, kept in TeamColorManager.flagSetup and sent with a
/// multiplayer player's info.
/// </summary>
[System.Serializable]
public class FlagSetup
{
	public eTeam team;
	public Color color1;
	public Color color2;
	public Color color3;
	public int textureNum;

	public void Copy(FlagSetup s)
	{
		team = s.team;
		color1 = s.color1;
		color2 = s.color2;
		color3 = s.color3;
		textureNum = s.textureNum;
	}
}
