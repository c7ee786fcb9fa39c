using System;

public partial class MethodInterpreter
{
    private sealed partial class Int32Value : Accessor
    {
        public override int ToInt32()
        {
            return intValue;
        }
        public override short ToInt16()
        {
            return (short)intValue;
        }
        public override sbyte ToSByte()
        {
            return (sbyte)intValue;
        }
        public override byte ToByte()
        {
            return (byte)intValue;
        }
        /// <summary>
        /// Any nonzero value is true. The uint cast makes negative values count as true as well.
        /// </summary>
        public override bool ToBoolean()
        {
            if ((uint)intValue > 0)
                return true;
            else
                return false;
        }
        public override char ToChar()
        {
            return (char)intValue;
        }
        public override float ToSingle()
        {
            return (float)intValue;
        }
        public override System.TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }
        public override long ToInt642()
        {
            return (long)intValue;
        }
        /// <summary>
        /// The value is zero-extended, not sign-extended, so -1 becomes 4294967295.
        /// </summary>
        public override ulong ToUInt64()
        {
            return (uint)intValue;
        }
        /// <summary>
        /// Negative values become large unsigned pointers, for example -1 becomes 0xFFFFFFFF.
        /// </summary>
        public override UIntPtr ToUIntPtr()
        {
            return new UIntPtr((uint)intValue);
        }
        /// <summary>
        /// Clone returns a separate instance, so a later SetValue on either one leaves the other
        /// unchanged.
        /// </summary>
        public override StackValue Clone()
        {
            int a = intValue;
            return new Int32Value(a);
        }
        /// <summary>
        /// Unwrap returns the same 32 bits as unsigned: -1 becomes uint.MaxValue.
        /// </summary>
        public override StackValue Unwrap()
        {
            int a = intValue;
            return new UInt32Value((uint)a);
        }
        public override object GetValue()
        {
            return intValue;
        }
        /// <summary>
        /// Convert.ToInt32 throws OverflowException for out-of-range numbers and FormatException
        /// for unparsable strings. A null argument yields 0.
        /// </summary>
        public override void SetValue(object a)
        {
            intValue = Convert.ToInt32(a);
        }
        public override Type ToType()
        {
            return typeof(int);
        }
        public static StackValue ConditionalSelect(StackValue a, StackValue b, bool e)
        {
            if (e)
            {
                var x = a.ToUInt32();
                var y = b.ToUInt32();
                return new Int32Value(x == y ? 16 : (x <= y ? 4 : 32));
            }
            var i = a.ToInt32();
            var j = b.ToInt32();
            return new Int32Value(i == j ? 16 : (i <= j ? 4 : 32));
        }
        public static StackValue Multiply(StackValue a, StackValue b, bool e, bool h)
        {
            // h selects unsigned operands and e selects overflow checking. A checked unsigned
            // product above uint.MaxValue throws OverflowException. The unchecked result is then
            // reinterpreted as int bits.
            if (h)
            {
                var x = a.ToUInt32();
                var y = b.ToUInt32();
                return new Int32Value((int)(e ? checked(x * y) : (x * y)));
            }
            return new Int32Value((e ? checked(a.ToInt32() * b.ToInt32()) : (a.ToInt32() * b.ToInt32())));
        }
        public static StackValue Add(StackValue a, StackValue b, bool e, bool h)
        {
            if (h)
            {
                var x = a.ToUInt32();
                var y = b.ToUInt32();
                return new Int32Value((int)(e ? checked(x + y) : (x + y)));
            }
            return new Int32Value((e ? checked(a.ToInt32() + b.ToInt32()) : (a.ToInt32() + b.ToInt32())));
        }
        public static StackValue Divide(StackValue a, StackValue b, bool e)
        {
            // e selects unsigned division, so -2 / 2 gives 0x7FFFFFFF instead of -1. A zero
            // divisor throws DivideByZeroException on both paths. On the signed path, int.MinValue
            // / -1 throws OverflowException.
            if (e)
                return new Int32Value((int)(a.ToUInt32() / b.ToUInt32()));
            return new Int32Value(a.ToInt32() / b.ToInt32());
        }
        public static StackValue ShiftRight(StackValue a, StackValue b, bool e)
        {
            // C# masks an int shift count to its low 5 bits, so this unmasked unsigned shift
            // treats a count of 33 the same as 1, just like the explicit mask on the signed path.
            if (e)
                return new Int32Value((int)(a.ToUInt32() >> b.ToInt32()));
            return new Int32Value(a.ToInt32() >> (b.ToInt32() & 0x1f));
        }
        public static StackValue Subtract(StackValue a, StackValue b, bool e, bool h)
        {
            // A checked unsigned subtraction throws whenever b is greater than a, even when the
            // signed values would not overflow.
            if (h)
                return new Int32Value((int)(e ? checked(a.ToUInt32() - b.ToUInt32()) : (a.ToUInt32() - b.ToUInt32())));
            return new Int32Value((e ? checked(a.ToInt32() - b.ToInt32()) : (a.ToInt32() - b.ToInt32())));
        }
        public static StackValue Negate(StackValue a)
        {
            return new Int32Value(-a.ToInt32());
        }
        public static StackValue BitwiseOr(StackValue a, StackValue b)
        {
            return new Int32Value(a.ToInt32() | b.ToInt32());
        }
        public static StackValue ExclusiveOr(StackValue a, StackValue b)
        {
            return new Int32Value(a.ToInt32() ^ b.ToInt32());
        }
        public static StackValue OnesComplement(StackValue a)
        {
            return new Int32Value(~a.ToInt32());
        }
    }

    private sealed partial class Int64Value : Accessor
    {
        private long longValue;

        public override bool ToBoolean()
        {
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
            long a = longValue;
            return new Int64Value(a);
        }
        /// <summary>
        /// A float holds only 24 significant bits, so large longs lose their low digits here.
        /// </summary>
        public override float ToSingle()
        {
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
        public override long ToInt642()
        {
            return (long)longValue;
        }
        public override IntPtr ToIntPtr()
        {
            // On a 32-bit process, IntPtr(long) throws OverflowException for values outside the
            // int range. Truncating to the low 32 bits first makes the conversion wrap instead of
            // throwing.
            long a = System.IntPtr.Size == 4 ? ((int)longValue) : longValue;
            return new System.IntPtr(a);
        }
        public override UIntPtr ToUIntPtr()
        {
            // This is the unsigned counterpart: on a 32-bit process only the low 32 bits are kept,
            // so UIntPtr(ulong) does not throw.
            long a = System.UIntPtr.Size == 4 ? ((uint)longValue) : longValue;
            return new System.UIntPtr((ulong)a);
        }
        public override ushort ToUInt16()
        {
            return (ushort)longValue;
        }
        /// <summary>
        /// The pointer is taken from ToIntPtr, so on a 32-bit process it uses the truncated low 32
        /// bits.
        /// </summary>
        public override unsafe void* ToPointer2()
        {
            return ToIntPtr().ToPointer();
        }
        /// <summary>
        /// Unwrap returns the same 64 bits as unsigned.
        /// </summary>
        public override StackValue Unwrap()
        {
            return new UInt64Value((ulong)longValue);
        }
        /// <summary>
        /// A double holds 53 significant bits, so longs above 2^53 may be rounded.
        /// </summary>
        public override double ToDouble()
        {
            return longValue;
        }
        public override object GetValue()
        {
            return longValue;
        }
        /// <summary>
        /// Convert.ToInt64 throws OverflowException for out-of-range input, and a null argument
        /// yields 0.
        /// </summary>
        public override void SetValue(object a)
        {
            longValue = Convert.ToInt64(a);
        }
        public override Type ToType()
        {
            return typeof(long);
        }
        public static StackValue ShiftRight(StackValue a, StackValue b, bool e)
        {
            if (e)
                return new Int64Value((long)(a.ToUInt64() >> (b.ToInt32() & 0x3f)));
            var x = a.ToInt642();
            var y = b.ToInt32();
            return new Int64Value(x >> (y & 0x3f));
        }
        public static StackValue Divide(StackValue a, StackValue b, bool e)
        {
            if (e)
                return new Int64Value((long)(a.ToUInt64() / b.ToUInt64()));
            var x = a.ToInt642();
            var y = b.ToInt642();
            return new Int64Value(x / y);
        }
        public static StackValue Subtract(StackValue a, StackValue b, bool e, bool h)
        {
            if (h)
                return new Int64Value((long)(e ? checked(a.ToUInt64() - b.ToUInt64()) : (a.ToUInt64() - b.ToUInt64())));
            var x = a.ToInt642();
            var y = b.ToInt642();
            return new Int64Value((e ? checked(x - y) : (x - y)));
        }
        public static StackValue Remainder(StackValue a, StackValue b, bool e)
        {
            if (e)
                return new Int64Value((long)(a.ToUInt64() % b.ToUInt64()));
            return new Int64Value((long)(a.ToInt642() % b.ToInt642()));
        }
        public static StackValue ShiftLeft(StackValue a, StackValue b)
        {
            var x = a.ToInt642();
            var z = b.ToInt32();
            return new Int64Value(x << (z & 0x3f));
        }
        public static StackValue Negate(StackValue a)
        {
            var x = a.ToInt642();
            return new Int64Value(-x);
        }
        public static StackValue ExclusiveOr(StackValue a, StackValue b)
        {
            var x = a.ToInt642();
            var y = b.ToInt642();
            return new Int64Value(x ^ y);
        }
        public static StackValue Add(StackValue a, StackValue b, bool e, bool h)
        {
            if (h)
                return new Int64Value((long)(e ? checked(a.ToUInt64() + b.ToUInt64()) : (a.ToUInt64() + b.ToUInt64())));
            var x = a.ToInt642();
            var y = b.ToInt642();
            return new Int64Value(e ? checked(x + y) : (x + y));
        }
        public static StackValue Multiply(StackValue a, StackValue b, bool e, bool h)
        {
            if (h)
                return new Int64Value((long)(e ? checked(a.ToUInt64() * b.ToUInt64()) : (a.ToUInt64() * b.ToUInt64())));
            var x = a.ToInt642();
            var y = b.ToInt642();
            return new Int64Value(e ? checked(x * y) : x * y);
        }
        public static StackValue BitwiseOr(StackValue a, StackValue b)
        {
            var x = a.ToInt642();
            var y = b.ToInt642();
            return new Int64Value(x | y);
        }
        public static StackValue OnesComplement(StackValue a)
        {
            var x = a.ToInt642();
            return new Int64Value(~x);
        }
    }
}
