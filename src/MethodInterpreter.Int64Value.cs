using System;

public partial class MethodInterpreter
{
    private sealed partial class Int64Value : Accessor
    {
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
        public override long ToInt64()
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
        public override unsafe void* ToPointer()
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
        public static StackValue ShiftRight(StackValue a, StackValue b, bool e)
        {
            if (e)
                return new Int64Value((long)(a.ToUInt64() >> (b.ToInt32() & 0x3f)));
            var x = a.ToInt64();
            var y = b.ToInt32();
            return new Int64Value(x >> (y & 0x3f));
        }
        public static StackValue Divide(StackValue a, StackValue b, bool e)
        {
            if (e)
                return new Int64Value((long)(a.ToUInt64() / b.ToUInt64()));
            var x = a.ToInt64();
            var y = b.ToInt64();
            return new Int64Value(x / y);
        }
        public static StackValue Subtract(StackValue a, StackValue b, bool e, bool h)
        {
            if (h)
                return new Int64Value((long)(e ? checked(a.ToUInt64() - b.ToUInt64()) : (a.ToUInt64() - b.ToUInt64())));
            var x = a.ToInt64();
            var y = b.ToInt64();
            return new Int64Value((e ? checked(x - y) : (x - y)));
        }
        public static StackValue Remainder(StackValue a, StackValue b, bool e)
        {
            if (e)
                return new Int64Value((long)(a.ToUInt64() % b.ToUInt64()));
            return new Int64Value((long)(a.ToInt64() % b.ToInt64()));
        }
        public static StackValue ShiftLeft(StackValue a, StackValue b)
        {
            var x = a.ToInt64();
            var z = b.ToInt32();
            return new Int64Value(x << (z & 0x3f));
        }
        public static StackValue Negate(StackValue a)
        {
            var x = a.ToInt64();
            return new Int64Value(-x);
        }
        public static StackValue ExclusiveOr(StackValue a, StackValue b)
        {
            var x = a.ToInt64();
            var y = b.ToInt64();
            return new Int64Value(x ^ y);
        }
        public static StackValue Add(StackValue a, StackValue b, bool e, bool h)
        {
            if (h)
                return new Int64Value((long)(e ? checked(a.ToUInt64() + b.ToUInt64()) : (a.ToUInt64() + b.ToUInt64())));
            var x = a.ToInt64();
            var y = b.ToInt64();
            return new Int64Value(e ? checked(x + y) : (x + y));
        }
        public static StackValue Multiply(StackValue a, StackValue b, bool e, bool h)
        {
            if (h)
                return new Int64Value((long)(e ? checked(a.ToUInt64() * b.ToUInt64()) : (a.ToUInt64() * b.ToUInt64())));
            var x = a.ToInt64();
            var y = b.ToInt64();
            return new Int64Value(e ? checked(x * y) : x * y);
        }
        public static StackValue BitwiseOr(StackValue a, StackValue b)
        {
            var x = a.ToInt64();
            var y = b.ToInt64();
            return new Int64Value(x | y);
        }
        public static StackValue OnesComplement(StackValue a)
        {
            var x = a.ToInt64();
            return new Int64Value(~x);
        }
    }
}
