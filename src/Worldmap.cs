using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The fields of the world map by hex (cube coordinates): each WorldmapHex puts its field here
/// and redraws itself from it.
/// </summary>
public class Worldmap
{
	static Dictionary<Vector3, eField> fields = new Dictionary<Vector3, eField>();

	public static void SetField(Vector3 pos, int field)
	{
		fields[pos] = (eField)field;
	}

	public static eField GetField(Vector3 pos)
	{
		eField f;
		// A hex nobody has set is empty land.
		return fields.TryGetValue(pos, out f) ? f : eField.empty;
	}
}
