/*
 * Wraps interpreter stack values: an unsigned 64-bit integer, an object reference, a typed
 * unmanaged pointer, and an object that can be copied field by field. Each class overrides the
 * StackValue or Accessor conversion, clone and value members. The static pointer helpers choose
 * 32-bit or 64-bit arithmetic from the pointer operand's type code, which follows IntPtr.Size.
 * Comparison helpers return an Int32Value flag in which 8 means equal. The pointer wrapper keeps
 * the boxed pointer, its Type and an integer copy of its address, and most of its conversions read
 * that integer copy.
 */
using System;
using System.Reflection;

public partial class MethodInterpreter
{
    private sealed partial class UInt64Value : StackValue
    {
        private ulong value;
        public override StackValue Clone()                   { return new UInt64Value(value); }
        /// <summary>
        /// Convert.ToUInt64 throws OverflowException for negative or too-large input, so -1 is
        /// rejected rather than wrapped, while null becomes 0.
        /// </summary>
        public override void SetValue(object newValue)       { value = Convert.ToUInt64(newValue); }
        /// <summary>
        /// The narrowing casts here keep only the low bits in the default unchecked context, so a
        /// stored 0x1_0000_0001 gives 1 from ToUInt32.
        /// </summary>
        public override uint ToUInt32()                      { return (uint)value; }
        public override ushort ToUInt16()                    { return (ushort)value; }
        public override int ToInt32()                        { return (int)value; }
        public override long ToInt64()                       { return (long)value; }
        public override short ToInt16()                      { return (short)value; }
        public override object ToObject()                    { return value; }
        public override byte ToByte()                        { return (byte)value; }
        /// <summary>
        /// The bits are reinterpreted as signed, so ulong.MaxValue becomes an Int64Value of -1.
        /// </summary>
        public override Accessor ToTypedValue()              { return new Int64Value(ToInt64()); }
        public override ulong ToUInt64()                     { return value; }
        public override sbyte ToSByte()                      { return (sbyte)value; }
    }

    private sealed class ExceptionValue : Accessor
    {
        private object reference;
        public override void SetValue(object newValue)       { reference = newValue; }
        public override object ToObject()                    { return reference; }
        public override TypeCode GetTypeCode()               { return TypeCode.Object; }
        public override StackValue Clone()                   { return new ExceptionValue(reference); }
        /// <summary>
        /// Uses reference equality on the wrapped objects, so two separate boxes holding equal
        /// numbers give 32, not 8. A non-null left against a null right gives 1, and a null left
        /// against a non-null right gives 32.
        /// </summary>
        public static StackValue CompareValues(StackValue left, StackValue right)
        {
            object first = left.ToObject();
            object second = right.ToObject();
            int flags;
            if (first == second)
                flags = 8;
            else if (second == null)
                flags = 1;
            else
                flags = 32;
            return new Int32Value(flags);
        }
        public override bool HasValue()                      { return reference != null; }
        public ExceptionValue(object value)                  { reference = value; }
    }

    private sealed class ComparisonExpressions : Accessor
    {
        private StackValue inner;
        private Type pointerType;
        private object pointerValue;
        public override nuint ToUIntPtr()                    { return inner.ToUIntPtr(); }
        /// <summary>
        /// Whichever operand is a ComparisonExpressions supplies the word size and the result's
        /// pointer type; if left is not one, right is cast and must be one. The difference is boxed
        /// again as a pointer of that same type.
        /// </summary>
        public static unsafe StackValue SubtractPointers(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            ComparisonExpressions pointer = left as ComparisonExpressions ?? (ComparisonExpressions)right;
            nint difference;
            // TypeCode.UInt32 means a 4-byte IntPtr, so 32-bit subtraction is used there and
            // 64-bit subtraction otherwise.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int result;
                if (isUnsigned)
                {
                    uint first = left.ToUInt32();
                    uint second = right.ToUInt32();
                    // For example, 4 minus 8 wraps to 0xFFFFFFFC and becomes -4 when cast to int,
                    // but with checkOverflow set it throws OverflowException.
                    result = (int)(checkOverflow ? checked(first - second) : first - second);
                }
                else
                {
                    int first = left.ToInt32();
                    int second = right.ToInt32();
                    result = checkOverflow ? checked(first - second) : first - second;
                }
                difference = new IntPtr(result);
            }
            else
            {
                long result;
                if (isUnsigned)
                {
                    ulong first = left.ToUInt64();
                    ulong second = right.ToUInt64();
                    // Unsigned 64-bit subtraction follows the same rule: it wraps and is
                    // reinterpreted as long, or it throws when checked and second is greater than
                    // first.
                    result = (long)(checkOverflow ? checked(first - second) : first - second);
                }
                else
                {
                    long first = left.ToInt64();
                    long second = right.ToInt64();
                    result = checkOverflow ? checked(first - second) : first - second;
                }
                difference = new IntPtr(result);
            }
            object boxed = Pointer.Box(difference.ToPointer(), pointer.ToSystemType());
            return new ComparisonExpressions(boxed, pointer.ToSystemType());
        }
        public override object ConvertTo(Type targetType, bool isUnsigned) { return inner.ConvertTo(targetType, isUnsigned); }
        public override double ToDouble()                    { return inner.ToDouble(); }
        public override nint ToIntPtr()                      { return inner.ToIntPtr(); }
        /// <summary>
        /// Rebuilds from the boxed pointer and type, so the clone recomputes its own integer
        /// address instead of sharing inner.
        /// </summary>
        public override StackValue Clone()                   { return new ComparisonExpressions(pointerValue, pointerType); }
        /// <summary>
        /// Equal addresses give 8, a smaller left gives 32, and a larger left gives 1. The signed
        /// flag matters when the top bit is set: on a 32-bit process, 0x80000000 against 0x10 gives
        /// 1 unsigned but 32 signed.
        /// </summary>
        public static StackValue CompareAddresses(StackValue left, StackValue right, bool isUnsigned)
        {
            ComparisonExpressions pointer = left as ComparisonExpressions ?? (ComparisonExpressions)right;
            int flags;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint first = left.ToUInt32();
                    uint second = right.ToUInt32();
                    flags = first == second ? 8 : first < second ? 32 : 1;
                }
                else
                {
                    int first = left.ToInt32();
                    int second = right.ToInt32();
                    flags = first == second ? 8 : first < second ? 32 : 1;
                }
            }
            else
            {
                if (isUnsigned)
                {
                    ulong first = left.ToUInt64();
                    ulong second = right.ToUInt64();
                    flags = first == second ? 8 : first < second ? 32 : 1;
                }
                else
                {
                    long first = left.ToInt64();
                    long second = right.ToInt64();
                    flags = first == second ? 8 : first < second ? 32 : 1;
                }
            }
            return new Int32Value(flags);
        }
        public override bool HasValue()                      { return inner.HasValue(); }
        public override short ToInt16()                      { return inner.ToInt16(); }
        /// <summary>
        /// A null value maps to address zero, and the integer wrapper matches the process word
        /// size, with Int32Value when IntPtr is 4 bytes and Int64Value otherwise.
        /// </summary>
        private static unsafe StackValue CreateFromObject(object value)
        {
            nint address = value != null ? new IntPtr(Pointer.Unbox(value)) : IntPtr.Zero;
            if (IntPtr.Size == 4)
                return new Int32Value(address.ToInt32());
            return new Int64Value(address.ToInt64());
        }
        public override long ToInt64()                       { return inner.ToInt64(); }
        /// <summary>
        /// The arithmetic and comparison helpers branch on this result, so it reflects the process
        /// word size and not the pointed-to type.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            if (IntPtr.Size != 4) return TypeCode.UInt64;
            return TypeCode.UInt32;
        }
        /// <summary>
        /// The integer copy is rebuilt so conversions match the new pointer, while pointerType is
        /// left unchanged.
        /// </summary>
        public override void SetValue(object newValue)       { pointerValue = newValue; inner = CreateFromObject(newValue); }
        public override uint ToUInt32()                      { return inner.ToUInt32(); }
        /// <summary>
        /// Reads the boxed pointer directly rather than the integer copy held in inner.
        /// </summary>
        public override unsafe void* ToPointer()             { return Pointer.Unbox(pointerValue); }
        public override int ToInt32()                        { return inner.ToInt32(); }
        public override sbyte ToSByte()                      { return inner.ToSByte(); }
        /// <summary>
        /// Works like SubtractPointers, with addition in place of subtraction, and returns a new
        /// pointer of the operand's type.
        /// </summary>
        public static unsafe StackValue AddValues(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            ComparisonExpressions pointer = left as ComparisonExpressions ?? (ComparisonExpressions)right;
            nint sum;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int result;
                if (isUnsigned)
                {
                    uint first = left.ToUInt32();
                    uint second = right.ToUInt32();
                    // For example, 0xFFFFFFFF plus 2 wraps to 1 when unchecked and throws
                    // OverflowException when checkOverflow is set.
                    result = (int)(checkOverflow ? checked(first + second) : first + second);
                }
                else
                {
                    int first = left.ToInt32();
                    int second = right.ToInt32();
                    result = checkOverflow ? checked(first + second) : first + second;
                }
                sum = new IntPtr(result);
            }
            else
            {
                long result;
                if (isUnsigned)
                {
                    ulong first = left.ToUInt64();
                    ulong second = right.ToUInt64();
                    result = (long)(checkOverflow ? checked(first + second) : first + second);
                }
                else
                {
                    long first = left.ToInt64();
                    long second = right.ToInt64();
                    result = checkOverflow ? checked(first + second) : first + second;
                }
                sum = new IntPtr(result);
            }
            object boxed = Pointer.Box(sum.ToPointer(), pointer.ToSystemType());
            return new ComparisonExpressions(boxed, pointer.ToSystemType());
        }
        public override object ToObject()                    { return pointerValue; }
        public override Type ToSystemType()                  { return pointerType; }
        public override float ToSingle()                     { return inner.ToSingle(); }
        public override byte ToByte()                        { return inner.ToByte(); }
        public override ulong ToUInt64()                     { return inner.ToUInt64(); }
        public override ushort ToUInt16()                    { return inner.ToUInt16(); }
        public ComparisonExpressions(object value, Type type)
        {
            pointerValue = value;
            pointerType = type;
            inner = CreateFromObject(value);
        }
    }

    private sealed partial class ReflectedCopy : Accessor
    {
        private object source;
        /// <summary>
        /// Makes a shallow copy: a new instance of the runtime type gets each instance field of
        /// that type, so reference-type fields still point to the same objects. A null source gives
        /// a copy wrapping null.
        /// </summary>
        public override StackValue Clone()
        {
            object copy = null;
            if (source != null)
            {
                Type type = source.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Activator.CreateInstance needs a parameterless constructor, so a type without
                // one throws MissingMethodException here. A boxed struct source yields a fresh
                // box, and its fields are set in place.
                copy = Activator.CreateInstance(type);
                for (int index = 0; index < fields.Length; index++)
                {
                    FieldInfo field = fields[index];
                    field.SetValue(copy, field.GetValue(source));
                }
            }
            return new ReflectedCopy(copy);
        }
    }
}
