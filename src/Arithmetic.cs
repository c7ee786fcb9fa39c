using System;

public partial class Arithmetic
{
	private sealed partial class Int64Value : VariantBase
	{
		public override StackValue Resolve()
		{
			// This reinterprets the same 64 bits as unsigned; the value is not range-checked.
			return new ULongValue((ulong)longValue);
		}

		public static StackValue BitwiseXor(StackValue left, StackValue right)
		{
			long x = left.AsInt64();
			long y = right.AsInt64();
			return new Int64Value(x ^ y);
		}

		public override nuint ToNativeUInt()
		{
			long value;
			if (UIntPtr.Size != 4)
			{
				value = longValue;
			}
			else
			{
				// On a 32-bit process only the low 32 bits survive, so 0x1_0000_0005 becomes 5.
				// This keeps the UIntPtr constructor from throwing for values above uint.MaxValue.
				value = (uint)longValue;
			}
			return new UIntPtr((ulong)value);
		}

		public static StackValue Negate(StackValue operand)
		{
			return new Int64Value(-operand.AsInt64());
		}

		public override bool ToBoolean()
		{
			return longValue != 0;
		}

		public static StackValue BitwiseNot(StackValue operand)
		{
			return new Int64Value(~operand.AsInt64());
		}

		public override sbyte AsSByte()
		{
			return (sbyte)longValue;
		}

		public override short AsInt16()
		{
			return (short)longValue;
		}

		/// <summary>
		/// The unsigned flag changes the order of negative values. For -1 against 1, the signed
		/// path gives 1 (less) and the unsigned path gives 2 (greater).
		/// </summary>
		public static StackValue Compare(StackValue left, StackValue right, bool unsigned)
		{
			int flags;
			if (unsigned)
			{
				ulong x = left.AsUInt64();
				ulong y = right.AsUInt64();
				if (x == y)
				{
					flags = 16;
				}
				else if (x < y)
				{
					flags = 1;
				}
				else
				{
					flags = 2;
				}
			}
			else
			{
				long x = left.AsInt64();
				long y = right.AsInt64();
				if (x == y)
				{
					flags = 16;
				}
				else if (x < y)
				{
					flags = 1;
				}
				else
				{
					flags = 2;
				}
			}
			return new IntValue(flags);
		}

		public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			long result;
			if (unsigned)
			{
				ulong x = left.AsUInt64();
				ulong y = right.AsUInt64();
				ulong difference;
				if (!checkOverflow)
				{
					difference = x - y;
				}
				else
				{
					// In the unsigned case this throws OverflowException whenever y > x. Without
					// checking, 0 - 1 wraps to all bits set, which is stored as -1.
					difference = checked(x - y);
				}
				result = (long)difference;
			}
			else
			{
				long x = left.AsInt64();
				long y = right.AsInt64();
				if (!checkOverflow)
				{
					result = x - y;
				}
				else
				{
					result = checked(x - y);
				}
			}
			return new Int64Value(result);
		}

		public static StackValue BitwiseOr(StackValue left, StackValue right)
		{
			long x = left.AsInt64();
			long y = right.AsInt64();
			return new Int64Value(x | y);
		}

		public static StackValue Remainder(StackValue left, StackValue right, bool unsigned)
		{
			if (unsigned)
			{
				ulong x = left.AsUInt64();
				ulong y = right.AsUInt64();
				// A zero divisor throws DivideByZeroException on both paths.
				return new Int64Value((long)(x % y));
			}
			long dividend = left.AsInt64();
			long divisor = right.AsInt64();
			return new Int64Value(dividend % divisor);
		}

		public override ushort AsUInt16()
		{
			return (ushort)longValue;
		}

		public override ulong AsUInt64()
		{
			return (ulong)longValue;
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			long result;
			if (unsigned)
			{
				ulong x = left.AsUInt64();
				ulong y = right.AsUInt64();
				ulong product;
				if (!checkOverflow)
				{
					product = x * y;
				}
				else
				{
					// This throws when the true product exceeds ulong.MaxValue. The wrapped or
					// checked result is then stored under its signed bit pattern.
					product = checked(x * y);
				}
				result = (long)product;
			}
			else
			{
				long x = left.AsInt64();
				long y = right.AsInt64();
				if (!checkOverflow)
				{
					result = x * y;
				}
				else
				{
					result = checked(x * y);
				}
			}
			return new Int64Value(result);
		}

		public static StackValue ShiftLeft(StackValue value, StackValue shift)
		{
			long x = value.AsInt64();
			int count = shift.AsInt32();
			// Only the low six bits of the count are used, so a count of 65 shifts by 1.
			return new Int64Value(x << (count & 63));
		}

		public override int AsInt32()
		{
			return (int)longValue;
		}

		public override long AsInt64()
		{
			return longValue;
		}

		public override double AsDouble()
		{
			return longValue;
		}

		public override nint ToNativeInt()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = longValue;
			}
			else
			{
				// On a 32-bit process this keeps only the low 32 bits, sign-extended. The IntPtr
				// constructor would throw for a long outside the int range. Example: 0xFFFFFFFF
				// becomes -1.
				value = (int)longValue;
			}
			return new IntPtr(value);
		}

		public override uint AsUInt32()
		{
			return (uint)longValue;
		}

		public override float AsSingle()
		{
			// Longs above 2^24 in magnitude may round. For example, 16777217 becomes 16777216.
			return longValue;
		}

		public Int64Value(long value)
		{
			longValue = value;
		}
	}

	private sealed class ComparisonFactory : VariantBase
	{
		private float floatValue;

		public static StackValue Negate(StackValue operand)
		{
			float value = operand.AsSingle();
			return new ComparisonFactory(-value);
		}

		public override int AsInt32()
		{
			return (int)floatValue;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		public override bool ToBoolean()
		{
			// This is true for any nonzero value, including NaN.
			return Convert.ToBoolean(floatValue);
		}

		public override ushort AsUInt16()
		{
			return (ushort)floatValue;
		}

		public override nuint ToNativeUInt()
		{
			ulong value;
			if (IntPtr.Size != 4)
			{
				value = (ulong)floatValue;
			}
			else
			{
				value = (uint)floatValue;
			}
			return new UIntPtr(value);
		}

		public override Type GetValueType()
		{
			return typeof(float);
		}

		public override uint AsUInt32()
		{
			return (uint)floatValue;
		}

		public override short AsInt16()
		{
			return (short)floatValue;
		}

		public override object GetValue()
		{
			return floatValue;
		}

		public override double AsDouble()
		{
			return floatValue;
		}

		public override nint ToNativeInt()
		{
			long value;
			if (IntPtr.Size == 4)
			{
				value = (int)floatValue;
			}
			else
			{
				value = (long)floatValue;
			}
			return new IntPtr(value);
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			// For unsigned operations an Int64Value operand resolves to its unsigned reading
			// before conversion, so -1 enters the arithmetic as 18446744073709551615, not -1.
			// checkOverflow is ignored for float results.
			StackValue first = unsigned ? left.Resolve() : left;
			StackValue second = unsigned ? right.Resolve() : right;
			float x = first.AsSingle();
			float y = second.AsSingle();
			return new ComparisonFactory(x * y);
		}

		public override byte AsByte()
		{
			return (byte)floatValue;
		}

		public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			StackValue first = unsigned ? left.Resolve() : left;
			float x = first.AsSingle();
			StackValue second = unsigned ? right.Resolve() : right;
			float y = second.AsSingle();
			return new ComparisonFactory(x - y);
		}

		public override long AsInt64()
		{
			return (long)floatValue;
		}

		public static StackValue Compare(StackValue left, StackValue right, bool unsigned)
		{
			StackValue first = unsigned ? left.Resolve() : left;
			float x = first.AsSingle();
			StackValue second = unsigned ? right.Resolve() : right;
			float y = second.AsSingle();
			int flags;
			// A NaN on either side fails both tests above and falls through to 1, so NaN reports
			// as "less" rather than unordered.
			if (x == y)
			{
				flags = 16;
			}
			else if (x > y)
			{
				flags = 2;
			}
			else
			{
				flags = 1;
			}
			return new IntValue(flags);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)floatValue;
		}

		public override void SetValue(object value)
		{
			// Any IConvertible value is accepted and converted, and a null object gives 0.
			floatValue = Convert.ToSingle(value);
		}

		public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
		{
			StackValue first = unsigned ? left.Resolve() : left;
			float x = first.AsSingle();
			StackValue second = unsigned ? right.Resolve() : right;
			float y = second.AsSingle();
			return new ComparisonFactory(x / y);
		}

		public override ulong AsUInt64()
		{
			return (ulong)floatValue;
		}

		public override float AsSingle()
		{
			return floatValue;
		}

		public override StackValue Unwrap()
		{
			// The result is a separate holder, so calling SetValue on it leaves this one
			// unchanged.
			return new ComparisonFactory(floatValue);
		}

		public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			StackValue first = unsigned ? left.Resolve() : left;
			float x = first.AsSingle();
			StackValue second = unsigned ? right.Resolve() : right;
			float y = second.AsSingle();
			return new ComparisonFactory(x + y);
		}

		public override char AsChar()
		{
			return (char)(ushort)floatValue;
		}

		public ComparisonFactory(float value)
		{
			floatValue = value;
		}
	}

	private sealed partial class DoubleValue : VariantBase
	{
		/// <summary>
		/// This holds the value of a double-typed stack slot.
		/// </summary>
		private double doubleValue;

		public override byte AsByte()
		{
			return (byte)doubleValue;
		}

		public override long AsInt64()
		{
			// For NaN or out-of-range doubles the unchecked cast gives an unspecified value, not
			// an exception.
			return (long)doubleValue;
		}

		public override nuint ToNativeUInt()
		{
			ulong value;
			if (IntPtr.Size != 4)
			{
				value = (ulong)doubleValue;
			}
			else
			{
				value = (uint)doubleValue;
			}
			return new UIntPtr(value);
		}

		public override void SetValue(object value)
		{
			// This unboxes directly, so the argument must be a boxed double. A boxed int throws
			// InvalidCastException, and null throws as well.
			doubleValue = (double)value;
		}

		public override ushort AsUInt16()
		{
			return (ushort)doubleValue;
		}

		public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
		{
			StackValue first = unsigned ? left.Resolve() : left;
			double x = first.AsDouble();
			StackValue second = unsigned ? right.Resolve() : right;
			double y = second.AsDouble();
			return new DoubleValue(x / y);
		}

		public override char AsChar()
		{
			return (char)(ushort)doubleValue;
		}

		public override uint AsUInt32()
		{
			return (uint)doubleValue;
		}

		public override nint ToNativeInt()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = (long)doubleValue;
			}
			else
			{
				value = (int)doubleValue;
			}
			return new IntPtr(value);
		}

		public override int AsInt32()
		{
			return (int)doubleValue;
		}

		public override double AsDouble()
		{
			return doubleValue;
		}

		public override StackValue Unwrap()
		{
			return new DoubleValue(doubleValue);
		}

		public override short AsInt16()
		{
			return (short)doubleValue;
		}

		public static StackValue Negate(StackValue operand)
		{
			double value = operand.AsDouble();
			return new DoubleValue(-value);
		}

		public static StackValue Compare(StackValue left, StackValue right, bool unsigned)
		{
			StackValue first = unsigned ? left.Resolve() : left;
			double x = first.AsDouble();
			StackValue second = unsigned ? right.Resolve() : right;
			double y = second.AsDouble();
			int flags;
			// As in the float version, a NaN operand makes neither test true, so the result is 1.
			if (x == y)
			{
				flags = 16;
			}
			else if (x > y)
			{
				flags = 2;
			}
			else
			{
				flags = 1;
			}
			return new IntValue(flags);
		}

		public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			StackValue first = unsigned ? left.Resolve() : left;
			double x = first.AsDouble();
			StackValue second = unsigned ? right.Resolve() : right;
			double y = second.AsDouble();
			return new DoubleValue(x - y);
		}

		public override Type GetValueType()
		{
			return typeof(double);
		}

		public override object GetValue()
		{
			return doubleValue;
		}
	}
}
