/*
 * Wraps the interpreter's values and storage locations as accessors that can be read, written,
 * converted and cloned through one overridable interface. Some accessors hold their value
 * directly. Others refer to a location elsewhere (a field, an array element or another stack
 * value) and route every read and write to it, or add memory barriers around another value. The
 * pointer-sized and enum accessors keep a second value, an Int32Value or Int64Value chosen by
 * IntPtr.Size, and hand their numeric conversions to it, so that inner value must be set before
 * any conversion is called.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

public partial class MethodInterpreter
{
    private sealed partial class ReflectedCopy : MethodInterpreter.Accessor
    {
        public override void SetValue(object value)
        {
            // Only null or a boxed value type is accepted. A boxed int such as 5 is stored, while
            // a string throws ArgumentException before the stored value changes.
            if (value != null && !(value is ValueType))
            {
                throw new ArgumentException();
            }
            this.source = value;
        }

        public override object GetValue()
        {
            return this.source;
        }

        /// <summary>
        /// Always reports ValueType, whatever boxed struct is currently stored.
        /// </summary>
        public override Type ToSystemType()
        {
            return typeof(ValueType);
        }
    }

    private sealed partial class ArgumentsOperand : MethodInterpreter.Accessor
    {
        private Array array;

        /// <summary>
        /// The cast accepts null but throws InvalidCastException for any non-array object, leaving
        /// the previous array in place.
        /// </summary>
        public override void SetValue(object value)
        {
            this.array = (Array)value;
        }

        public override bool ToBoolean()
        {
            return this.array != null;
        }

        public override object GetValue()
        {
            return this.array;
        }

        /// <summary>
        /// The clone shares the same Array reference, so element writes made through either copy
        /// are visible to both.
        /// </summary>
        public override MethodInterpreter.StackValue Clone()
        {
            return new MethodInterpreter.ArgumentsOperand(this.array);
        }
    }

    private abstract class AccessorBase : MethodInterpreter.Accessor
    {
        /// <summary>
        /// Every derived accessor reports itself as a null value unless it overrides this member.
        /// None of the classes below that inherit it do so.
        /// </summary>
        public override bool IsNullValue()
        {
            return true;
        }
    }

    private sealed class ForwardingAccessor : MethodInterpreter.AccessorBase
    {
        private MethodInterpreter.StackValue inner;

        /// <summary>
        /// Writes and field writes pass straight through to the wrapped value, so changes land in
        /// whatever location that value refers to.
        /// </summary>
        public override void SetValue(object value)
        {
            this.inner.SetValue(value);
        }

        public override Type ToSystemType()
        {
            return this.inner.ToSystemType();
        }

        /// <summary>
        /// True whenever a wrapped value exists; the wrapped value's own contents are not
        /// consulted.
        /// </summary>
        public override bool ToBoolean()
        {
            return this.inner != null;
        }

        public override MethodInterpreter.StackValue Clone()
        {
            // The clone wraps the same inner object, so both accessors keep writing to one shared
            // target.
            return new MethodInterpreter.ForwardingAccessor(this.inner);
        }

        public override void SetFieldValue(global::System.Reflection.FieldInfo field, object value)
        {
            this.inner.SetFieldValue(field, value);
        }

        public override object GetValue()
        {
            return this.inner.GetValue();
        }

        public ForwardingAccessor(MethodInterpreter.StackValue inner)
        {
            this.inner = inner;
        }
    }

    private sealed class BarrieredAccessor : MethodInterpreter.Accessor
    {
        private MethodInterpreter.StackValue target;

        public override object GetValue()
        {
            // Each read takes the value first and then issues a full fence, so later memory
            // operations on this thread cannot move ahead of the read.
            object result = this.target.GetValue();
            Thread.MemoryBarrier();
            return result;
        }

        public override void SetFieldValue(global::System.Reflection.FieldInfo field, object value)
        {
            // Writes issue the fence before storing, so earlier memory operations complete before
            // the new value becomes visible; this is the reverse of the order used for reads.
            Thread.MemoryBarrier();
            this.target.SetFieldValue(field, value);
        }

        public override byte ToByte()
        {
            byte result = this.target.ToByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override bool ToBoolean()
        {
            bool result = this.target.ToBoolean();
            Thread.MemoryBarrier();
            return result;
        }

        public override ushort ToUInt16()
        {
            ushort result = this.target.ToUInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public override double ToDouble()
        {
            double result = this.target.ToDouble();
            Thread.MemoryBarrier();
            return result;
        }

        public override ulong ToUInt64()
        {
            ulong result = this.target.ToUInt64();
            Thread.MemoryBarrier();
            return result;
        }

        public override bool IsNullValue()
        {
            // Null checks, type queries and type-code queries pass through without a fence.
            return this.target.IsNullValue();
        }

        public override uint ToUInt32()
        {
            uint result = this.target.ToUInt32();
            Thread.MemoryBarrier();
            return result;
        }

        public override Type ToSystemType()
        {
            return this.target.ToSystemType();
        }

        public override int ToInt32()
        {
            int result = this.target.ToInt32();
            Thread.MemoryBarrier();
            return result;
        }

        public override sbyte ToSByte()
        {
            sbyte result = this.target.ToSByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override MethodInterpreter.Accessor ToTypedValue()
        {
            // Returns the wrapper itself rather than the target, so callers that ask for a typed
            // value keep the barriers in place.
            return this;
        }

        public override void SetValue(object value)
        {
            Thread.MemoryBarrier();
            this.target.SetValue(value);
        }

        public override long ToInt64()
        {
            long result = this.target.ToInt64();
            Thread.MemoryBarrier();
            return result;
        }

        public override float ToSingle()
        {
            float result = this.target.ToSingle();
            Thread.MemoryBarrier();
            return result;
        }

        public override TypeCode GetTypeCode()
        {
            return this.target.GetTypeCode();
        }

        public override MethodInterpreter.StackValue Clone()
        {
            // Cloning is refused with InvalidOperationException.
            throw new InvalidOperationException();
        }

        public override short ToInt16()
        {
            short result = this.target.ToInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public BarrieredAccessor(MethodInterpreter.StackValue target)
        {
            this.target = target;
        }
    }

    private sealed class BinaryValue : MethodInterpreter.AccessorBase
    {
        /// <summary>
        /// The second location receives a copy of whatever the first holds after each write.
        /// </summary>
        private MethodInterpreter.StackValue second;

        private MethodInterpreter.StackValue first;

        public override object GetValue()
        {
            return this.first.GetValue();
        }

        public override bool ToBoolean()
        {
            // True when the first value exists; neither value's contents are inspected.
            return this.first != null;
        }

        public override Type ToSystemType()
        {
            return this.first.ToSystemType();
        }

        public override MethodInterpreter.StackValue Clone()
        {
            return new MethodInterpreter.BinaryValue(this.first, this.second);
        }

        public override void SetValue(object value)
        {
            // The first location is written before being read back, so the second gets the value
            // as the first stored it, after any conversion the first applies. Swapping these two
            // steps would copy the old value.
            this.first.SetValue(value);
            this.second.SetValue(this.first.GetValue());
        }

        public BinaryValue(MethodInterpreter.StackValue first, MethodInterpreter.StackValue second)
        {
            this.first = first;
            this.second = second;
        }
    }

    private sealed class FieldAccessor : MethodInterpreter.AccessorBase
    {
        private MethodInterpreter.StackValue instance;

        private global::System.Reflection.FieldInfo fieldInfo;

        public override MethodInterpreter.StackValue Clone()
        {
            return new MethodInterpreter.FieldAccessor(this.fieldInfo, this.instance);
        }

        public override object GetValue()
        {
            object obj;
            Type type = this.instance.ToSystemType();
            // When the instance is a pointer and the field belongs to a struct, the struct is
            // copied out of unmanaged memory at that address with Marshal.PtrToStructure. The
            // field is then read from that copy.
            if (type.IsPointer && this.fieldInfo.DeclaringType.IsValueType)
            {
                obj = Marshal.PtrToStructure(this.instance.GetIntPtr(), this.fieldInfo.DeclaringType);
            }
            else
            {
                // Otherwise the instance's own object, boxed if it is a struct, is the target for
                // the reflection read.
                obj = this.instance.GetValue();
            }
            return this.fieldInfo.GetValue(obj);
        }

        public override void SetValue(object value)
        {
            // The instance performs the write itself, which lets a container such as an array
            // element store a modified boxed struct back into place.
            this.instance.SetFieldValue(this.fieldInfo, value);
        }

        public override Type ToSystemType()
        {
            return this.fieldInfo.FieldType;
        }

        public FieldAccessor(global::System.Reflection.FieldInfo fieldInfo, MethodInterpreter.StackValue instance)
        {
            this.fieldInfo = fieldInfo;
            this.instance = instance;
        }
    }

    private sealed partial class ArrayElementAccessor : MethodInterpreter.AccessorBase
    {
        private int index;

        private Array array;

        public override Type ToSystemType()
        {
            // The reported type comes from the array's declared element type, not from the element
            // currently stored.
            return this.array.GetType().GetElementType();
        }

        public override void SetFieldValue(global::System.Reflection.FieldInfo field, object value)
        {
            // For a struct element, GetValue returns a boxed copy, so the field write changes only
            // that box. Storing the box back is what makes the change reach the array.
            // Reference-type elements are modified in place and need no write-back.
            object obj = this.GetValue();
            field.SetValue(obj, value);
            if (obj is ValueType)
            {
                this.SetValue(obj);
            }
        }

        public override MethodInterpreter.StackValue Clone()
        {
            return new MethodInterpreter.ArrayElementAccessor(this.array, this.index);
        }

        public override object GetValue()
        {
            return this.array.GetValue(this.index);
        }

        public override void SetValue(object value)
        {
            // Values are first converted to the array's element type, because Array.SetValue does
            // not widen or narrow integers. For example, an Int32 300 stored into a short[]
            // becomes the Int16 300, while the same value stored into a byte[] makes
            // Convert.ToByte throw OverflowException.
            TypeCode typeCode = Type.GetTypeCode(this.array.GetType().GetElementType());
            switch (typeCode)
            {
                case TypeCode.Char:
                    value = Convert.ToChar(value);
                    break;
                case TypeCode.SByte:
                    value = Convert.ToSByte(value);
                    break;
                case TypeCode.Byte:
                    value = Convert.ToByte(value);
                    break;
                case TypeCode.Int16:
                    value = Convert.ToInt16(value);
                    break;
                case TypeCode.UInt16:
                    value = Convert.ToUInt16(value);
                    break;
                case TypeCode.Int32:
                    value = Convert.ToInt32(value);
                    break;
                case TypeCode.UInt32:
                    value = Convert.ToUInt32(value);
                    break;
                case TypeCode.Int64:
                    value = Convert.ToInt64(value);
                    break;
                case TypeCode.UInt64:
                    value = Convert.ToUInt64(value);
                    break;
            }
            // Type codes not listed, such as Boolean, Single, Double or Object, pass through
            // unconverted, and Array.SetValue rejects incompatible values itself.
            this.array.SetValue(value, this.index);
        }
    }

    private sealed class MethodBaseAccessor : MethodInterpreter.Accessor
    {
        private global::System.Reflection.MethodBase method;

        public override MethodInterpreter.StackValue Clone()
        {
            return new MethodInterpreter.MethodBaseAccessor(this.method);
        }

        public override Type ToSystemType()
        {
            return typeof(global::System.Reflection.MethodBase);
        }

        public override object GetValue()
        {
            return this.method;
        }

        public override void SetValue(object value)
        {
            this.method = (global::System.Reflection.MethodBase)value;
        }

        public override bool ToBoolean()
        {
            return this.method != null;
        }

        public override IntPtr GetIntPtr()
        {
            // Reads the entry point through the method handle; a null method throws
            // NullReferenceException.
            return this.method.MethodHandle.GetFunctionPointer();
        }

        public MethodBaseAccessor(global::System.Reflection.MethodBase method)
        {
            this.method = method;
        }
    }

    private sealed partial class IntPtrAccessor : MethodInterpreter.Accessor
    {
        /// <summary>
        /// Numeric conversions are answered by this integer copy of the pointer, which SetValue
        /// rebuilds on every write.
        /// </summary>
        private MethodInterpreter.StackValue inner;

        private IntPtr pointer;

        private static MethodInterpreter.StackValue FromIntPtr(IntPtr value)
        {
            // A 4-byte IntPtr means a 32-bit process, so the value is wrapped as Int32Value.
            // Otherwise it is wrapped as Int64Value. ToInt32 is only reached when the pointer fits
            // in 32 bits.
            if (4 == IntPtr.Size)
            {
                return new MethodInterpreter.Int32Value(value.ToInt32());
            }
            return new MethodInterpreter.Int64Value(value.ToInt64());
        }

        public override ushort ToUInt16()
        {
            return this.inner.ToUInt16();
        }

        public override ulong ToUInt64()
        {
            return this.inner.ToUInt64();
        }

        public override nuint GetUIntPtr()
        {
            return this.inner.GetUIntPtr();
        }

        public override IntPtr GetIntPtr()
        {
            return this.pointer;
        }

        public override long ToInt64()
        {
            return this.inner.ToInt64();
        }

        public override int ToInt32()
        {
            return this.inner.ToInt32();
        }

        public override TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        /// <summary>
        /// Returns the boxed IntPtr, not the integer copy kept in inner.
        /// </summary>
        public override object GetValue()
        {
            return this.pointer;
        }

        public override object ConvertTo(Type type, bool isUnsigned)
        {
            return this.inner.ConvertTo(type, isUnsigned);
        }

        public override short ToInt16()
        {
            return this.inner.ToInt16();
        }

        public override unsafe void* ToPointer()
        {
            return this.pointer.ToPointer();
        }

        public override MethodInterpreter.StackValue Clone()
        {
            return new MethodInterpreter.IntPtrAccessor(this.pointer);
        }

        public override sbyte ToSByte()
        {
            return this.inner.ToSByte();
        }

        public override bool ToBoolean()
        {
            // Nonzero pointers count as true, matching how the stack treats native integers in
            // branch tests.
            return this.pointer != IntPtr.Zero;
        }

        public override void SetValue(object value)
        {
            // The unboxing cast requires a boxed IntPtr exactly; a boxed int or long throws
            // InvalidCastException. Both fields are updated together so they stay in step.
            this.pointer = (IntPtr)value;
            this.inner = MethodInterpreter.IntPtrAccessor.FromIntPtr(this.pointer);
        }

        public override float ToSingle()
        {
            return this.inner.ToSingle();
        }

        public override uint ToUInt32()
        {
            return this.inner.ToUInt32();
        }

        public override double ToDouble()
        {
            return this.inner.ToDouble();
        }

        public override byte ToByte()
        {
            return this.inner.ToByte();
        }
    }

    private sealed partial class UIntPtrAccessor : MethodInterpreter.Accessor
    {
        private MethodInterpreter.StackValue inner;

        /// <summary>
        /// The raw unsigned pointer is kept alongside its signed integer copy in inner.
        /// </summary>
        private nuint pointer;

        public override float ToSingle()
        {
            return this.inner.ToSingle();
        }

        public override ushort ToUInt16()
        {
            return this.inner.ToUInt16();
        }

        public override byte ToByte()
        {
            return this.inner.ToByte();
        }

        public override long ToInt64()
        {
            return this.inner.ToInt64();
        }

        public override Type ToSystemType()
        {
            // Always reports nuint, whatever width inner uses.
            return typeof(nuint);
        }

        public override double ToDouble()
        {
            return this.inner.ToDouble();
        }

        public override int ToInt32()
        {
            return this.inner.ToInt32();
        }

        public override object GetValue()
        {
            return this.pointer;
        }

        public override TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        public override void SetValue(object value)
        {
            // As in IntPtrAccessor, only a boxed nuint unboxes here, and inner is rebuilt from it
            // on each write.
            this.pointer = (nuint)value;
            this.inner = MethodInterpreter.UIntPtrAccessor.FromUIntPtr(this.pointer);
        }

        public override uint ToUInt32()
        {
            return this.inner.ToUInt32();
        }

        /// <summary>
        /// The unsigned value is cast to the signed integer of pointer width without changing its
        /// bits. On a 32-bit process 0xFFFFFFFF becomes Int32Value -1, and conversions through
        /// inner see that signed form.
        /// </summary>
        private static MethodInterpreter.StackValue FromUIntPtr(UIntPtr value)
        {
            if (4 == IntPtr.Size)
            {
                return new MethodInterpreter.Int32Value((int)value.ToUInt32());
            }
            return new MethodInterpreter.Int64Value((long)value.ToUInt64());
        }

        public override unsafe void* ToPointer()
        {
            return this.pointer.ToPointer();
        }

        public override ulong ToUInt64()
        {
            return this.inner.ToUInt64();
        }

        public override sbyte ToSByte()
        {
            return this.inner.ToSByte();
        }

        public override nuint GetUIntPtr()
        {
            return this.pointer;
        }

        public override short ToInt16()
        {
            return this.inner.ToInt16();
        }

        public override bool ToBoolean()
        {
            // Nonzero counts as true, tested on the raw pointer rather than on inner.
            return this.pointer != System.UIntPtr.Zero;
        }

        /// <summary>
        /// Unlike GetUIntPtr, this reads through the signed inner value rather than the stored
        /// pointer.
        /// </summary>
        public override IntPtr GetIntPtr()
        {
            return this.inner.GetIntPtr();
        }

        public override MethodInterpreter.StackValue Clone()
        {
            return new MethodInterpreter.UIntPtrAccessor(this.pointer);
        }

        public override object ConvertTo(Type type, bool isUnsigned)
        {
            return this.inner.ConvertTo(type, isUnsigned);
        }
    }

    private sealed partial class EnumAccessor : MethodInterpreter.Accessor
    {
        private MethodInterpreter.StackValue inner;

        /// <summary>
        /// GetValue returns this boxed enum, while numeric conversions use inner, the underlying
        /// integer.
        /// </summary>
        private System.Enum enumValue;

        public override IntPtr GetIntPtr()
        {
            long i;
            // Chooses the integer width that matches the pointer size. On 4-byte pointers the
            // Int32 result is widened to long before the IntPtr is built, so negative enum values
            // keep their sign.
            if (4 == IntPtr.Size)
            {
                i = this.ToInt32();
            }
            else
            {
                i = this.ToInt64();
            }
            return new IntPtr(i);
        }

        public override uint ToUInt32()
        {
            return this.inner.ToUInt32();
        }

        public override sbyte ToSByte()
        {
            return this.inner.ToSByte();
        }

        public override int ToInt32()
        {
            return this.inner.ToInt32();
        }

        public override object GetValue()
        {
            return this.enumValue;
        }

        public override short ToInt16()
        {
            return this.inner.ToInt16();
        }

        public override ushort ToUInt16()
        {
            return this.inner.ToUInt16();
        }
    }
}
