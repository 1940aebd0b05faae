/// <summary>
/// The races: their name keys (Trl), indexed by eRace; eRace.num stands for all races together.
/// </summary>
public class Race
{
	[System.NonSerialized]
	public static string[] raceNames = new string[] { "tRace_human", "tRace_greenskin", "tRace_elf", "tRace_dwarf", "tRace_magic", "tRace_all" };

	/// <summary>
	/// The races a player can lead: human, greenskin, elf and dwarf.
	/// </summary>
	public static bool IsPlayableRace(eRace race)
	{
		return race >= eRace.human && race <= eRace.dwarf;
	}
}
