/*
 * Stores a 64-bit integer for the interpreter. Conversions produce other types from the stored
 * long with plain casts, so narrowing keeps only the low bits. Each static operator reads its
 * operands through the StackValue conversion methods and computes in ulong when isUnsigned is set,
 * otherwise in long. Every operator returns its result in a new Int64Value.
 */
using System;

public partial class MethodInterpreter
{
    private sealed partial class Int64Value : Accessor
    {
        public override bool ToBoolean()
        {
            // The cast makes the test mean "nonzero", so a negative value such as -1 also yields
            // true.
            return (ulong)longValue > 0L;
        }
        public override uint ToUInt32()
        {
            return (uint)longValue;
        }
        public override short ToInt16()
        {
            return (short)longValue;
        }
        public override sbyte ToSByte()
        {
            return (sbyte)longValue;
        }
        public override byte ToByte()
        {
            return (byte)longValue;
        }
        public override char ToChar()
        {
            return (char)longValue;
        }
        public override StackValue Clone()
        {
            return new Int64Value(longValue);
        }
        public override float ToSingle()
        {
            // Implicit long-to-float conversion, which rounds values with more than 24 significant
            // bits.
            return longValue;
        }
        public override System.TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }
        public override ulong ToUInt64()
        {
            return (ulong)longValue;
        }
        public override long ToInt64()
        {
            return longValue;
        }
        public override IntPtr ToIntPtr()
        {
            // On 32-bit platforms the value is cut to its low 32 bits and sign-extended, so
            // 0x1_0000_0005 becomes 5.
            long value = System.IntPtr.Size == 4 ? ((int)longValue) : longValue;
            return new System.IntPtr(value);
        }
        public override UIntPtr ToUIntPtr()
        {
            // On 32-bit platforms only the low 32 bits are kept, zero-extended, so -1 becomes
            // 0xFFFFFFFF instead of ulong.MaxValue.
            long value = System.UIntPtr.Size == 4 ? ((uint)longValue) : longValue;
            return new System.UIntPtr((ulong)value);
        }
        public override ushort ToUInt16()
        {
            return (ushort)longValue;
        }
        public override unsafe void* ToPointer()
        {
            return ToIntPtr().ToPointer();
        }
        public override StackValue Unwrap()
        {
            // Reinterprets the same bits as unsigned, so -1 becomes 18446744073709551615.
            return new UInt64Value((ulong)longValue);
        }
        public override double ToDouble()
        {
            return longValue;
        }
        public override object GetValue()
        {
            return longValue;
        }
        public override void SetValue(object value)
        {
            // Convert.ToInt64 rounds fractional input to the nearest even integer, so 2.5 stores
            // 2.
            longValue = Convert.ToInt64(value);
        }
        public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
        {
            // The count is masked to its low 6 bits, so a shift of 65 acts as 1. An unsigned shift
            // fills with zeros, while a signed shift copies the sign bit: -8 >> 1 is -4 signed but
            // 0x7FFFFFFFFFFFFFFC unsigned.
            if (isUnsigned)
                return new Int64Value((long)(left.ToUInt64() >> (right.ToInt32() & 0x3f)));
            var x = left.ToInt64();
            var y = right.ToInt32();
            return new Int64Value(x >> (y & 0x3f));
        }
        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
        {
            // An unsigned divide works on the raw bit patterns, so -2 / 2 gives
            // 0x7FFFFFFFFFFFFFFF. A zero divisor throws DivideByZeroException.
            if (isUnsigned)
                return new Int64Value((long)(left.ToUInt64() / right.ToUInt64()));
            var x = left.ToInt64();
            var y = right.ToInt64();
            return new Int64Value(x / y);
        }
        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            // With checkOverflow set, 1 - 2 throws OverflowException. Without it, the result wraps
            // to ulong.MaxValue and is stored as -1.
            if (isUnsigned)
                return new Int64Value((long)(checkOverflow ? checked(left.ToUInt64() - right.ToUInt64()) : (left.ToUInt64() - right.ToUInt64())));
            var x = left.ToInt64();
            var y = right.ToInt64();
            return new Int64Value((checkOverflow ? checked(x - y) : (x - y)));
        }
        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned)
        {
            // Like Divide, this uses the unsigned bit patterns, and a zero divisor throws.
            if (isUnsigned)
                return new Int64Value((long)(left.ToUInt64() % right.ToUInt64()));
            return new Int64Value(left.ToInt64() % right.ToInt64());
        }
        public static StackValue ShiftLeft(StackValue left, StackValue right)
        {
            var x = left.ToInt64();
            var count = right.ToInt32();
            // The count is masked to 6 bits as in ShiftRight. Signedness does not matter for a
            // left shift.
            return new Int64Value(x << (count & 0x3f));
        }
        public static StackValue Negate(StackValue operand)
        {
            var x = operand.ToInt64();
            return new Int64Value(-x);
        }
        public static StackValue ExclusiveOr(StackValue left, StackValue right)
        {
            var x = left.ToInt64();
            var y = right.ToInt64();
            return new Int64Value(x ^ y);
        }
        public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
                return new Int64Value((long)(checkOverflow ? checked(left.ToUInt64() + right.ToUInt64()) : (left.ToUInt64() + right.ToUInt64())));
            var x = left.ToInt64();
            var y = right.ToInt64();
            return new Int64Value(checkOverflow ? checked(x + y) : (x + y));
        }
        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
                return new Int64Value((long)(checkOverflow ? checked(left.ToUInt64() * right.ToUInt64()) : (left.ToUInt64() * right.ToUInt64())));
            var x = left.ToInt64();
            var y = right.ToInt64();
            return new Int64Value(checkOverflow ? checked(x * y) : x * y);
        }
        public static StackValue BitwiseOr(StackValue left, StackValue right)
        {
            var x = left.ToInt64();
            var y = right.ToInt64();
            return new Int64Value(x | y);
        }
        public static StackValue OnesComplement(StackValue operand)
        {
            var x = operand.ToInt64();
            return new Int64Value(~x);
        }
    }
}
