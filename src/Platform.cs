/// <summary>
/// The build's platform and store flags. This is the desktop Linux standalone build, sold outside
/// Steam: the in-game store and the ads are on, every other store or platform flag is off.
/// </summary>
public class Platform
{
	[System.NonSerialized]
	public static bool linuxStandalone = true;
	[System.NonSerialized]
	public static bool macOsStandalone = false;
	[System.NonSerialized]
	public static bool iOS = false;
	[System.NonSerialized]
	public static bool steam = false;
	[System.NonSerialized]
	public static bool amazon = false;
	[System.NonSerialized]
	public static bool amazonAppstore = false;
	[System.NonSerialized]
	public static bool androidAppsClub = false;
	[System.NonSerialized]
	public static bool androidLeTang = false;
	[System.NonSerialized]
	public static bool androidXiaomi = false;
	[System.NonSerialized]
	public static bool cafeBazaar = false;
	[System.NonSerialized]
	public static bool noIAPshop = false;		// true for builds without the in-app store
	[System.NonSerialized]
	public static bool noAds = false;			// true for builds without any ads
	[System.NonSerialized]
	public static bool noRewardAds = false;		// true for builds without rewarded videos

	/// <summary>
	/// The Android API level; off Android there is none to hold anything back, so the highest
	/// value is given.
	/// </summary>
	public static int GetAndroidVersion()
	{
		return int.MaxValue;
	}
}
