// Stand-in for the JSONObject library (namespace JSON): one JSON value (null, string, number,
// object, array or bool) with its children, read from JSON text by new JSONObject(text) and
// written back by Print(). The game keeps its save (Player, Upgrades, MissionManager, Scrolls,
// TeamColorManager) in it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace JSON
{
	public class JSONObject
	{
		public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

		public Type type;
		// The values of an ARRAY, or of an OBJECT (their names in keys, at the same places).
		public List<JSONObject> list;
		private List<string> keys;
		public string str;
		public double n;
		public long i;
		public bool b;
		// A NUMBER written without fraction or exponent keeps being printed as a whole number.
		private bool isInteger;

		public JSONObject(Type t)
		{
			type = t;
			if (t == Type.ARRAY || t == Type.OBJECT)
				list = new List<JSONObject>();
			if (t == Type.OBJECT)
				keys = new List<string>();
		}

		// Reads JSON text; text that isn't JSON gives a NULL value.
		public JSONObject(string text) : this(Type.NULL)
		{
			int p = 0;
			if (text == null)
				return;
			try
			{
				Parse(text, ref p);
				SkipSpace(text, ref p);
				if (p != text.Length)
					throw new FormatException("JSON: text after the value at " + p);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				type = Type.NULL;
				list = null;
				keys = null;
				str = null;
			}
		}

		public static implicit operator bool(JSONObject o)
		{
			return !ReferenceEquals(o, null);
		}

		public int Count
		{
			get { return list == null ? 0 : list.Count; }
		}

		public JSONObject this[int index]
		{
			get { return list[index]; }
		}

		// Sets the named field of an OBJECT; a name already there gets the new value.
		public void AddField(string name, JSONObject value)
		{
			int k = keys.IndexOf(name);
			if (k >= 0)
			{
				list[k] = value;
				return;
			}
			keys.Add(name);
			list.Add(value);
		}

		public void AddField(string name, int value) { AddField(name, Number(value)); }
		public void AddField(string name, uint value) { AddField(name, Number(value)); }
		public void AddField(string name, string value) { AddField(name, Text(value)); }

		// Appends to an ARRAY.
		public void Add(JSONObject value) { list.Add(value); }
		public void Add(int value) { list.Add(Number(value)); }
		public void Add(uint value) { list.Add(Number(value)); }
		public void Add(string value) { list.Add(Text(value)); }

		// The named field of an OBJECT, or null.
		public JSONObject GetField(string name)
		{
			int k = keys == null ? -1 : keys.IndexOf(name);
			return k < 0 ? null : list[k];
		}

		// These read a field into the variable and leave it as it was when the field is missing
		// or of another type.
		public void GetField(ref int field, string name)
		{
			JSONObject v = GetField(name);
			if (v && v.type == Type.NUMBER)
				field = (int)v.i;
		}

		public void GetField(ref uint field, string name)
		{
			JSONObject v = GetField(name);
			if (v && v.type == Type.NUMBER)
				field = (uint)v.i;
		}

		public void GetField(ref string field, string name)
		{
			JSONObject v = GetField(name);
			if (v && (v.type == Type.STRING || v.type == Type.NULL))
				field = v.str;
		}

		public string Print()
		{
			StringBuilder sb = new StringBuilder();
			Print(sb);
			return sb.ToString();
		}

		public override string ToString()
		{
			return Print();
		}

		private static JSONObject Number(long value)
		{
			JSONObject o = new JSONObject(Type.NUMBER);
			o.i = value;
			o.n = value;
			o.isInteger = true;
			return o;
		}

		private static JSONObject Text(string value)
		{
			JSONObject o = new JSONObject(value == null ? Type.NULL : Type.STRING);
			o.str = value;
			return o;
		}

		private void Print(StringBuilder sb)
		{
			switch (type)
			{
			case Type.STRING:
				PrintString(sb, str);
				break;
			case Type.NUMBER:
				sb.Append(isInteger ? i.ToString(CultureInfo.InvariantCulture) : n.ToString("R", CultureInfo.InvariantCulture));
				break;
			case Type.BOOL:
				sb.Append(b ? "true" : "false");
				break;
			case Type.ARRAY:
			case Type.OBJECT:
				sb.Append(type == Type.ARRAY ? '[' : '{');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0)
						sb.Append(',');
					if (type == Type.OBJECT)
					{
						PrintString(sb, keys[k]);
						sb.Append(':');
					}
					list[k].Print(sb);
				}
				sb.Append(type == Type.ARRAY ? ']' : '}');
				break;
			default:
				sb.Append("null");
				break;
			}
		}

		private static void PrintString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}

		// Reads the value at p into this object and moves p past it.
		private void Parse(string s, ref int p)
		{
			SkipSpace(s, ref p);
			char c = p < s.Length ? s[p] : '\0';
			if (c == '{' || c == '[')
			{
				bool isObject = c == '{';
				char end = isObject ? '}' : ']';
				type = isObject ? Type.OBJECT : Type.ARRAY;
				list = new List<JSONObject>();
				keys = isObject ? new List<string>() : null;
				p++;
				SkipSpace(s, ref p);
				if (p < s.Length && s[p] == end)
				{
					p++;
					return;
				}
				while (true)
				{
					if (isObject)
					{
						SkipSpace(s, ref p);
						keys.Add(ParseString(s, ref p));
						SkipSpace(s, ref p);
						Expect(s, ref p, ':');
					}
					JSONObject v = new JSONObject(Type.NULL);
					v.Parse(s, ref p);
					list.Add(v);
					SkipSpace(s, ref p);
					if (p < s.Length && s[p] == ',')
					{
						p++;
						continue;
					}
					Expect(s, ref p, end);
					return;
				}
			}
			if (c == '"')
			{
				type = Type.STRING;
				str = ParseString(s, ref p);
			}
			else if (Word(s, ref p, "true") || Word(s, ref p, "false"))
			{
				type = Type.BOOL;
				b = c == 't';
			}
			else if (!Word(s, ref p, "null"))
			{
				int start = p;
				while (p < s.Length && "+-0123456789.eE".IndexOf(s[p]) >= 0)
					p++;
				string numberText = s.Substring(start, p - start);
				type = Type.NUMBER;
				isInteger = long.TryParse(numberText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i);
				if (isInteger)
					n = i;
				else if (double.TryParse(numberText, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
					i = (long)n;
				else
					throw new FormatException("JSON: no value at " + start);
			}
		}

		private static string ParseString(string s, ref int p)
		{
			Expect(s, ref p, '"');
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				char c = s[p++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				c = s[p++];
				switch (c)
				{
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u':
					sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
					p += 4;
					break;
				default: sb.Append(c); break; // \" \\ \/
				}
			}
		}

		private static void SkipSpace(string s, ref int p)
		{
			while (p < s.Length && char.IsWhiteSpace(s[p]))
				p++;
		}

		private static void Expect(string s, ref int p, char c)
		{
			if (p >= s.Length || s[p] != c)
				throw new FormatException("JSON: '" + c + "' expected at " + p);
			p++;
		}

		private static bool Word(string s, ref int p, string word)
		{
			if (string.CompareOrdinal(s, p, word, 0, word.Length) != 0)
				return false;
			p += word.Length;
			return true;
		}
	}
}
