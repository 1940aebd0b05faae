// Stand-in for the Boo runtime's Boo.Lang.Runtime.RuntimeServices: the operator helpers that the
// game's scripts call (string concatenation and Boo's == on two objects).
using System;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		public static string op_Addition(string lhs, string rhs)
		{
			return lhs + rhs;
		}

		// The right side is written with its ToString(); null adds nothing.
		public static string op_Addition(string lhs, object rhs)
		{
			return lhs + rhs;
		}

		// Boo's ==: null equals only null, numbers of different types compare by value, anything
		// else by Equals.
		public static bool EqualityOperator(object lhs, object rhs)
		{
			if (lhs == rhs)
				return true;
			if (lhs == null || rhs == null)
				return false;
			if (IsNumber(lhs) && IsNumber(rhs))
			{
				if (lhs is float || lhs is double || rhs is float || rhs is double)
					return Convert.ToDouble(lhs) == Convert.ToDouble(rhs);
				return Convert.ToDecimal(lhs) == Convert.ToDecimal(rhs);
			}
			return lhs.Equals(rhs);
		}

		private static bool IsNumber(object o)
		{
			switch (Type.GetTypeCode(o.GetType()))
			{
			case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
			case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
			case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
				return !o.GetType().IsEnum;
			}
			return false;
		}
	}
}
