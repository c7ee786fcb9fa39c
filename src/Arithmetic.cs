/*
 * Wraps int, long, float and double values in VariantBase subclasses that convert their content to
 * other primitive widths. It also supplies static helpers that combine StackValue operands under
 * signed or unsigned and checked or unchecked rules. Each helper reads its operands through their
 * As… accessors, so it accepts any StackValue, and it returns a fresh wrapper rather than changing
 * an operand. Comparisons encode their outcome as an IntValue holding 16 for equal, 1 for less and
 * 2 for greater. The float and double helpers pass operands through Resolve when unsigned is set,
 * and IntValue.ConvertTo widens to Int64Value and reuses its range-checked conversion table.
 */
using System;

public partial class Arithmetic
{
	private sealed partial class IntValue : VariantBase
	{
		/// <summary>
		/// Sole state of the wrapper; SetValue replaces it in place, while the static helpers leave
		/// operands alone and build new instances instead.
		/// </summary>
		private int intValue;

		public override int AsInt32()
		{
			return intValue;
		}

		public override short AsInt16()
		{
			// Narrowing casts here keep only the low bits without a range check, e.g. 70000
			// becomes 4464 as a short.
			return (short)intValue;
		}

		public override sbyte AsSByte()
		{
			return (sbyte)intValue;
		}

		public override byte AsByte()
		{
			return (byte)intValue;
		}

		public override bool ToBoolean()
		{
			// Viewing the bits as unsigned makes this true for every nonzero value, negatives
			// included: -5 gives true.
			if ((uint)intValue > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public override char AsChar()
		{
			return (char)intValue;
		}

		public override float AsSingle()
		{
			// Above 2^24 the float loses precision, e.g. 16777217 comes back as 16777216.
			return intValue;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int32;
		}

		public override long AsInt64()
		{
			return intValue;
		}

		public override ulong AsUInt64()
		{
			// The value is zero-extended, not sign-extended: -1 gives 4294967295 rather than
			// ulong.MaxValue.
			return (uint)intValue;
		}

		public override uint AsUInt32()
		{
			return (uint)intValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)intValue;
		}

		public override nint AsIntPtr()
		{
			// This keeps the sign, so -1 becomes a native -1, while AsUIntPtr below zero-extends
			// the same bits to 0xFFFFFFFF.
			return new IntPtr(intValue);
		}

		public override nuint AsUIntPtr()
		{
			return new UIntPtr((uint)intValue);
		}

		/// <summary>
		/// Unwrap returns a separate instance, so a later SetValue on either one leaves the other
		/// unchanged.
		/// </summary>
		public override StackValue Unwrap()
		{
			return new IntValue(intValue);
		}

		/// <summary>
		/// Resolve returns the same 32 bits as unsigned: -1 becomes uint.MaxValue.
		/// </summary>
		public override StackValue Resolve()
		{
			return new UInt32Value((uint)intValue);
		}

		public override object GetValue()
		{
			return intValue;
		}

		public override void SetValue(object value)
		{
			intValue = Convert.ToInt32(value);
		}

		public override Type GetValueType()
		{
			return typeof(int);
		}

		/// <summary>
		/// The value is widened to 64 bits, zero-extended when unsigned, and converted there.
		/// </summary>
		public override object ConvertTo(Type type, bool isUnsigned)
		{
			// Example: -1 with isUnsigned set becomes Int64Value(4294967295); asking for
			// typeof(int) then throws OverflowException, while typeof(uint) yields uint.MaxValue.
			return new Int64Value(isUnsigned ? (long)(uint)intValue : intValue).ConvertTo(type, isUnsigned);
		}

		public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				// With -1 and 1 the unsigned path reads 4294967295 and 1 and reports 2 (greater),
				// while the signed path below reports 1 (less).
				var x = left.AsUInt32();
				var y = right.AsUInt32();
				return new IntValue(x == y ? 16 : (x <= y ? 1 : 2));
			}
			var i = left.AsInt32();
			var j = right.AsInt32();
			return new IntValue(i == j ? 16 : (i <= j ? 1 : 2));
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			// A checked unsigned product above uint.MaxValue throws OverflowException. The
			// unchecked result is then reinterpreted as int bits.
			if (isUnsigned)
			{
				var x = left.AsUInt32();
				var y = right.AsUInt32();
				return new IntValue((int)(checkOverflow ? checked(x * y) : (x * y)));
			}
			return new IntValue((checkOverflow ? checked(left.AsInt32() * right.AsInt32()) : (left.AsInt32() * right.AsInt32())));
		}

		public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			if (isUnsigned)
			{
				var x = left.AsUInt32();
				var y = right.AsUInt32();
				// Checked unsigned addition throws when the true sum passes uint.MaxValue, e.g.
				// 0xFFFFFFFF + 1; unchecked it wraps to 0.
				return new IntValue((int)(checkOverflow ? checked(x + y) : (x + y)));
			}
			return new IntValue((checkOverflow ? checked(left.AsInt32() + right.AsInt32()) : (left.AsInt32() + right.AsInt32())));
		}

		public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
		{
			// Unsigned division gives 0x7FFFFFFF for -2 / 2 instead of -1. A zero divisor throws
			// DivideByZeroException on both paths. On the signed path, int.MinValue / -1 throws
			// OverflowException.
			if (isUnsigned)
			{
				return new IntValue((int)(left.AsUInt32() / right.AsUInt32()));
			}
			return new IntValue(left.AsInt32() / right.AsInt32());
		}

		public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				// C# masks a uint shift count to five bits just as the signed path does
				// explicitly; the difference is zero fill, so -8 >> 1 gives 0x7FFFFFFC here and -4
				// on the signed path.
				return new IntValue((int)(left.AsUInt32() >> right.AsInt32()));
			}
			// The mask keeps the count in 0..31, so a count of 33 shifts by 1.
			return new IntValue(left.AsInt32() >> (right.AsInt32() & 0x1f));
		}

		public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			// A checked unsigned subtraction throws whenever right is greater than left, even when
			// the signed values would not overflow.
			if (isUnsigned)
			{
				return new IntValue((int)(checkOverflow ? checked(left.AsUInt32() - right.AsUInt32()) : (left.AsUInt32() - right.AsUInt32())));
			}
			return new IntValue((checkOverflow ? checked(left.AsInt32() - right.AsInt32()) : (left.AsInt32() - right.AsInt32())));
		}

		public static StackValue Negate(StackValue operand)
		{
			return new IntValue(-operand.AsInt32());
		}

		public static StackValue BitwiseOr(StackValue left, StackValue right)
		{
			return new IntValue(left.AsInt32() | right.AsInt32());
		}

		public static StackValue BitwiseXor(StackValue left, StackValue right)
		{
			return new IntValue(left.AsInt32() ^ right.AsInt32());
		}

		public static StackValue BitwiseNot(StackValue operand)
		{
			return new IntValue(~operand.AsInt32());
		}

		public IntValue(int value)
		{
			intValue = value;
		}
	}

	private sealed partial class Int64Value : VariantBase
	{
		private long longValue;

		/// <summary>
		/// Reinterprets the same 64 bits as unsigned, so -1 resolves to ulong.MaxValue.
		/// </summary>
		public override StackValue Resolve()
		{
			return new ULongValue((ulong)longValue);
		}

		public static StackValue BitwiseXor(StackValue left, StackValue right)
		{
			long x = left.AsInt64();
			long y = right.AsInt64();
			return new Int64Value(x ^ y);
		}

		public override nuint AsUIntPtr()
		{
			long value;
			// On a 4-byte platform only the low 32 bits survive, e.g. 0x100000005 becomes 5;
			// elsewhere all 64 bits pass through.
			if (UIntPtr.Size != 4)
			{
				value = longValue;
			}
			else
			{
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

		public static StackValue Compare(StackValue left, StackValue right, bool unsigned)
		{
			int flags;
			if (unsigned)
			{
				// Unsigned comparison of -1 with 0 reads ulong.MaxValue against 0 and yields 2,
				// whereas the signed path gives 1.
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
					// Checked unsigned subtraction throws whenever right exceeds left as unsigned;
					// unchecked, 1 - 2 wraps to ulong.MaxValue and is stored as -1, the same bits
					// the signed path produces.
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
				// A zero divisor throws DivideByZeroException on both paths. Unsigned, -1 % 10
				// works on ulong.MaxValue and gives 5, whereas the signed remainder is -1.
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
					// Checked, the product must fit in ulong: -1 times 2 read as unsigned is
					// ulong.MaxValue times 2 and throws, while the signed checked product is
					// simply -2.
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
			// The count is masked to six bits, so 64 shifts by 0 and 65 by 1; a left shift fills
			// with zeros whatever the signedness, so no unsigned flag is taken.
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

		public override nint AsIntPtr()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = longValue;
			}
			else
			{
				// On 4-byte platforms the value is narrowed to int, keeping the low 32 bits with
				// their sign, so the long handed to new IntPtr always fits.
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
			return longValue;
		}

		public static StackValue BitwiseAnd(StackValue left, StackValue right)
		{
			return new Int64Value(left.AsInt64() & right.AsInt64());
		}

		public override char AsChar()
		{
			return unchecked((char)longValue);
		}

		public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong dividend = left.AsUInt64();
				ulong divisor = right.AsUInt64();
				// Unsigned, -2 / 2 becomes (ulong.MaxValue - 1) / 2, which is long.MaxValue, not
				// -1. A zero divisor throws DivideByZeroException on both paths.
				result = unchecked((long)(dividend / divisor));
			}
			else
			{
				long dividend = left.AsInt64();
				long divisor = right.AsInt64();
				result = dividend / divisor;
			}
			return new Int64Value(result);
		}

		public override byte AsByte()
		{
			return unchecked((byte)longValue);
		}

		public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong x = left.AsUInt64();
				ulong y = right.AsUInt64();
				ulong sum = checkOverflow ? checked(x + y) : unchecked(x + y);
				result = unchecked((long)sum);
			}
			else
			{
				long x = left.AsInt64();
				long y = right.AsInt64();
				result = checkOverflow ? checked(x + y) : unchecked(x + y);
			}
			return new Int64Value(result);
		}

		public override object GetValue()
		{
			return longValue;
		}

		public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				ulong value = left.AsUInt64();
				int count = right.AsInt32();
				// Unsigned shift fills with zeros, so -8 >> 1 gives 0x7FFFFFFFFFFFFFFC, while the
				// signed path keeps the sign and gives -4.
				return new Int64Value(unchecked((long)(value >> (count & 63))));
			}
			long signedValue = left.AsInt64();
			int signedCount = right.AsInt32();
			return new Int64Value(signedValue >> (signedCount & 63));
		}

		public override void SetValue(object value)
		{
			// Unlike the casts elsewhere, Convert.ToInt64 range-checks its input and rounds
			// fractions to the nearest even integer, e.g. 2.5 becomes 2.
			longValue = Convert.ToInt64(value);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}

		public override Type GetValueType()
		{
			return typeof(long);
		}

		public override unsafe void* ToPointer()
		{
			// Goes through AsIntPtr, so on a 4-byte platform the pointer is built from the low 32
			// bits only.
			IntPtr pointer = AsIntPtr();
			return pointer.ToPointer();
		}

		public override StackValue Unwrap()
		{
			return new Int64Value(longValue);
		}

		public override object ConvertTo(Type type, bool isUnsigned)
		{
			if (type == typeof(IntPtr))
			{
				// With isUnsigned, a negative stored value reads as above long.MaxValue, and the
				// checked cast throws OverflowException.
				long value = isUnsigned ? checked((long)(ulong)longValue) : longValue;
				return new IntPtr(value);
			}
			if (type == typeof(UIntPtr))
			{
				// The signed path rejects negatives with OverflowException, whereas the unsigned
				// path reinterprets -1 as ulong.MaxValue.
				ulong value = isUnsigned ? unchecked((ulong)longValue) : checked((ulong)longValue);
				return new UIntPtr(value);
			}
			// Every case range-checks against the target. With isUnsigned, -1 is read as
			// ulong.MaxValue, so SByte throws, whereas signed -1 converts to sbyte -1. Types not
			// listed, such as Single or Boolean, fall through to ArgumentException.
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
					return isUnsigned ? checked((sbyte)(ulong)longValue) : checked((sbyte)longValue);
				case TypeCode.Byte:
					return isUnsigned ? checked((byte)(ulong)longValue) : checked((byte)longValue);
				case TypeCode.Int16:
					return isUnsigned ? checked((short)(ulong)longValue) : checked((short)longValue);
				case TypeCode.UInt16:
					return isUnsigned ? checked((ushort)(uint)longValue) : checked((ushort)longValue);
				case TypeCode.Int32:
					return isUnsigned ? checked((int)(ulong)longValue) : checked((int)longValue);
				case TypeCode.UInt32:
					return isUnsigned ? checked((uint)(ulong)longValue) : checked((uint)longValue);
				case TypeCode.Int64:
					return isUnsigned ? checked((long)(ulong)longValue) : longValue;
				case TypeCode.UInt64:
					return isUnsigned ? unchecked((ulong)longValue) : checked((ulong)longValue);
				case TypeCode.Double:
					// For Double, unsigned -1 gives about 1.8446744073709552E19 instead of -1.
					return isUnsigned ? (double)unchecked((ulong)longValue) : (double)longValue;
			}
			throw new ArgumentException();
		}

		public Int64Value(long value)
		{
			longValue = value;
		}
	}

	/// <summary>
	/// Wraps a single float; its helpers compute in single precision and return new instances of
	/// this class, except Compare, which returns an IntValue flag.
	/// </summary>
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
			// Convert.ToBoolean yields true for any nonzero float, so both 0.0 and -0.0 give
			// false.
			return Convert.ToBoolean(floatValue);
		}

		public override ushort AsUInt16()
		{
			return (ushort)floatValue;
		}

		public override nuint AsUIntPtr()
		{
			ulong value;
			// On 8-byte platforms the float is cast straight to ulong; on 4-byte platforms it goes
			// through uint first.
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

		public override nint AsIntPtr()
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
			// When unsigned is set, each operand goes through Resolve before AsSingle; for
			// IntValue and Int64Value operands that means reading their bits as UInt32Value or
			// ULongValue.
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
			// Any comparison with NaN is false, so a NaN operand falls through to 1, the code for
			// less, e.g. NaN against 0 reports less.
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
			floatValue = Convert.ToSingle(value);
		}

		public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
		{
			StackValue first = unsigned ? left.Resolve() : left;
			float x = first.AsSingle();
			StackValue second = unsigned ? right.Resolve() : right;
			float y = second.AsSingle();
			// Float division does not throw on zero: 1 / 0 gives positive infinity and 0 / 0 gives
			// NaN.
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
			// The float is truncated to ushort first and that code unit becomes the char, e.g.
			// 65.9 gives 'A'.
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
		/// Holds the double; unlike the other wrappers in this file, SetValue assigns it by
		/// unboxing.
		/// </summary>
		private double doubleValue;

		public override byte AsByte()
		{
			return (byte)doubleValue;
		}

		public override long AsInt64()
		{
			return (long)doubleValue;
		}

		public override nuint AsUIntPtr()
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
			// Unboxing requires a boxed double exactly; a boxed int or float throws
			// InvalidCastException here, unlike the Convert-based setters of the other wrappers.
			doubleValue = (double)value;
		}

		public override ushort AsUInt16()
		{
			return (ushort)doubleValue;
		}

		public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
		{
			// As in the float helpers, unsigned mode resolves operands first; a zero divisor
			// yields infinity or NaN instead of throwing.
			StackValue first = unsigned ? left.Resolve() : left;
			double x = first.AsDouble();
			StackValue second = unsigned ? right.Resolve() : right;
			double y = second.AsDouble();
			return new DoubleValue(x / y);
		}

		public override char AsChar()
		{
			// Goes through ushort, so the truncated 16-bit value becomes the char, e.g. 66.5 gives
			// 'B'.
			return (char)(ushort)doubleValue;
		}

		public override uint AsUInt32()
		{
			return (uint)doubleValue;
		}

		public override nint AsIntPtr()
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
			// NaN on either side makes every test false, so the result is 1, the same code as
			// less.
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

		public DoubleValue(double value)
		{
			doubleValue = value;
		}
	}
}
