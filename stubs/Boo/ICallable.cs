// Stand-in for the Boo runtime's Boo.Lang.ICallable: anything that can be called with a list of
// arguments (the game passes these as callbacks, e.g. to MessageBox and AdsManager).
namespace Boo.Lang
{
	public interface ICallable
	{
		object Call(object[] args);
	}
}
