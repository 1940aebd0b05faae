// Stand-in for UnityScript's UnityScript.Lang.UnityBuiltins: the global functions of UnityScript
// that the game's scripts call (parseInt).
namespace UnityScript.Lang
{
	public static class UnityBuiltins
	{
		// parseInt of a value that is already an int is that int.
		public static int parseInt(int value)
		{
			return value;
		}
	}
}
