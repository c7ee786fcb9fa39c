/*
 * Implements stack values that wrap unmanaged pointers, boxed structs, arrays, indirect
 * references, memory-fenced access and field reads, all deriving from VariantBase. CallFactory
 * keeps a boxed pointer and its element type, and answers every numeric read from an integer view
 * of the address; SubtractPointers and CompareValues use that view for pointer arithmetic.
 * HandleValue copies its data on Unwrap, while the other Unwrap overrides return a new wrapper
 * around the same target. ValueWrapper, PairVariant and FieldAccessor pass reads and writes on to
 * other stack values or to a field. SynchronizedVariant puts a full memory barrier after each
 * forwarded value read and before each forwarded write.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class Arithmetic
{
    private sealed partial class CallFactory : VariantBase
    {
        /// <summary>
        /// CompareValues returns exactly one of these three values, and each one sits in its own
        /// bit.
        /// </summary>
        private const int CompareLess = 1;

        private const int CompareGreater = 2;

        private const int CompareEqual = 16;

        /// <summary>
        /// The address view in inner is computed once here from the boxed pointer, so numeric reads
        /// never unbox again; a null box gives address zero.
        /// </summary>
        public CallFactory(object boxed, Type valueType)
        {
            this.boxed = boxed;
            this.valueType = valueType;
            inner = WrapPointer(boxed);
        }

        /// <summary>
        /// Subtracts two stack values when at least one is a CallFactory, and takes the width from
        /// that operand: TypeCode.UInt32 selects 32-bit math and any other code selects 64-bit. For
        /// example, unsigned 32-bit 2 minus 5 gives 0xFFFFFFFD, which is stored as -3; with
        /// checkOverflow the same subtraction throws OverflowException instead. The difference is
        /// reboxed as a pointer of the pointer operand's element type.
        /// </summary>
        public static unsafe StackValue SubtractPointers(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            // Left wins when both operands are pointers; if neither one is, the cast throws
            // InvalidCastException.
            CallFactory pointer = left is CallFactory ? (CallFactory)left : (CallFactory)right;
            IntPtr difference;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int result;
                if (isUnsigned)
                {
                    uint leftValue = left.AsUInt32();
                    uint rightValue = right.AsUInt32();
                    // The outer unchecked cast only reinterprets the 32 bits and never throws, so
                    // any overflow comes from the inner checked subtraction.
                    result = unchecked((int)(checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue)));
                }
                else
                {
                    int leftValue = left.AsInt32();
                    int rightValue = right.AsInt32();
                    result = checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue);
                }
                difference = new IntPtr(result);
            }
            else
            {
                long result;
                if (isUnsigned)
                {
                    ulong leftValue = left.AsUInt64();
                    ulong rightValue = right.AsUInt64();
                    result = unchecked((long)(checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue)));
                }
                else
                {
                    long leftValue = left.AsInt64();
                    long rightValue = right.AsInt64();
                    result = checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue);
                }
                // In a 32-bit process, constructing an IntPtr from a long outside the int range
                // throws OverflowException.
                difference = new IntPtr(result);
            }
            // Pointer.Box takes a void* and an element type; reusing pointer.GetValueType() keeps
            // the result typed like the pointer operand, even when the right operand was the
            // pointer.
            object box = Pointer.Box(difference.ToPointer(), pointer.GetValueType());
            return new CallFactory(box, pointer.GetValueType());
        }

        /// <summary>
        /// Orders two values with the same width and signedness choice as SubtractPointers, and
        /// returns an IntValue holding one flag. Signedness changes the answer: 0xFFFFFFFF against
        /// 1 is CompareLess as int (-1 &lt; 1) but CompareGreater as uint.
        /// </summary>
        public static StackValue CompareValues(StackValue left, StackValue right, bool isUnsigned)
        {
            CallFactory pointer = left is CallFactory ? (CallFactory)left : (CallFactory)right;
            int result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint leftValue = left.AsUInt32();
                    uint rightValue = right.AsUInt32();
                    result = leftValue == rightValue ? CompareEqual : (leftValue < rightValue ? CompareLess : CompareGreater);
                }
                else
                {
                    int leftValue = left.AsInt32();
                    int rightValue = right.AsInt32();
                    result = leftValue == rightValue ? CompareEqual : (leftValue < rightValue ? CompareLess : CompareGreater);
                }
            }
            else
            {
                if (isUnsigned)
                {
                    ulong leftValue = left.AsUInt64();
                    ulong rightValue = right.AsUInt64();
                    result = leftValue == rightValue ? CompareEqual : (leftValue < rightValue ? CompareLess : CompareGreater);
                }
                else
                {
                    long leftValue = left.AsInt64();
                    long rightValue = right.AsInt64();
                    result = leftValue == rightValue ? CompareEqual : (leftValue < rightValue ? CompareLess : CompareGreater);
                }
            }
            return new IntValue(result);
        }

        private static unsafe StackValue WrapPointer(object value)
        {
            // Pointer.Unbox returns the raw void* held in the box; a null box maps to address zero
            // instead of being unboxed.
            IntPtr address = value == null ? IntPtr.Zero : new IntPtr(Pointer.Unbox(value));
            // The integer view follows the process pointer size, IntValue for 4-byte pointers and
            // Int64Value otherwise, so the narrowing reads below go through that wrapper's
            // conversions.
            if (IntPtr.Size == 4)
            {
                return new IntValue(address.ToInt32());
            }
            return new Int64Value(address.ToInt64());
        }

        /// <summary>
        /// Numeric reads pass to the address view, so reading a pointer as a number yields its
        /// address.
        /// </summary>
        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override UIntPtr AsUIntPtr()
        {
            return inner.AsUIntPtr();
        }

        public override Type GetValueType()
        {
            return valueType;
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        /// <summary>
        /// Builds a new CallFactory over the same box, so the address is shared and the memory it
        /// points to is not copied.
        /// </summary>
        public override StackValue Unwrap()
        {
            return new CallFactory(boxed, valueType);
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override object ConvertTo(Type targetType, bool isUnsigned)
        {
            return inner.ConvertTo(targetType, isUnsigned);
        }

        /// <summary>
        /// Returns the Pointer box itself, not the address; ToPointer and the numeric reads give
        /// the address.
        /// </summary>
        public override object GetValue()
        {
            return boxed;
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        /// <summary>
        /// Unboxes again on each call instead of using the cached address view.
        /// </summary>
        public override unsafe void* ToPointer()
        {
            return Pointer.Unbox(boxed);
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }
    }

    private sealed partial class HandleValue : VariantBase
    {
        /// <summary>
        /// Holds either null or a boxed value-type instance, which SetValue enforces.
        /// </summary>
        private object value;

        /// <summary>
        /// Goes through SetValue so the constructor applies the same value-type check.
        /// </summary>
        public HandleValue(object value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Reports the general ValueType whatever struct type is actually held.
        /// </summary>
        public override Type GetValueType()
        {
            return typeof(ValueType);
        }

        /// <summary>
        /// Gives value semantics by copying: it creates a default instance of the runtime type and
        /// copies every instance field, public or not, by reflection. The copy is shallow, so
        /// reference-typed fields still point at the same objects; a null value yields a
        /// HandleValue holding null.
        /// </summary>
        public override StackValue Unwrap()
        {
            object copy = null;
            if (value != null)
            {
                Type type = value.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // For a struct type, Activator.CreateInstance yields its zeroed default, which the
                // loop then overwrites field by field.
                copy = Activator.CreateInstance(type);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    field.SetValue(copy, field.GetValue(value));
                }
            }
            return new HandleValue(copy);
        }

        public override object GetValue()
        {
            return value;
        }

        public override void SetValue(object newValue)
        {
            // Null is allowed and anything else must be a boxed struct: an int passes, but a
            // string throws ArgumentException.
            if (newValue != null && !(newValue is ValueType))
            {
                throw new ArgumentException();
            }
            value = newValue;
        }
    }

    private sealed partial class ArrayValue : VariantBase
    {
        private Array array;

        public ArrayValue(Array array)
        {
            this.array = array;
        }

        /// <summary>
        /// Shares the same array reference, so element writes through either wrapper are visible to
        /// both.
        /// </summary>
        public override StackValue Unwrap()
        {
            return new ArrayValue(array);
        }

        /// <summary>
        /// True means the reference is non-null; an empty array still counts as true.
        /// </summary>
        public override bool ToBoolean()
        {
            return array != null;
        }

        public override object GetValue()
        {
            return array;
        }

        public override void SetValue(object newValue)
        {
            // A non-array argument throws InvalidCastException; null is accepted and then makes
            // ToBoolean false.
            array = (Array)newValue;
        }
    }

    private abstract class AccessorBase : VariantBase
    {
        protected AccessorBase()
        {
        }

        /// <summary>
        /// Returns true whatever the wrapper refers to, and the classes here that derive from it
        /// inherit this.
        /// </summary>
        public override bool IsNull()
        {
            return true;
        }
    }

    /// <summary>
    /// Forwards value and field access to another stack value, so assignments made through it land
    /// in that value.
    /// </summary>
    private sealed class ValueWrapper : AccessorBase
    {
        private StackValue inner;

        public ValueWrapper(StackValue inner)
        {
            this.inner = inner;
        }

        public override void SetValue(object newValue)
        {
            inner.SetValue(newValue);
        }

        public override object GetValue()
        {
            return inner.GetValue();
        }

        public override void SetFieldValue(FieldInfo field, object newValue)
        {
            inner.SetFieldValue(field, newValue);
        }

        /// <summary>
        /// Tests whether a target exists, not the target's own truth value.
        /// </summary>
        public override bool ToBoolean()
        {
            return inner != null;
        }

        /// <summary>
        /// The new wrapper still points at the same target, so both alias it.
        /// </summary>
        public override StackValue Unwrap()
        {
            return new ValueWrapper(inner);
        }

        public override Type GetValueType()
        {
            return inner.GetValueType();
        }
    }

    private sealed class SynchronizedVariant : VariantBase
    {
        private StackValue inner;

        public SynchronizedVariant(StackValue inner)
        {
            this.inner = inner;
        }

        public override sbyte AsSByte()
        {
            sbyte result = inner.AsSByte();
            // The fence comes after the read, so later memory operations cannot be moved ahead of
            // it.
            Thread.MemoryBarrier();
            return result;
        }

        public override long AsInt64()
        {
            long result = inner.AsInt64();
            Thread.MemoryBarrier();
            return result;
        }

        /// <summary>
        /// Returns the wrapper itself instead of asking the inner value.
        /// </summary>
        public override VariantBase GetDescriptor()
        {
            return this;
        }

        /// <summary>
        /// Type and null queries are forwarded without any fence.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override byte AsByte()
        {
            byte result = inner.AsByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override Type GetValueType()
        {
            return inner.GetValueType();
        }

        public override object GetValue()
        {
            object result = inner.GetValue();
            Thread.MemoryBarrier();
            return result;
        }

        public override StackValue Unwrap()
        {
            // Copying is refused: every call throws InvalidOperationException.
            throw new InvalidOperationException();
        }

        public override int AsInt32()
        {
            int result = inner.AsInt32();
            Thread.MemoryBarrier();
            return result;
        }

        public override bool ToBoolean()
        {
            bool result = inner.ToBoolean();
            Thread.MemoryBarrier();
            return result;
        }

        public override short AsInt16()
        {
            short result = inner.AsInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public override ushort AsUInt16()
        {
            ushort result = inner.AsUInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public override void SetValue(object newValue)
        {
            // Fencing before the write keeps earlier memory operations from moving past it.
            Thread.MemoryBarrier();
            inner.SetValue(newValue);
        }

        public override void SetFieldValue(FieldInfo field, object newValue)
        {
            Thread.MemoryBarrier();
            inner.SetFieldValue(field, newValue);
        }

        public override float AsSingle()
        {
            float result = inner.AsSingle();
            Thread.MemoryBarrier();
            return result;
        }

        public override uint AsUInt32()
        {
            uint result = inner.AsUInt32();
            Thread.MemoryBarrier();
            return result;
        }

        public override ulong AsUInt64()
        {
            ulong result = inner.AsUInt64();
            Thread.MemoryBarrier();
            return result;
        }

        public override bool IsNull()
        {
            return inner.IsNull();
        }

        public override double AsDouble()
        {
            double result = inner.AsDouble();
            Thread.MemoryBarrier();
            return result;
        }
    }

    /// <summary>
    /// Mirrors one value into two stack values: reads come from first, and writes go to first and
    /// then to second.
    /// </summary>
    private sealed class PairVariant : AccessorBase
    {
        private StackValue second;

        private StackValue first;

        public PairVariant(StackValue first, StackValue second)
        {
            this.first = first;
            this.second = second;
        }

        public override object GetValue()
        {
            return first.GetValue();
        }

        public override StackValue Unwrap()
        {
            return new PairVariant(first, second);
        }

        public override void SetValue(object newValue)
        {
            first.SetValue(newValue);
            // Copies what first actually stored, not newValue, so second gets any change first
            // made in its own SetValue; with the order reversed, second would get first's previous
            // value.
            second.SetValue(first.GetValue());
        }

        public override bool ToBoolean()
        {
            // True whenever first exists; second is not checked.
            return first != null;
        }

        public override Type GetValueType()
        {
            return first.GetValueType();
        }
    }

    private sealed partial class FieldAccessor : AccessorBase
    {
        /// <summary>
        /// Either the object whose field is read, or a pointer to the struct that declares the
        /// field.
        /// </summary>
        private StackValue owner;

        private FieldInfo field;

        public override StackValue Unwrap()
        {
            // Builds a new accessor for the same field and owner without copying the owner.
            return new FieldAccessor(field, owner);
        }

        /// <summary>
        /// When the owner is a pointer and the field belongs to a struct, the struct is first
        /// marshalled from that address with Marshal.PtrToStructure. The field is then read from
        /// that copy as it was at that moment; otherwise it is read from the owner's object.
        /// </summary>
        public override object GetValue()
        {
            object target;
            if (owner.GetValueType().IsPointer && field.DeclaringType.IsValueType)
            {
                target = Marshal.PtrToStructure(owner.AsIntPtr(), field.DeclaringType);
            }
            else
            {
                target = owner.GetValue();
            }
            return field.GetValue(target);
        }
    }
}
