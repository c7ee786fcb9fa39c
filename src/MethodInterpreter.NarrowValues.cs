/*
 * Stack wrappers for values narrower than the interpreter's working width, plus wrappers for
 * object references and unmanaged pointers. Each wrapper keeps one field: SetValue fills it
 * through System.Convert, the ToX methods cast it to other widths, and AsPrimitiveValue widens it
 * to an Int32Value (an Int64Value for ulong) so arithmetic runs on full-size values. BinaryValue
 * keeps a boxed reflection Pointer together with an integer copy of its address sized to the
 * process, and reads its numbers from that copy. The static CompareValues, AddNumeric and
 * CompareNumeric return new stack values and encode comparison outcomes as 16, 4 or 32.
 */
using System;
using System.Reflection;

public partial class MethodInterpreter
{
    private sealed partial class UInt16Value : StackValue
    {
        /// <summary>
        /// Widens the ushort to an Int32Value, so later arithmetic sees a full 32-bit value.
        /// </summary>
        public override Accessor AsPrimitiveValue()
        {
            return new Int32Value(ToInt32());
        }

        public override int ToInt32()
        {
            // A ushort always fits in an int, so the value is zero-extended: 65535 stays 65535.
            return ushortValue;
        }
    }

    private sealed class BooleanValue : StackValue
    {
        private bool boolValue;

        public override StackValue Clone()
        {
            return new BooleanValue(boolValue);
        }

        /// <summary>
        /// The flag becomes an Int32Value holding 1 or 0, so branch and arithmetic code treats it
        /// as a number.
        /// </summary>
        public override Accessor AsPrimitiveValue()
        {
            return new Int32Value(ToInt32());
        }

        public override void SetValue(object value)
        {
            // Convert.ToBoolean gives true for any nonzero number and parses the strings "True"
            // and "False"; other input makes it throw before the field changes.
            boolValue = Convert.ToBoolean(value);
        }

        public override int ToInt32()
        {
            return boolValue ? 1 : 0;
        }

        public override object GetValue()
        {
            return boolValue;
        }
    }

    private sealed class CharValue : StackValue
    {
        private char charValue;

        public override void SetValue(object value)
        {
            charValue = Convert.ToChar(value);
        }

        /// <summary>
        /// In an unchecked context the cast keeps only the low 8 bits: 'é' (233) becomes -23 here,
        /// while ToByte gives 233.
        /// </summary>
        public override sbyte ToSByte()
        {
            return (sbyte)charValue;
        }

        public override Accessor AsPrimitiveValue()
        {
            return new Int32Value(ToInt32());
        }

        public override short ToInt16()
        {
            return (short)charValue;
        }

        public override int ToInt32()
        {
            // Char widens to int without a sign, so every code unit maps to a value from 0 to
            // 65535.
            return charValue;
        }

        public override object GetValue()
        {
            return charValue;
        }

        public override ushort ToUInt16()
        {
            return charValue;
        }

        public override Type ToType()
        {
            // Reports char even though AsPrimitiveValue hands out an Int32Value, so type checks
            // still see the declared type.
            return typeof(char);
        }

        public override byte ToByte()
        {
            return (byte)charValue;
        }

        public override StackValue Clone()
        {
            return new CharValue(charValue);
        }

        public override uint ToUInt32()
        {
            return charValue;
        }
    }

    private sealed partial class ByteValue : StackValue
    {
        private byte byteValue;

        public override uint ToUInt32()
        {
            return byteValue;
        }

        public override StackValue Clone()
        {
            return new ByteValue(byteValue);
        }

        public override short ToInt16()
        {
            return byteValue;
        }

        public override byte ToByte()
        {
            return byteValue;
        }

        public override object GetValue()
        {
            return byteValue;
        }

        public override int ToInt32()
        {
            return byteValue;
        }

        public override sbyte ToSByte()
        {
            // Bytes above 127 come out negative in an unchecked context, for example 200 gives
            // -56.
            return (sbyte)byteValue;
        }

        public override Accessor AsPrimitiveValue()
        {
            return new Int32Value(ToInt32());
        }

        public override void SetValue(object value)
        {
            // Convert.ToByte throws OverflowException for numbers outside 0 to 255 instead of
            // wrapping them.
            byteValue = Convert.ToByte(value);
        }

        public override ushort ToUInt16()
        {
            return byteValue;
        }
    }

    private sealed class SByteValue : StackValue
    {
        private sbyte sbyteValue;

        public override StackValue Clone()
        {
            return new SByteValue(sbyteValue);
        }

        public override uint ToUInt32()
        {
            // The sbyte is sign-extended before the bits are read as unsigned, so -1 becomes
            // 4294967295.
            return (uint)sbyteValue;
        }

        public override void SetValue(object value)
        {
            sbyteValue = Convert.ToSByte(value);
        }

        public override ushort ToUInt16()
        {
            // Sign extension applies here too: -1 becomes 65535, and ToByte turns -1 into 255.
            return (ushort)sbyteValue;
        }

        public override Accessor AsPrimitiveValue()
        {
            return new Int32Value(ToInt32());
        }

        public override object GetValue()
        {
            return sbyteValue;
        }

        public override sbyte ToSByte()
        {
            return sbyteValue;
        }

        public override short ToInt16()
        {
            return sbyteValue;
        }

        public override byte ToByte()
        {
            return (byte)sbyteValue;
        }

        public override int ToInt32()
        {
            // Widening keeps the sign, so -1 stays -1 in the Int32Value built by AsPrimitiveValue.
            return sbyteValue;
        }
    }

    private sealed partial class UInt32Value : StackValue
    {
        private uint uintValue;

        public override object GetValue()
        {
            return uintValue;
        }

        public override void SetValue(object value)
        {
            uintValue = Convert.ToUInt32(value);
        }

        public override Type ToType()
        {
            return typeof(uint);
        }

        public override byte ToByte()
        {
            // Keeps the low 8 bits in an unchecked context: 300 gives 44.
            return (byte)uintValue;
        }

        public override StackValue Clone()
        {
            return new UInt32Value(uintValue);
        }

        public override ushort ToUInt16()
        {
            return (ushort)uintValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)uintValue;
        }

        public override short ToInt16()
        {
            return (short)uintValue;
        }

        public override uint ToUInt32()
        {
            return uintValue;
        }

        public override int ToInt32()
        {
            // Values above int.MaxValue wrap to negative numbers in an unchecked context:
            // 4294967295 gives -1.
            return (int)uintValue;
        }

        public override Accessor AsPrimitiveValue()
        {
            return new Int32Value(ToInt32());
        }
    }

    private sealed class UInt64Value : StackValue
    {
        private ulong ulongValue;

        public override byte ToByte()
        {
            return (byte)ulongValue;
        }

        public override object GetValue()
        {
            return ulongValue;
        }

        public override void SetValue(object value)
        {
            ulongValue = Convert.ToUInt64(value);
        }

        public override ushort ToUInt16()
        {
            return (ushort)ulongValue;
        }

        public override short ToInt16()
        {
            return (short)ulongValue;
        }

        public override uint ToUInt32()
        {
            return (uint)ulongValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)ulongValue;
        }

        public override StackValue Clone()
        {
            return new UInt64Value(ulongValue);
        }

        public override Accessor AsPrimitiveValue()
        {
            // A ulong does not fit an Int32Value, so it widens to an Int64Value by way of ToInt64.
            return new Int64Value(ToInt64());
        }

        public override int ToInt32()
        {
            return (int)ulongValue;
        }

        public override long ToInt64()
        {
            // Values above long.MaxValue reinterpret as negative in an unchecked context:
            // ulong.MaxValue gives -1.
            return (long)ulongValue;
        }

        public override ulong ToUInt64()
        {
            return ulongValue;
        }
    }

    /// <summary>
    /// Holds an object reference, which may be null; its truth value depends only on whether the
    /// reference is set.
    /// </summary>
    private sealed class NullValue : Accessor
    {
        private object objectValue;

        public override void SetValue(object value)
        {
            objectValue = value;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override bool ToBoolean()
        {
            return objectValue != null;
        }

        /// <summary>
        /// Compares operands by the objects their GetValue returns and reports the outcome as an
        /// Int32Value.
        /// </summary>
        public static StackValue CompareValues(StackValue left, StackValue right)
        {
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            int result;
            // This is reference equality on object, so two separately boxed equal numbers do not
            // match and fall through to the later branches.
            if (leftValue == rightValue)
            {
                result = 16;
            }
            else if (rightValue != null)
            {
                // Gives 4 when the references differ and the right one is set, including when the
                // left one is null.
                result = 4;
            }
            else
            {
                // Reached only when the right operand is null and the left one is not, giving 32.
                result = 32;
            }
            return new Int32Value(result);
        }

        public override StackValue Clone()
        {
            return new NullValue(objectValue);
        }

        public override object GetValue()
        {
            return objectValue;
        }

        public NullValue(object value)
        {
            objectValue = value;
        }
    }

    private sealed partial class BinaryValue : Accessor
    {
        /// <summary>
        /// The type that Clone passes on and that AddNumeric uses when it boxes a new address.
        /// </summary>
        private Type valueType;
        /// <summary>
        /// Int32Value or Int64Value holding the address, chosen by pointer size; every numeric read
        /// delegates to it.
        /// </summary>
        private StackValue innerValue;
        /// <summary>
        /// The boxed Pointer as given to SetValue, returned by GetValue and unboxed by ToPointer.
        /// </summary>
        private object rawValue;

        public override ushort ToUInt16()
        {
            return innerValue.ToUInt16();
        }

        public override Type ToType()
        {
            return valueType;
        }

        public override IntPtr ToIntPtr()
        {
            return innerValue.ToIntPtr();
        }

        public override long ToInt64()
        {
            return innerValue.ToInt64();
        }

        public override ulong ToUInt64()
        {
            return innerValue.ToUInt64();
        }

        public override StackValue Clone()
        {
            // Builds the copy from the boxed pointer and type instead of from innerValue.
            return new BinaryValue(rawValue, valueType);
        }

        public override short ToInt16()
        {
            return innerValue.ToInt16();
        }

        public override TypeCode GetTypeCode()
        {
            // The code follows the width of the running process: UInt32 when pointers are 4 bytes,
            // UInt64 otherwise.
            if (IntPtr.Size != 4)
            {
                return TypeCode.UInt64;
            }
            return TypeCode.UInt32;
        }

        /// <summary>
        /// This is false for a pointer holding address zero, as for a null raw value.
        /// </summary>
        public override bool ToBoolean()
        {
            return innerValue.ToBoolean();
        }

        public override object ChangeType(Type targetType, bool isUnsigned)
        {
            return innerValue.ChangeType(targetType, isUnsigned);
        }

        public override sbyte ToSByte()
        {
            return innerValue.ToSByte();
        }

        public override byte ToByte()
        {
            return innerValue.ToByte();
        }

        public override void SetValue(object value)
        {
            rawValue = value;
            // A value that is not a boxed Pointer makes Pointer.Unbox throw inside WrapPointer.
            innerValue = WrapPointer(value);
        }

        public override UIntPtr ToUIntPtr()
        {
            return innerValue.ToUIntPtr();
        }

        public static unsafe StackValue AddNumeric(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            // The first operand that is a BinaryValue gives the width and pointer type; if neither
            // operand is one, the cast of right throws.
            BinaryValue pointer = left as BinaryValue ?? (BinaryValue)right;
            IntPtr address;
            // On 32-bit, the unsigned branch adds as uint: 4000000000 + 300000000 throws
            // OverflowException when checked and wraps to 5032704 when not.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int sum;
                if (isUnsigned)
                {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    // The uint sum is reinterpreted as int so new IntPtr accepts addresses above
                    // int.MaxValue on a 32-bit process.
                    sum = (int)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
                }
                else
                {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    // Signed overflow, such as int.MaxValue + 1, throws only when checkOverflow is
                    // set and wraps otherwise.
                    sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                }
                address = new IntPtr(sum);
            }
            else
            {
                long sum;
                if (isUnsigned)
                {
                    ulong leftValue = left.ToUInt64();
                    ulong rightValue = right.ToUInt64();
                    // Same as the 32-bit branch, at 64 bits: the ulong sum is reinterpreted as
                    // long for new IntPtr.
                    sum = (long)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
                }
                else
                {
                    long leftValue = left.ToInt64();
                    long rightValue = right.ToInt64();
                    sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                }
                address = new IntPtr(sum);
            }
            // The result takes the pointer operand's type even when that operand was on the right.
            object boxed = Pointer.Box(address.ToPointer(), pointer.ToType());
            return new BinaryValue(boxed, pointer.ToType());
        }

        /// <summary>
        /// Returns 16 when the operands are equal, 4 when left is smaller and 32 when left is
        /// larger, at the width of the pointer operand.
        /// </summary>
        public static StackValue CompareNumeric(StackValue left, StackValue right, bool isUnsigned)
        {
            BinaryValue pointer = left as BinaryValue ?? (BinaryValue)right;
            int result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    // For example, left 7 and right 9 are not equal and 7 <= 9, so the result is
                    // 4.
                    result = leftValue == rightValue ? 16 : (leftValue <= rightValue ? 4 : 32);
                }
                else
                {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    result = leftValue == rightValue ? 16 : (leftValue <= rightValue ? 4 : 32);
                }
            }
            else if (isUnsigned)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                result = leftValue == rightValue ? 16 : (leftValue <= rightValue ? 4 : 32);
            }
            else
            {
                long leftValue = left.ToInt64();
                long rightValue = right.ToInt64();
                result = leftValue == rightValue ? 16 : (leftValue <= rightValue ? 4 : 32);
            }
            return new Int32Value(result);
        }

        private static unsafe StackValue WrapPointer(object value)
        {
            // A null value gives address zero, which ToBoolean then reports as false.
            IntPtr address = value != null ? new IntPtr(Pointer.Unbox(value)) : IntPtr.Zero;
            // The inner value matches the pointer size so that ToInt32 and ToInt64 read the full
            // address on each bitness.
            if (IntPtr.Size == 4)
            {
                return new Int32Value(address.ToInt32());
            }
            return new Int64Value(address.ToInt64());
        }

        public override double ToDouble()
        {
            return innerValue.ToDouble();
        }

        public override float ToSingle()
        {
            return innerValue.ToSingle();
        }

        public override int ToInt32()
        {
            return innerValue.ToInt32();
        }

        public override uint ToUInt32()
        {
            return innerValue.ToUInt32();
        }

        public override object GetValue()
        {
            return rawValue;
        }

        public override unsafe void* ToPointer()
        {
            // Reads the address from the boxed Pointer instead of from innerValue.
            return Pointer.Unbox(rawValue);
        }
    }
}
