/// <summary>
/// An int kept encoded in memory (gold, gems, upgrade levels), so a memory scanner does not find
/// it by its value. A plain copy stays beside it as a bait: when the copy no longer matches the
/// encoded value, the value was changed from outside and AntiCheat is told.
/// </summary>
[System.Serializable]
public struct EncodedInt
{
	[System.NonSerialized]
	static System.Random maskSource = new System.Random();

	private int encoded;
	private int mask;
	private int bait;

	public static explicit operator EncodedInt(int value)
	{
		EncodedInt e = new EncodedInt();
		e.setValue(value);
		return e;
	}

	public void setValue(int value)
	{
		mask = maskSource.Next(1, int.MaxValue);
		encoded = value ^ mask;
		bait = value;
	}

	public int getValue()
	{
		int value = encoded ^ mask;
		if (value != bait)
		{
			AntiCheat.OnObscuredValueChanged();
			bait = value;
		}
		return value;
	}
}
