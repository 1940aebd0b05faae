using UnityEngine;

/// <summary>
/// The world of nations; the player's nation is the first nation of the race being played.
/// </summary>
public class WorldManager
{
	static eNation[] raceNation = { eNation.human1, eNation.green1, eNation.elf1, eNation.dwarf1 };

	public static eNation GetOurNation()
	{
		// Indexed by eRace (human, greenskin, elf, dwarf); any other race has no nation.
		int r = Player.currentRace;
		return r >= 0 && r < raceNation.Length ? raceNation[r] : eNation.none;
	}
}
