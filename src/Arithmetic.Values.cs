using System;
using System.Reflection;

public partial class Arithmetic
{
    private sealed partial class DoubleValue : VariantBase
    {
        /// <summary>
        /// The operands go through Resolve only when isUnsigned is set, and are otherwise read as
        /// given; each is then widened with AsDouble. The flags do not change the result, because
        /// double addition never throws: overflow gives infinity, so 1e308 + 1e308 yields positive
        /// infinity.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            StackValue first = isUnsigned ? left.Resolve() : left;
            double leftValue = first.AsDouble();
            StackValue second = isUnsigned ? right.Resolve() : right;
            double rightValue = second.AsDouble();
            return new DoubleValue(leftValue + rightValue);
        }

        /// <summary>
        /// This is an unchecked cast from double. The fraction is truncated, so 7.9 gives 7. NaN,
        /// negative values and values at or above 2^64 give an unspecified result and do not throw.
        /// </summary>
        public override ulong AsUInt64()
        {
            return (ulong)doubleValue;
        }

        /// <summary>
        /// This narrows to the nearest float. Values beyond float range become infinity rather than
        /// throwing, and small fractions lose precision.
        /// </summary>
        public override float AsSingle()
        {
            return (float)doubleValue;
        }

        public override bool ToBoolean()
        {
            // Convert.ToBoolean(double) returns true for any value not equal to zero. NaN is not
            // equal to zero, so NaN gives true, and both 0.0 and -0.0 give false.
            return Convert.ToBoolean(doubleValue);
        }

        /// <summary>
        /// This truncates toward zero, so 3.9 gives 3 and -3.9 gives -3. Values outside -128..127
        /// give an unspecified result without an exception.
        /// </summary>
        public override sbyte AsSByte()
        {
            return (sbyte)doubleValue;
        }

        /// <summary>
        /// This works the same way as Add, including the Resolve step on unsigned operands.
        /// Overflow yields infinity and 0 times infinity yields NaN, so checkOverflow has no
        /// effect.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            StackValue first = isUnsigned ? left.Resolve() : left;
            double leftValue = first.AsDouble();
            StackValue second = isUnsigned ? right.Resolve() : right;
            double rightValue = second.AsDouble();
            return new DoubleValue(leftValue * rightValue);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }
    }

    private sealed class StringValue : VariantBase
    {
        /// <summary>
        /// This may be null. SetValue can store null and ToBoolean tests for it.
        /// </summary>
        private string text;

        public StringValue(string value)
        {
            text = value;
        }

        /// <summary>
        /// Strings report TypeCode.Object here rather than TypeCode.String, so callers that branch
        /// on this code treat them like other reference values.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override Type GetValueType()
        {
            return typeof(string);
        }

        public override void SetValue(object value)
        {
            // Null is kept as null, so ToBoolean later reports false. Any other object is turned
            // into text by Convert.ToString, so 5 becomes "5".
            text = value == null ? null : Convert.ToString(value);
        }

        public override string ToString()
        {
            return text;
        }

        public override StackValue Unwrap()
        {
            // Strings are immutable, so the new wrapper can share the same reference. Later
            // SetValue calls on either wrapper replace only that wrapper's field.
            return new StringValue(text);
        }

        public override object GetValue()
        {
            return text;
        }

        public override bool ToBoolean()
        {
            // Truth here means the reference is present, not the content of the text.
            return text != null;
        }
    }

    private sealed class Int16Value : StackValue
    {
        private short number;

        public Int16Value(short value)
        {
            number = value;
        }

        /// <summary>
        /// Casting a negative short to uint sign-extends it. For example, -1 becomes 4294967295 and
        /// -2 becomes 4294967294.
        /// </summary>
        public override uint AsUInt32()
        {
            return (uint)number;
        }

        public override Type GetValueType()
        {
            return typeof(short);
        }

        public override StackValue Unwrap()
        {
            return new Int16Value(number);
        }

        /// <summary>
        /// Only the low 8 bits are kept: 300 gives 44 and -1 gives 255.
        /// </summary>
        public override byte AsByte()
        {
            return (byte)number;
        }

        public override short AsInt16()
        {
            return number;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)number;
        }

        /// <summary>
        /// The 16-bit value is widened through AsInt32 into an IntValue, so -5 gives IntValue(-5).
        /// </summary>
        public override VariantBase GetDescriptor()
        {
            return new IntValue(AsInt32());
        }

        public override object GetValue()
        {
            return number;
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt16 throws OverflowException when the value is out of range, for example
            // 40000. It rounds a fractional double to even, so 2.5 gives 2 and 3.5 gives 4. A null
            // argument gives 0.
            number = Convert.ToInt16(value);
        }

        public override ushort AsUInt16()
        {
            // This reinterprets the bits, so -1 becomes 65535.
            return (ushort)number;
        }

        public override int AsInt32()
        {
            return number;
        }
    }

    private sealed partial class UInt16Value : StackValue
    {
        private ushort number;

        public UInt16Value(ushort value)
        {
            number = value;
        }

        public override ushort AsUInt16()
        {
            return number;
        }

        public override sbyte AsSByte()
        {
            // Values above 127 wrap around: 200 gives -56.
            return (sbyte)number;
        }

        public override StackValue Unwrap()
        {
            return new UInt16Value(number);
        }

        public override object GetValue()
        {
            return number;
        }

        public override Type GetValueType()
        {
            return typeof(ushort);
        }

        public override uint AsUInt32()
        {
            // Widening from ushort zero-extends, so 65535 stays 65535 here and in AsInt32.
            return number;
        }

        public override byte AsByte()
        {
            return (byte)number;
        }

        public override short AsInt16()
        {
            // Values above 32767 wrap: 40000 gives -25536 and 65535 gives -1.
            return (short)number;
        }

        public override int AsInt32()
        {
            return number;
        }

        public override VariantBase GetDescriptor()
        {
            // Because AsInt32 zero-extends, the descriptor is always non-negative, from 0 to
            // 65535.
            return new IntValue(AsInt32());
        }

        public override void SetValue(object value)
        {
            // Negative inputs or inputs above 65535 make Convert.ToUInt16 throw OverflowException.
            number = Convert.ToUInt16(value);
        }
    }

    private sealed partial class BoolValue : StackValue
    {
        private bool flag;

        public BoolValue(bool value)
        {
            flag = value;
        }

        public override Type GetValueType()
        {
            return typeof(bool);
        }

        public override VariantBase GetDescriptor()
        {
            // This gives IntValue(1) for true and IntValue(0) for false.
            return new IntValue(AsInt32());
        }

        public override void SetValue(object value)
        {
            // Convert.ToBoolean maps any nonzero number to true and null to false. It parses the
            // strings "True" and "False" without regard to case, and throws FormatException for
            // other text.
            flag = Convert.ToBoolean(value);
        }

        public override int AsInt32()
        {
            return flag ? 1 : 0;
        }

        public override object GetValue()
        {
            return flag;
        }

        public override StackValue Unwrap()
        {
            return new BoolValue(flag);
        }
    }

    private sealed partial class CharValue : StackValue
    {
        private char character;

        public CharValue(char value)
        {
            character = value;
        }

        public override object GetValue()
        {
            return character;
        }

        public override void SetValue(object value)
        {
            // Convert.ToChar accepts integers in 0..65535 and strings of length one. It throws
            // InvalidCastException for bool and floating-point inputs.
            character = Convert.ToChar(value);
        }

        public override short AsInt16()
        {
            return (short)character;
        }

        public override VariantBase GetDescriptor()
        {
            return new IntValue(AsInt32());
        }

        public override StackValue Unwrap()
        {
            return new CharValue(character);
        }

        public override Type GetValueType()
        {
            return typeof(char);
        }

        public override uint AsUInt32()
        {
            // A char widens to uint and int by its code point, so 'A' gives 65.
            return character;
        }

        public override ushort AsUInt16()
        {
            return character;
        }

        public override sbyte AsSByte()
        {
            // Only the low 8 bits survive, read as signed: 'A' (65) stays 65 and code point 233
            // gives -23.
            return (sbyte)character;
        }

        public override byte AsByte()
        {
            // Only the low 8 bits are kept: code point 0x141 gives 0x41.
            return (byte)character;
        }

        public override int AsInt32()
        {
            return character;
        }
    }

    private sealed class ByteValue : StackValue
    {
        private byte number;

        public ByteValue(byte value)
        {
            number = value;
        }

        public override sbyte AsSByte()
        {
            // This is the only narrowing conversion in ByteValue. Values above 127 wrap, so 255
            // gives -1. Every other conversion widens without loss.
            return (sbyte)number;
        }

        public override object GetValue()
        {
            return number;
        }

        public override void SetValue(object value)
        {
            // Inputs outside 0..255, such as 256 or -1, make Convert.ToByte throw
            // OverflowException.
            number = Convert.ToByte(value);
        }

        public override Type GetValueType()
        {
            return typeof(byte);
        }

        public override short AsInt16()
        {
            return number;
        }

        public override VariantBase GetDescriptor()
        {
            return new IntValue(AsInt32());
        }

        public override int AsInt32()
        {
            return number;
        }

        public override ushort AsUInt16()
        {
            return number;
        }

        public override uint AsUInt32()
        {
            return number;
        }

        public override byte AsByte()
        {
            return number;
        }

        public override StackValue Unwrap()
        {
            return new ByteValue(number);
        }
    }

    private sealed partial class SByteValue : StackValue
    {
        private sbyte number;

        public SByteValue(sbyte value)
        {
            number = value;
        }

        public override int AsInt32()
        {
            return number;
        }

        public override ushort AsUInt16()
        {
            // Negative values sign-extend and then truncate to 16 bits, so -1 gives 65535 and -128
            // gives 65408.
            return (ushort)number;
        }

        public override StackValue Unwrap()
        {
            return new SByteValue(number);
        }

        public override Type GetValueType()
        {
            return typeof(sbyte);
        }

        public override short AsInt16()
        {
            return number;
        }

        public override VariantBase GetDescriptor()
        {
            return new IntValue(AsInt32());
        }

        public override object GetValue()
        {
            return number;
        }

        public override byte AsByte()
        {
            // This reinterprets the bits: -1 gives 255 and -128 gives 128.
            return (byte)number;
        }

        public override void SetValue(object value)
        {
            number = Convert.ToSByte(value);
        }

        public override sbyte AsSByte()
        {
            return number;
        }

        public override uint AsUInt32()
        {
            // This sign-extends to 32 bits, so -1 gives 4294967295.
            return (uint)number;
        }
    }

    private sealed class UInt32Value : StackValue
    {
        private uint number;

        public UInt32Value(uint value)
        {
            number = value;
        }

        public override void SetValue(object value)
        {
            number = Convert.ToUInt32(value);
        }

        public override ushort AsUInt16()
        {
            // Narrowing from uint keeps the low bits. The casts are unchecked by default, so 70000
            // gives 4464.
            return (ushort)number;
        }

        public override object GetValue()
        {
            return number;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)number;
        }

        public override uint AsUInt32()
        {
            return number;
        }

        public override int AsInt32()
        {
            // Values of 2^31 and above come out negative: 2147483648 gives int.MinValue and
            // 4294967295 gives -1.
            return (int)number;
        }

        public override byte AsByte()
        {
            return (byte)number;
        }

        public override StackValue Unwrap()
        {
            return new UInt32Value(number);
        }

        public override Type GetValueType()
        {
            return typeof(uint);
        }

        public override short AsInt16()
        {
            return (short)number;
        }

        public override VariantBase GetDescriptor()
        {
            // The descriptor carries the reinterpreted bits from AsInt32, so uint.MaxValue is
            // described as IntValue(-1).
            return new IntValue(AsInt32());
        }
    }

    private sealed partial class ULongValue : StackValue
    {
        private ulong number;

        public ULongValue(ulong value)
        {
            number = value;
        }

        public override VariantBase GetDescriptor()
        {
            // A 64-bit value needs an Int64Value descriptor rather than IntValue. The bits are
            // reinterpreted, so ulong.MaxValue is described as -1.
            return new Int64Value(AsInt64());
        }

        public override object GetValue()
        {
            return number;
        }

        public override StackValue Unwrap()
        {
            return new ULongValue(number);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)number;
        }

        public override ushort AsUInt16()
        {
            return (ushort)number;
        }

        public override byte AsByte()
        {
            return (byte)number;
        }

        public override long AsInt64()
        {
            return (long)number;
        }

        public override uint AsUInt32()
        {
            return (uint)number;
        }

        public override int AsInt32()
        {
            // Only the low 32 bits are kept: 0x100000005 gives 5.
            return (int)number;
        }

        public override ulong AsUInt64()
        {
            return number;
        }

        public override void SetValue(object value)
        {
            number = Convert.ToUInt64(value);
        }

        public override short AsInt16()
        {
            return (short)number;
        }
    }

    private sealed class ExceptionValue : VariantBase
    {
        /// <summary>
        /// This holds an arbitrary object reference that is never copied or converted. Unwrap
        /// shares it and SetValue replaces it as given.
        /// </summary>
        private object content;

        public ExceptionValue(object value)
        {
            content = value;
        }

        public override StackValue Unwrap()
        {
            return new ExceptionValue(content);
        }

        /// <summary>
        /// The operands are compared as object with ==, which tests reference identity and not
        /// value equality. Two separately boxed equal numbers therefore take the last branch.
        /// Matching references, including both null, produce 16. A null right operand with a
        /// non-null left operand produces 2. Every other case produces 1.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right)
        {
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            int result;
            if (leftValue == rightValue)
            {
                result = 16;
            }
            else if (rightValue == null)
            {
                result = 2;
            }
            else
            {
                result = 1;
            }

            return new IntValue(result);
        }

        public override void SetValue(object value)
        {
            content = value;
        }

        public override object GetValue()
        {
            return content;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override bool ToBoolean()
        {
            return content != null;
        }
    }

    private sealed partial class CallFactory : VariantBase
    {
        /// <summary>
        /// ToBoolean, AsSByte and AsIntPtr forward to this wrapper and do no conversion of their
        /// own.
        /// </summary>
        private StackValue inner;

        private Type valueType;

        private object boxed;

        public override bool ToBoolean()
        {
            return inner.ToBoolean();
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override IntPtr AsIntPtr()
        {
            return inner.AsIntPtr();
        }

        public override void SetValue(object value)
        {
            // Both fields are set together. GetValue reads boxed and ToBoolean and the numeric
            // conversions read inner, so this keeps them describing the same value.
            boxed = value;
            inner = WrapPointer(value);
        }

        public static unsafe StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            // At least one operand must be a CallFactory. If left is not one, right is cast: a
            // non-null right of another type throws InvalidCastException, and a null right fails
            // at the next call.
            CallFactory pointer = left as CallFactory;
            if (pointer == null)
            {
                pointer = (CallFactory)right;
            }

            IntPtr sum;
            // The branch follows the process pointer width reported by GetTypeCode, not the
            // operands' own types. This way the addition is done at the width the resulting IntPtr
            // can hold.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int result;
                if (isUnsigned)
                {
                    uint leftValue = left.AsUInt32();
                    uint rightValue = right.AsUInt32();
                    // The addition is done on uint and the bits are then reinterpreted as int for
                    // IntPtr. For example, 0xFFFFFFF0 + 0x20 wraps to 0x10 when unchecked, while
                    // checked arithmetic throws OverflowException.
                    uint total = checkOverflow ? checked(leftValue + rightValue) : unchecked(leftValue + rightValue);
                    result = unchecked((int)total);
                }
                else
                {
                    int leftValue = left.AsInt32();
                    int rightValue = right.AsInt32();
                    // The signed path treats both operands as int. With checkOverflow set,
                    // int.MaxValue + 1 throws OverflowException, and otherwise it wraps to
                    // int.MinValue.
                    result = checkOverflow ? checked(leftValue + rightValue) : unchecked(leftValue + rightValue);
                }

                sum = new IntPtr(result);
            }
            else
            {
                long result;
                if (isUnsigned)
                {
                    ulong leftValue = left.AsUInt64();
                    ulong rightValue = right.AsUInt64();
                    ulong total = checkOverflow ? checked(leftValue + rightValue) : unchecked(leftValue + rightValue);
                    // The unsigned 64-bit sum is reinterpreted as long so it can build the IntPtr.
                    // ulong.MaxValue stays the same bits and becomes -1.
                    result = unchecked((long)total);
                }
                else
                {
                    long leftValue = left.AsInt64();
                    long rightValue = right.AsInt64();
                    result = checkOverflow ? checked(leftValue + rightValue) : unchecked(leftValue + rightValue);
                }

                sum = new IntPtr(result);
            }

            // Pointer.Box needs a pointer type and throws ArgumentException for any other type.
            // The result is typed from the CallFactory operand, so the operand's GetValueType must
            // return a pointer type.
            object box = Pointer.Box(sum.ToPointer(), pointer.GetValueType());
            return new CallFactory(box, pointer.GetValueType());
        }

        public override TypeCode GetTypeCode()
        {
            // This reports UInt32 in a 32-bit process and UInt64 otherwise. Add depends on this to
            // choose its arithmetic width.
            if (IntPtr.Size != 4)
            {
                return TypeCode.UInt64;
            }

            return TypeCode.UInt32;
        }
    }
}
