using Boo.Lang;

/// <summary>
/// Hands a method that takes the answer (e.g. OnDeleteSaveConfirm1(bool yes)) to MessageBox,
/// which calls back through ICallable with that bool as the one argument.
/// </summary>
public class BoolCallable : ICallable
{
	System.Action<bool> method;

	public BoolCallable(System.Action<bool> method)
	{
		this.method = method;
	}

	public object Call(object[] args)
	{
		method((bool)args[0]);
		return null;
	}
}
