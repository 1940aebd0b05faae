/// <summary>
/// A bool passed by reference through SendMessage, so the receiver can answer (e.g. "IsDown").
/// </summary>
[System.Serializable]
public class BoolRef
{
	public bool val;
}
